/*
 * Scales this object each frame so a ReferenceSize area matches its parent rect, e.g. parent
 * 200x50 with reference 100x100 gives 2 by 0.5; results outside float.Epsilon to 10000 leave
 * localScale unchanged.
 */
using UnityEngine;

public class ScaleToRect : MonoBehaviour
{
	public Vector2 ReferenceSize = new Vector2(100.0f, 100.0f);
	
	public void LateUpdate()
	{
		var parent = (RectTransform)this.transform.parent;
		var scale  = Vector3.one;
		
		scale.x = parent.rect.width / this.ReferenceSize.x;
		scale.y = parent.rect.height / this.ReferenceSize.y;

		if (scale.x > float.Epsilon && scale.y > float.Epsilon && scale.x < 10000.0f && scale.y < 10000.0f)
		{
			this.transform.localScale = scale;
		}
	}
}
