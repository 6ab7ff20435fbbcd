// Stand-in for the Unity engine (UnityEngine): LightmapSettings and LightmapData. No scene is
// lightmapped here, so the list starts empty.
namespace UnityEngine
{
	public sealed class LightmapData
	{
		public Texture2D lightmapFar;
		public Texture2D lightmapNear;
	}

	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps = new LightmapData[0];
	}
}
