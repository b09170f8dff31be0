/// <summary>
/// Thorn enemy with Damage10 of 10 and PlantsRequiredToKill of -1.
/// </summary>
public class EThorns : Enemy
{
	public override int Damage10 => 10;
	public override int PlantsRequiredToKill => -1;
}
