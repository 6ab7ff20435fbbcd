// Stand-in for the Unity engine (UnityEngine): Light, LightType and LightShadows. Lights hold their
// settings and light nothing.
namespace UnityEngine
{
	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3
	}

	public enum LightShadows
	{
		None = 0,
		Soft = 2
	}

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public LightShadows shadows = LightShadows.None;
	}
}
