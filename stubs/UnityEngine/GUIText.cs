// Stand-in for the Unity engine (UnityEngine): GUIElement and GUIText; the text is kept, not drawn.
namespace UnityEngine
{
	public class GUIElement : Behaviour
	{
	}

	public class GUIText : GUIElement
	{
		public string text = "";
	}
}
