/*
 * Static overloads fill in default arguments and pass a message on to the HUD. Each shorter
 * overload calls the five-argument form directly. That form hands the text, the auto-destroy time
 * and the callback to HUD.MessageBox and returns null.
 */
using UnityEngine;

public class MenuMessageBox : MonoBehaviour {
	
	/// <summary>
	/// HIGH is the priority that every shorter overload passes.
	/// </summary>
	public enum Priority {
		HIGH = 0,
		LOW = 1
	};
	#region HUD wrapers
	public static MenuMessageBox QueueMessageBox(string message) {
		// Defaults are an auto-destroy time of 0, no callback, HIGH priority and
		// clickClosesMessageBox set to true.
		return QueueMessageBox (message, 0, null, Priority.HIGH, true);
	}
	public static MenuMessageBox QueueMessageBox(string message, float autoDestroyTime) {
		return QueueMessageBox (message, autoDestroyTime, null, Priority.HIGH, true);
	}
	public static MenuMessageBox QueueMessageBox(string message, float autoDestroyTime, HUD.OnMessageBoxDoneDelegate callBack) {
		return QueueMessageBox (message, autoDestroyTime, callBack, Priority.HIGH, true);
	}	
	public static MenuMessageBox QueueMessageBox(string message, float autoDestroyTime, HUD.OnMessageBoxDoneDelegate callBack, Priority priority) {
		return QueueMessageBox (message, autoDestroyTime, callBack, priority, true);
	}		
	public static MenuMessageBox QueueMessageBox(string message, float autoDestroyTime, HUD.OnMessageBoxDoneDelegate callBack, Priority priority, bool clickClosesMessageBox) {
        HUD.MessageBox(message, autoDestroyTime, callBack);
				
		// Callers always get null back, so the return value gives no way to reach the box that was
		// shown.
		return null;			
		
	}	
	#endregion

}
