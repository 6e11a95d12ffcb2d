// Stand-in for Prime31's Etcetera Android plugin: an alert is logged, and the host or a test answers it by raising the event.
using System;
using UnityEngine;

public static class EtceteraAndroid
{
	public static void showAlert(string title, string message, string positiveButton)
	{
		Debug.Log("Android alert: " + title + ": " + message + " [" + positiveButton + "]");
	}
}

public static class EtceteraAndroidManager
{
	public static event Action<string> alertButtonClickedEvent;
	public static event Action<string> promptFinishedWithTextEvent;
	public static event Action promptCancelledEvent;

	/// <summary>The player presses the alert's button.</summary>
	public static void ClickAlertButton(string button)
	{
		if (alertButtonClickedEvent != null) alertButtonClickedEvent(button);
	}
}
