using UnityEngine;
using System;

/// <summary>
/// Platform detection and the game's input queries: keyboard and game pad keys, tilt, touch.
/// </summary>
public class InputManager : MonoBehaviour
{
	public static bool isOculus;
	public static bool isTV;
	public static bool canHaveHardwareJoystick;

	// Raised when a rewarded video was watched to the end.
	public static event Action OnVideoWatched;

	static InputManager()
	{
		Ads.RewardedVideo.completed += () => { if (OnVideoWatched != null) OnVideoWatched(); };
	}

	private static InputManager instance;

	public static InputManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("InputManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<InputManager>();
			}
			return instance;
		}
	}

	// The Android back button arrives as escape.
	public static bool IsBackPressed() { return Input.GetKeyDown("escape") || Input.GetKeyDown("joystick button 1"); }
	public static bool IsOnGUIBackPressed() { return IsBackPressed(); }
	public static bool selectOnGUIPressed() { return Input.GetKeyDown("return") || Input.GetKeyDown("joystick button 0"); }
	public static bool nextPressed() { return Input.GetKeyDown("tab") || Input.GetKeyDown("joystick button 5"); }
	public static bool prevPressed() { return Input.GetKeyDown("joystick button 4"); }
	public static bool leftPressed() { return Input.GetKeyDown("left"); }
	public static bool rightPressed() { return Input.GetKeyDown("right"); }
	public static bool upPressed() { return Input.GetKeyDown("up"); }
	public static bool downPressed() { return Input.GetKeyDown("down"); }
	public static bool leftAirplaneMenuPressed() { return leftPressed() || prevPressed(); }
	public static bool rightAirplaneMenuPressed() { return rightPressed() || nextPressed(); }
	public static bool isCameraPressed() { return Input.GetKeyDown("c") || Input.GetKeyDown("joystick button 3"); }
	public static bool isMenuPressed() { return Input.GetKeyDown("m") || Input.GetKeyDown("joystick button 7"); }
	public static bool isChatDisplayPressed() { return Input.GetKeyDown("t"); }
	public static bool isFirePressed() { return Input.GetKey("space") || Input.GetKey("joystick button 0"); }
	public static bool IsBombPressed() { return Input.GetKeyDown("b") || Input.GetKeyDown("joystick button 2"); }
	// Each press switches the brakes (SetScreen toggles them per call).
	public static bool isBrakePressed() { return Input.GetKeyDown("x") || Input.GetKeyDown("joystick button 6"); }
	public static bool usingHardwareJoystick() { return canHaveHardwareJoystick && (Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0); }

	public static void QuitPressed()
	{
		Application.Quit();
	}

	public static void OpenURL(string url)
	{
		Application.OpenURL(url);
	}

	/// <summary>
	/// Steering: the stick or arrow keys, else the tilt of the device.
	/// </summary>
	public Vector3 getAxis()
	{
		Vector3 keys = new Vector3(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"), 0);
		return keys != Vector3.zero || !supportsTouchScreen() ? keys : Input.acceleration;
	}

	public float getSensitivity()
	{
		return PlayerPrefs.GetFloat("sensitivity", 1f);
	}

	// Throttle from the game pad's triggers or the keys, -1..1.
	public float getSpeed()
	{
		return Input.GetAxis("Throttle");
	}

	public bool supportsTouchScreen()
	{
		return Application.isMobilePlatform;
	}

	public void Vibrate()
	{
		if (SmartFoxManager.Instance.vibrate) Handheld.Vibrate();
	}
}
