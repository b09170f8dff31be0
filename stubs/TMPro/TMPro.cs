// Stand-in for TextMesh Pro's text components: they hold their text and draw nothing.
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		string value = "";

		public virtual string text
		{
			get => value;
			set => this.value = value;
		}
	}

	public class TextMeshPro : TMP_Text
	{
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
