#if UNITY_EDITOR
using UnityEngine;
#endif

public struct HexAreaIterator
{
	public readonly PointH Centre;
	public int Spread;
	public int Direction;
	public int Edge;

	public HexAreaIterator(PointH centre, int size)
	{
		Centre = centre;
		Spread = size;
		Direction = 0;
		Edge = 0;
	}

	public bool IsValid { get { return Spread >= 0; } }

	public PointH Get()
	{
		return Centre + PointH.Directions[Direction] * Spread + PointH.Directions[(Direction + 2) % PointH.Directions.Length] * Edge;
	}

	public bool Next()
	{
		if(Spread <= 0)
		{
			Spread = -1;
			return false;
		}

		var size = Spread;

		Edge++;
		if(Edge >= size)
		{
			Direction++;
			Edge = 0;
		}

		if(Direction >= 6)
		{
			Direction = 0;
			Spread--;
		}

		return true;
	}
}
