/*
 * Builds a UI mesh for an arc from AngFrom to AngTo degrees, with 0 pointing up and angles growing
 * clockwise, since sine gives x and cosine gives y. The arc's bounding box on the unit circle is
 * stretched over the rect, and its points are joined as a triangle fan anchored at the first
 * point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Arc : MaskableGraphic
{
	public float AngFrom;
	public float AngTo = 360.0f;

	public int Segments = 64;
	
	// UIVertex helper list
	List<UIVertex> vertices = new List<UIVertex>();
	List<int> indices       = new List<int>();
	
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		var rt = this.rectTransform;
		var rect = rt.rect;
		
		vh.Clear();
		
		var sinFrom = Mathf.Sin(Mathf.Deg2Rad * this.AngFrom);
		var sinTo = Mathf.Sin(Mathf.Deg2Rad * this.AngTo);
		var cosFrom = Mathf.Cos(Mathf.Deg2Rad * this.AngFrom);
		var cosTo = Mathf.Cos(Mathf.Deg2Rad * this.AngTo);
		// A bound reaches ±1 only when the arc passes that axis angle; otherwise the endpoints set
		// it. For 0 to 180, 90 passes, so maxX is 1.
		var minX = this.AnglePasses(270.0f) ? -1.0f : Mathf.Min(sinFrom, sinTo);
		var maxX = this.AnglePasses(90.0f) ? +1.0f : Mathf.Max(sinFrom, sinTo);
		var minY = this.AnglePasses(180.0f) ? -1.0f : Mathf.Min(cosFrom, cosTo);
		var maxY = this.AnglePasses(0.0f) ? +1.0f : Mathf.Max(cosFrom, cosTo);
		
		for (var i = 0; i < this.Segments; i++)
		{
			var ang = Mathf.Deg2Rad * Mathf.Lerp(this.AngFrom, this.AngTo, i / (float)(this.Segments - 1));
			var sin = (Mathf.Sin(ang) - minX) / (maxX - minX);
			var cos = (Mathf.Cos(ang) - minY) / (maxY - minY);
			
			this.vertices.Add(new UIVertex
			{
				position = RectEx.Lerp(rect, sin, cos),
				color    = this.color
			});

			if (i >= 2)
			{
				this.indices.Add(0);
				this.indices.Add(i - 1);
				this.indices.Add(i);
			}
		}
		
		vh.AddUIVertexStream(this.vertices, this.indices);

		// Cleared so the next rebuild starts from empty lists.
		this.vertices.Clear();
		this.indices.Clear();
	}

	private bool AnglePasses(float angle)
	{
		// Shifts the angle by whole turns toward the arc's midpoint before the range test.
		angle -= Mathf.Round(((this.AngFrom + this.AngTo) / 2.0f - angle) / 360.0f) * 360.0f;
		
		return this.AngFrom <= angle && this.AngTo >= angle;
	}
}
