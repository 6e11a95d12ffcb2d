using UnityEngine;

/// <summary>
/// The achievement ids, and their local record once the server has been told.
/// </summary>
public static class Achievements
{
	public const string MISSION1 = "mission1";
	public const string MISSION2 = "mission2";
	public const string MISSION3 = "mission3";
	public const string MISSION4 = "mission4";
	public const string MISSION5 = "mission5";
	public const string MISSION7 = "mission7";
	public const string SAFELANDING = "safelanding";
	public const string MULTIPLAYERENTRY = "multiplayerentry";
	public const string FIRSTHANGAR = "firsthangar";
	public const string FIRSTAIRPLANE = "firstairplane";

	// No platform achievement service here: unlocks are kept locally.
	public static bool IsGameCenterSupported { get { return false; } }
	public static bool isDisplayingAchievement;

	public static void InitGameCenter()
	{
		SmartFoxManager.Log("No achievement service on this platform; achievements are kept locally.");
	}

	public static void unlockAchievement(string achievement)
	{
		if (PlayerPrefs.GetInt("achievement_" + achievement, 0) == 1) return;
		PlayerPrefs.SetInt("achievement_" + achievement, 1);
		PlayerPrefs.Save();
		SmartFoxManager.Log("Achievement unlocked: " + achievement);
	}
}
