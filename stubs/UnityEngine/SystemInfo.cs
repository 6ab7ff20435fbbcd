// Stand-in for the Unity engine (UnityEngine): SystemInfo, describing the machine this runs on
// (processors, memory, operating system); there is no graphics device and no gyroscope.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get { return "Unity stand-in"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string graphicsDeviceName { get { return "none"; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static bool supportsGyroscope { get { return false; } }

		// In megabytes.
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}
	}
}
