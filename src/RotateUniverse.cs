using UnityEngine;

public class RotateUniverse : MonoBehaviour
{
    public float	Speed	= 20.0f;
    public Vector3	Axis	= new Vector3(0,1,0);

	// Update is called once per frame
	public void Update()
	{
        // Rotates Speed degrees per second about the local Axis, independent of frame rate.
        transform.localRotation	*= Quaternion.AngleAxis( Time.deltaTime * Speed, Axis );
	}
}
