/*
 * Forwards calls from the game to a native Android notification plugin: one method registers a
 * push id, and the rest schedule or cancel local notifications, either one-shot or repeating. Each
 * method acts only when running on Android and does nothing on any other platform, including the
 * editor. Every argument is a string, so callers pass numbers and flags as text, as GameManager
 * does with an id of "1" and a vibrate flag of "true". Each call looks up the current activity and
 * the plugin class afresh.
 */
using UnityEngine;
public class GCMHelper {
	
	
	/// <summary>
	/// Passes the value to the plugin's push-notification class, the only method here that uses
	/// that class rather than the local-notification one.
	/// </summary>
	public static void CreatePushId(string value){
		if(Application.platform == RuntimePlatform.Android)
		{
			// The using blocks dispose the Java references once the static call returns, so no
			// reference outlives a single call.
			using (AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject currentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.garpix.gcmplugin.PushNotification"))
					pluginClass.CallStatic("CreateId", value);
			}
		}
		
	}
	
	
	
	/// <summary>
	/// Schedules a one-shot notification; the Java side receives the seven strings in exactly this
	/// order, so reordering the parameters here changes what it reads.
	/// </summary>
	public static void AddOneLocal(string idValue, string timeValue, string iconValue, string titleValue, string messageValue, string vibrateValue, string soundValue){
		if(Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject currentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.garpix.gcmplugin.LocalNotification"))
					pluginClass.CallStatic("AddOneLocal", idValue, timeValue, iconValue, titleValue, messageValue, vibrateValue, soundValue);
			}
		}
	}
	
	/// <summary>
	/// Cancels all one-shot local notifications; GameManager calls it on start and whenever the
	/// game regains focus.
	/// </summary>
	public static void RemoveOneAllLocal(){
		if(Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject currentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.garpix.gcmplugin.LocalNotification"))
					pluginClass.CallStatic("RemoveOneAllLocal");
			}
		}
		
	}
	
	/// <summary>
	/// Cancels one one-shot notification, identified by the same id string that was used to add it.
	/// </summary>
	public static void RemoveOneLocal(string idValue){
		if(Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject currentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.garpix.gcmplugin.LocalNotification"))
					pluginClass.CallStatic("RemoveOneLocal", idValue);
			}
		}
	}	
	
	
	/// <summary>
	/// Takes the same arguments in the same order as AddOneLocal, but schedules a repeating
	/// notification.
	/// </summary>
	public static void AddRepeatLocal(string idValue, string timeValue, string iconValue, string titleValue, string messageValue, string vibrateValue, string soundValue){
		if(Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject currentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.garpix.gcmplugin.LocalNotification"))
					pluginClass.CallStatic("AddRepeatLocal", idValue, timeValue, iconValue, titleValue, messageValue, vibrateValue, soundValue);
			}
		}
		
	}
	
	/// <summary>
	/// This method and RemoveRepeatLocal mirror the two one-shot removals for repeating
	/// notifications.
	/// </summary>
	public static void RemoveRepeatAllLocal(){
		if(Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject currentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.garpix.gcmplugin.LocalNotification"))
					pluginClass.CallStatic("RemoveRepeatAllLocal");
			}
		}
	}
	
	public static void RemoveRepeatLocal(string idValue){
		if(Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject currentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.garpix.gcmplugin.LocalNotification"))
					pluginClass.CallStatic("RemoveRepeatLocal", idValue);
			}
		}
	}
}
