using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The outline of a mesh seen along Axis, as closed loops of points.
/// </summary>
public class MeshOutline : MonoBehaviour
{
	[Serializable]
	public class EdgeLoop
	{
		public Vector3[] Points;
	}

	public List<EdgeLoop> EdgeLoops = new List<EdgeLoop>();
	public Vector3 Axis = Vector3.up;
}
