// Stand-in for the Unity engine (UnityEngine): QualitySettings, the engine's default quality
// levels; choosing one changes nothing, as nothing is drawn.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

		public static string[] names
		{
			get { return (string[])s_Names.Clone(); }
		}

		public static int masterTextureLimit = 0;

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
		}
	}
}
