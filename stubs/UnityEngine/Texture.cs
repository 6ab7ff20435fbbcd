// Stand-in for the Unity engine (UnityEngine): Texture and Texture2D, blank placeholders.
namespace UnityEngine
{
	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}
}
