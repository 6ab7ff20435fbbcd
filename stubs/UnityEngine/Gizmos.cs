// Stand-in for the Unity engine (UnityEngine): Gizmos (editor drawing), GUI.Box and the GUI's
// Event. They keep their settings and draw nothing; the host calls OnGUI once a frame, for the
// repaint, so Event.current is always a repaint.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public static class GUI
	{
		public static void Box(Rect position, string text) { }
	}

	public enum EventType
	{
		Repaint
	}

	public class Event
	{
		public static readonly Event current = new Event();

		public EventType type = EventType.Repaint;
	}
}
