using UnityEngine;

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
}
