/*
 * Holds analytics event names as compile-time string constants, and each value is spelled exactly
 * like its field name. Callers can refer to an event by field instead of retyping the literal, and
 * a misspelled field fails to compile. Because these are const, each value is copied into every
 * place that uses it at compile time. Changing a value renames the event that gets reported from
 * then on.
 */
using UnityEngine;

public class FlurryEvents{

		/// <summary>
		/// Store, currency, purchase, progression, mission and in-mission gameplay events. The
		/// three Mission_Started variants are separate names, so each one is reported as a distinct
		/// event rather than as one event with variations.
		/// </summary>
		public const string Extra_Event						= "Extra_Event";
		public const string Hard_Currency_Transaction		= "Hard_Currency_Transaction";
		public const string Revive_Screen_Transaction		= "Revive_Screen_Transaction";
		public const string Revive_Reload_Screen_Transaction	= "Revive_Reload_Screen_Transaction";
		public const string Soft_Currency_Transaction		= "Soft_Currency_Transaction";
		public const string Current_Currency				= "Current_Currency";
		public const string IAP_Completed					= "IAP_Completed";
		public const string IAP_Purchase_Cancelled			= "IAP_Purchase_Cancelled";
		public const string IAP_Purchase_Failed				= "IAP_Purchase_Failed";
		public const string IAP_Purchase_TimedOut			= "IAP_Purchase_TimedOut";
		public const string Not_Enough_Soft_Currency		= "Not_Enough_Soft_Currency";
		public const string Not_Enough_Hard_Currency		= "Not_Enough_Hard_Currency";
		public const string Item_Buy_Button_Clicked			= "Item_Buy_Button_Clicked";
		public const string Menu_Option_Accessed			= "Menu_Option_Accessed";
		public const string Item_Upgraded					= "Item_Upgraded";
		public const string Level_Achieved					= "Level_Achieved";
		public const string Achievements_Unlocked			= "Achievements_Unlocked";
		public const string Tutorial_Step_Completed			= "Tutorial_Step_Completed";
		public const string Tutorial_Completed				= "Tutorial_Completed";
		public const string Mission_Started					= "Mission_Started";
		public const string Mission_Started_2				= "Mission_Started_2";
		public const string Mission_Started_LoadOut			= "Mission_Started_LoadOut";
		public const string Mission_Progress_By_Date		= "Mission_Progress_By_Date";
		public const string Mission_Time					= "Mission_Time";
		public const string Mission_Completed				= "Mission_Completed";
		public const string Mission_Failed					= "Mission_Failed";
		public const string Mission_Quit					= "Mission_Quit";
		public const string Player_Health					= "Player_Health";
		public const string Zombie_Kills_By_Collision		= "Zombie_Kills_By_Collision";
		public const string Zombie_Kills_By_Collision_PowerSlide	= "Zombie_Kills_By_Collision_PowerSlide";
		public const string Zombie_Kills_By_Weapon			= "Zombie_Kills_By_Weapon";
		public const string Revive_Used						= "Revive_Used";
		public const string Health_Collected_In_Mission		= "Health_Collected_In_Mission";
		public const string Currency_Collected_In_Mission	= "Currency_Collected_In_Mission";
		public const string Damage_Taken_In_Mission			= "Damage_Taken_In_Mission";
		public const string Power_Slide_Success_Rate		= "Power_Slide_Success_Rate";
		public const string Loot_Dropped					= "Loot_Dropped";
		public const string Loot_Gained						= "Loot_Gained";

		/// <summary>
		/// Events for rating, feedback, settings toggles and time measurements. Any durations or
		/// states travel as whatever parameters the caller attaches, not in these names.
		/// </summary>
		public const string Game_Rated		 			 	= "Game_Rated";
		public const string Feedback_Submitted		 		= "Feedback_Submitted";
		public const string Sound_Effects_Toggled		 	= "Sound_Effects_Toggled";
		public const string Music_Toggled					= "Music_Toggled";
		public const string Local_Notifications_Toggled		= "Local_Notifications_Toggled";
		public const string Session_Time					= "Session_Time";
		public const string Time_Spent_On_Revive_Screen		= "Time_Spent_On_Revive_Screen";

		/// <summary>
		/// Events for opening external services and for tokens granted through the offer wall.
		/// </summary>
		public const string Game_Center_Opened				= "Game_Center_Opened";
		public const string TapJoy_WallOpened				= "TapJoy_WallOpened";
		public const string TapJoy_GaveTokens				= "TapJoy_GaveTokens";

		/// <summary>
		/// Reported when the control scheme is switched to tilt.
		/// </summary>
		public const string Control_Changed_Use_Tilt		= "Control_Changed_Use_Tilt";

}
