// Stand-in for the Unity engine (UnityEngine): Profiler.GetRuntimeMemorySize, the bytes a mesh's
// arrays take (placeholder textures, clips and other objects hold no native memory here: 0).
namespace UnityEngine
{
	public static class Profiler
	{
		public static int GetRuntimeMemorySize(Object o)
		{
			Mesh mesh = o as Mesh;
			if (mesh == null)
			{
				return 0;
			}
			return mesh.MemorySize();
		}
	}
}
