// Stand-in for the Unity engine (UnityEngine): QualitySettings, the engine's default quality
// levels; choosing one only records it.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int s_Level = 3;

		public static string[] names
		{
			get { return (string[])s_Names.Clone(); }
		}

		public static int masterTextureLimit = 0;

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
		}
	}
}
