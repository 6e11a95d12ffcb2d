using UnityEngine;
using Sfs2X;
using Sfs2X.Entities;

/// <summary>
/// Session, server connection, profile and options of the player.
/// </summary>
public class SmartFoxManager : MonoBehaviour
{
	// The game's web server; this machine's stand-in unless the environment names another.
	public static string parentUrl = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8090";

	public static AssetBundle wwwMainAssetBundle;

	public const int OCULUSWIDTH = 1280;
	public const int OCULUSHEIGHT = 800;

	public static SmartFox Connection;
	public static Room room;

	private static SmartFoxManager instance;

	public static SmartFoxManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("SmartFoxManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<SmartFoxManager>();
			}
			return instance;
		}
	}

	public static bool IsInitialized()
	{
		return Connection != null;
	}

	public static bool IsConnected()
	{
		return Connection != null && Connection.IsConnected;
	}

	// In a match: connected and in a game room.
	public static bool IsMultiplayer
	{
		get { return IsConnected() && room != null && room.IsGame; }
	}

	public static void Log(string text)
	{
		Debug.Log(text);
	}

	public static void DisplayMemoryUsage(string label)
	{
		Log(label + " " + (System.GC.GetTotalMemory(false) / 1024) + " KB");
	}

	public static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
		PlayerPrefs.Save();
	}

	private static bool GetBool(string key, bool defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}

	public bool gamePaused;

	// Options, kept in PlayerPrefs.
	public bool askForSettings { get { return GetBool("askForSettings", true); } set { SetBool("askForSettings", value); } }
	public bool vibrate { get { return GetBool("vibrate", true); } set { SetBool("vibrate", value); } }
	public bool simpleCockpit { get { return GetBool("simpleCockpit", false); } set { SetBool("simpleCockpit", value); } }
	public bool displayScreenJoystickForNonAirplane { get { return GetBool("displayScreenJoystickForNonAirplane", true); } set { SetBool("displayScreenJoystickForNonAirplane", value); } }
}
