// Stand-in for the Unity engine (UnityEngine): Time. Each frame (Host.RunFrames) lasts
// Host.FrameTime (1/30 s) of real time, capped by maximumDeltaTime and scaled by timeScale for
// game time. Fixed steps of fixedDeltaTime follow game time; inside FixedUpdate, time and
// deltaTime are the fixed step's. realtimeSinceStartup counts the frames' unscaled time, so a
// run is the same every time.
namespace UnityEngine
{
	public static class Time
	{
		static double s_time;
		static double s_fixedTime;
		static double s_realtime;
		static double s_levelLoadTime;
		static float s_deltaTime;
		static int s_frameCount;
		static bool s_inFixedStep;
		static float s_timeScale = 1f;
		static float s_fixedDeltaTime = 0.02f;
		static float s_maximumDeltaTime = 1f / 3f;

		public static float time { get { return (float)(s_inFixedStep ? s_fixedTime : s_time); } }
		public static float deltaTime { get { return s_inFixedStep ? s_fixedDeltaTime : s_deltaTime; } }
		public static float realtimeSinceStartup { get { return (float)s_realtime; } }
		public static int frameCount { get { return s_frameCount; } }
		public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelLoadTime); } }

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime
		{
			get { return s_fixedDeltaTime; }
			set { s_fixedDeltaTime = value; }
		}

		public static float maximumDeltaTime
		{
			set { s_maximumDeltaTime = value; }
		}

		internal static void BeginFrame()
		{
			s_frameCount++;
			s_realtime += Host.FrameTime;
			s_deltaTime = System.Math.Min(Host.FrameTime, s_maximumDeltaTime) * s_timeScale;
			s_time += s_deltaTime;
		}

		// Moves to the next fixed step if game time has reached it.
		internal static bool BeginFixedStep()
		{
			if (s_fixedDeltaTime <= 0f || s_fixedTime + s_fixedDeltaTime > s_time + 1e-6) return false;
			s_fixedTime += s_fixedDeltaTime;
			s_inFixedStep = true;
			return true;
		}

		internal static void EndFixedStep() { s_inFixedStep = false; }

		internal static void LevelLoaded() { s_levelLoadTime = s_time; }

		internal static void Reset()
		{
			s_time = s_fixedTime = s_realtime = s_levelLoadTime = 0;
			s_deltaTime = 0f;
			s_frameCount = 0;
			s_inFixedStep = false;
			s_timeScale = 1f;
			s_fixedDeltaTime = 0.02f;
			s_maximumDeltaTime = 1f / 3f;
		}
	}
}
