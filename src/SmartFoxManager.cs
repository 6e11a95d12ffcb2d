/*
 * Keeps the player's session in one component, created on first use and kept across scene loads,
 * plus static match and catalogue state that the game's screens read. connectMe builds a fresh
 * SmartFox client, hooks its events and starts connecting; Update calls ProcessEvents each frame,
 * which is when queued events reach the handlers. A successful connection sends the login, the
 * login joins the lobby, and only game rooms are recorded in room. ReadTeam fills the parallel
 * catalogue arrays that the index and stat lookups read. Options and login details live in
 * PlayerPrefs, and a successful monthly purchase is reported to the web server.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

/// <summary>
/// Session, server connection, profile, options, shop catalogue and purchases of the player.
/// </summary>
public class SmartFoxManager : MonoBehaviour
{
	public enum msgtypes { USER = 0, APP = 1 }
	public enum RANKNAME { Aspirant, WingCommander, GroupCaptain, AirMarshal, MarshalOfTheRoyalAirForce }

	// The game's web server; this machine's stand-in unless the environment names another.
	public static string parentUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8090";
	/// <summary>
	/// Built once, when the class is first used; assigning parentUrl later does not change it.
	/// </summary>
	public static string forumUrl = parentUrl + "/forum/";
	public const string zoneName = "Dogfight";
	public const string lobbyName = "The Lobby";
	/// <summary>
	/// Used by connectMe when ConnectionIP carries no ":port" part.
	/// </summary>
	public const int defaultPort = 9933;
	/// <summary>
	/// OnPurchaseSucceeded acts only on this product id and ignores every other.
	/// </summary>
	public const string monthlySubscription = "monthly_subscription";

	public static AssetBundle wwwMainAssetBundle;

	public const int OCULUSWIDTH = 1280;
	public const int OCULUSHEIGHT = 800;

	/// <summary>
	/// Replaced by a new client on every connectMe and never set back to null, so IsInitialized
	/// stays true after a disconnect.
	/// </summary>
	public static SmartFox Connection;
	/// <summary>
	/// Set only when a game room is joined; Disconnect and a lost connection clear it, and joining
	/// the lobby leaves it unchanged.
	/// </summary>
	public static Room room;

	// What this build of the game allows.
	public static bool allowPurchases = true;
	public static bool allowForum = true;
	public static bool allowFacebook = true;
	public static bool amazon;
	public static bool isSamsungApp;
	public static bool useCustomKeyboard;
	public static bool autoBot;
	/// <summary>
	/// OnPurchaseFailed sets this back to false.
	/// </summary>
	public static bool upgradePurchasesCalled;
	// Set while a new pilot registers: the login then creates the account.
	public static bool registering;
	public static bool forgotPassword;
	public static bool displayKeyboard;

	// The match in progress.
	public static bool allVsAll;
	public static bool bombCarriers;
	public static bool hangarsEnabled = true;
	public static bool tanksEnabled;
	public static bool walkEnabled;
	public static int zepBegins = -1;
	public static int carrierBegins = -1;
	public static int flagBegins = -1;
	/// <summary>
	/// Filled by ReadTeam; ZeppelinMultiplayerMove reads it as milliseconds to place the zeppelin
	/// on its path.
	/// </summary>
	public static int gameBegins;
	public static GameTypeEnum gameType;
	public static WeatherType weather = WeatherType.Sun;
	public static TerrainWeatherType terrain = TerrainWeatherType.Sun;
	/// <summary>
	/// Written by ReadTeam's TryParseExact, which leaves DateTime.MinValue when the text does not
	/// match "yyyyMMdd HH:mm".
	/// </summary>
	public static DateTime cloudDate;
	public static float hitNumber = 10;
	/// <summary>
	/// getAirplaneTeam() with no argument reads this.
	/// </summary>
	public static AirplaneType airplaneIndex = (AirplaneType)0;
	public static int paintId;

	// The shop catalogue, from the server's "team" reply. Bought: -1 = not owned.
	public static int[] planes = new int[0];
	/// <summary>
	/// Index i of planes, airplanePrices, airplaneBought, airplaneMinrank and
	/// airplaneCharacteristics all describe the same model; findAirplaneIndex turns an id into that
	/// i.
	/// </summary>
	public static int[] airplanePrices = new int[0];
	public static int[] airplaneBought = new int[0];
	public static int[] airplaneMinrank = new int[0];
	/// <summary>
	/// Tanks use the same parallel layout, keyed through findTankIndex.
	/// </summary>
	public static int[] tanks = new int[0];
	public static int[] tankPrices = new int[0];
	public static int[] tankBought = new int[0];
	public static int[] tankMinrank = new int[0];
	public static int[] pilots = new int[0];
	/// <summary>
	/// These start empty, so isParachuterEnabled allows jumping until ReadTeam supplies pilot
	/// records.
	/// </summary>
	public static ISFSArray airplaneCharacteristics = new SFSArray();
	public static ISFSArray tankCharacteristics = new SFSArray();
	public static ISFSArray pilotCharacteristics = new SFSArray();
	public static ISFSArray airplanePaints = new SFSArray();

	private static SmartFoxManager instance;

	/// <summary>
	/// The first read creates a GameObject that survives scene loads and adds this component;
	/// AddComponent runs Awake at once, so the saved login is loaded before the getter returns.
	/// </summary>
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

	// The player's profile.
	public string userId = "0";
	public string gamePlayer;
	public string rankName = string.Empty;
	public string email;
	public string password;
	public string fbId = string.Empty;
	public string myClanName = string.Empty;
	/// <summary>
	/// Either "host" or "host:port"; read from "serverip" in Awake and written back only after a
	/// successful connection.
	/// </summary>
	public string ConnectionIP;
	public int rankId;
	public int savings;
	public int kills;
	public int hangars;
	public int deaths;
	public int wins;
	public int myClanId = -1;
	public int myClanRankId;
	public int boughtPoints;
	/// <summary>
	/// Holds the receipt string after a monthly purchase succeeds; every ReadTeam resets it to
	/// null.
	/// </summary>
	public object boughtMonthly;
	public bool savePassword;
	public List<string> addressList = new List<string>();
	public bool gamePaused;

	void Awake()
	{
		gamePlayer = PlayerPrefs.GetString("username", string.Empty);
		email = PlayerPrefs.GetString("email", string.Empty);
		password = PlayerPrefs.GetString("password", string.Empty);
		// A missing "savePassword" key reads as true.
		savePassword = GetBool("savePassword", true);
		ConnectionIP = PlayerPrefs.GetString("serverip", "127.0.0.1");
	}

	void Update()
	{
		// Connect, login and room events are handed to the handlers only here, one frame at a
		// time.
		if (Connection != null) Connection.ProcessEvents();
	}

	/// <summary>
	/// Unlike SetBool, this setter does not call PlayerPrefs.Save; the value is written to disk
	/// later.
	/// </summary>
	public int maxMission { get { return PlayerPrefs.GetInt("maxMission", 1); } set { PlayerPrefs.SetInt("maxMission", value); } }

	// Options, kept in PlayerPrefs.
	public bool listenFX { get { return GetBool("listenFX", true); } set { SetBool("listenFX", value); } }
	public bool listenEngine { get { return GetBool("listenEngine", true); } set { SetBool("listenEngine", value); } }
	public bool listenMusic { get { return GetBool("listenMusic", true); } set { SetBool("listenMusic", value); } }
	public bool vibrate { get { return GetBool("vibrate", true); } set { SetBool("vibrate", value); } }
	public bool displayScreenJoystick { get { return GetBool("displayScreenJoystick", true); } set { SetBool("displayScreenJoystick", value); } }
	public bool displayScreenJoystickForNonAirplane { get { return GetBool("displayScreenJoystickForNonAirplane", true); } set { SetBool("displayScreenJoystickForNonAirplane", value); } }
	public bool switchYCoordinate { get { return GetBool("switchYCoordinate", false); } set { SetBool("switchYCoordinate", value); } }
	public bool simpleCockpit { get { return GetBool("simpleCockpit", false); } set { SetBool("simpleCockpit", value); } }
	public bool askForSettings { get { return GetBool("askForSettings", true); } set { SetBool("askForSettings", value); } }
	public bool EnabledWorldChat { get { return GetBool("EnabledWorldChat", true); } set { SetBool("EnabledWorldChat", value); } }
	public bool EnabledPlaneChat { get { return GetBool("EnabledPlaneChat", true); } set { SetBool("EnabledPlaneChat", value); } }
	/// <summary>
	/// The float options are not saved by their setters; SaveQuality flushes them.
	/// </summary>
	public float RealSensitivity { get { return PlayerPrefs.GetFloat("RealSensitivity", 1f); } set { PlayerPrefs.SetFloat("RealSensitivity", value); } }
	public float LabelSizes { get { return PlayerPrefs.GetFloat("LabelSizes", 0.6f); } set { PlayerPrefs.SetFloat("LabelSizes", value); } }

	public void SaveQuality()
	{
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Stored as 1 or 0 and saved to disk immediately.
	/// </summary>
	public static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
		PlayerPrefs.Save();
	}

	private static bool GetBool(string key, bool defaultValue)
	{
		// Only a stored 1 reads as true, so a stored 2 reads false; a missing key gives
		// defaultValue.
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}

	public static bool IsInitialized()
	{
		// True once connectMe has created a client, even when that connection failed or dropped.
		return Connection != null;
	}

	public static bool IsConnected()
	{
		return Connection != null && Connection.IsConnected;
	}

	// In a match: connected and in a game room.
	public static bool IsMultiplayer
	{
		// In the lobby room is null, so this is false until a game room is joined.
		get { return IsConnected() && room != null && room.IsGame; }
	}

	public static void Log(string text)
	{
		Debug.Log(text);
	}

	public static void LogError(string text)
	{
		Debug.LogError(text);
	}

	public static void DisplayMemoryUsage(string label)
	{
		// Managed heap bytes, without forcing a collection, divided down to whole KB: 5,000,000
		// bytes logs as 4882 KB.
		Log(label + " " + (GC.GetTotalMemory(false) / 1024) + " KB");
	}

	/// <summary>
	/// The fields that identify the player to the web server.
	/// </summary>
	public static void addLoginInfo(WWWForm form)
	{
		// A null field is sent as an empty string, so the form always carries all three keys.
		form.AddField("email", Instance.email ?? string.Empty);
		form.AddField("passwd", Instance.password ?? string.Empty);
		form.AddField("fbid", Instance.fbId ?? string.Empty);
	}

	/// <summary>
	/// Starts connecting to ConnectionIP ("host" or "host:port"); the login and the lobby follow
	/// on their own. Returns null when started, else the error.
	/// </summary>
	public string connectMe()
	{
		// Both checks run before the current connection is touched, so an error leaves any session
		// as it was.
		if (string.IsNullOrEmpty(ConnectionIP)) return "No server chosen";
		if (string.IsNullOrEmpty(gamePlayer)) return "No pilot name";
		// Drops the old session and clears room before the new client is built.
		Disconnect();
		string[] address = ConnectionIP.Split(':');
		// "host:9934" gives host "host" and port 9934; a bare "host" uses 9933.
		int port = address.Length > 1 ? int.Parse(address[1]) : defaultPort;
		Connection = new SmartFox();
		Connection.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		Connection.AddEventListener(SFSEvent.LOGIN, OnLogin);
		Connection.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
		Connection.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		// Returns at once; the outcome arrives later as a CONNECTION event, dispatched from
		// Update.
		Connection.Connect(address[0], port);
		return null;
	}

	private void OnConnection(BaseEvent evt)
	{
		// A failed connection sends nothing, saves no address and reports no error here.
		if (!(bool)evt.Params["success"]) return;
		PlayerPrefs.SetString("serverip", ConnectionIP);
		ISFSObject data = new SFSObject();
		data.PutUtfString("email", email ?? string.Empty);
		data.PutUtfString("fbid", fbId ?? string.Empty);
		data.PutBool("registering", registering);
		// The email, fbid and registering flag ride along as login parameters; registering asks
		// the server to create the account.
		Connection.Send(new LoginRequest(gamePlayer, password ?? string.Empty, zoneName, data));
	}

	private void OnLogin(BaseEvent evt)
	{
		// Only an explicit false stops here; an event without a "success" key counts as success.
		if (evt.Params.Contains("success") && !(bool)evt.Params["success"]) return;
		PlayerPrefs.SetString("username", gamePlayer);
		PlayerPrefs.SetString("email", email ?? string.Empty);
		PlayerPrefs.Save();
		// OnRoomJoin then sees a room that is not a game room and leaves room unchanged.
		Connection.Send(new JoinRoomRequest(lobbyName));
	}

	private void OnRoomJoin(BaseEvent evt)
	{
		Room joined = (Room)evt.Params["room"];
		if (joined.IsGame) room = joined;
	}

	private void OnConnectionLost(BaseEvent evt)
	{
		// IsMultiplayer turns false, while Connection is kept.
		room = null;
	}

	public void Disconnect()
	{
		// When not connected, only room is cleared.
		if (Connection != null && Connection.IsConnected) Connection.Disconnect();
		room = null;
	}

	/// <summary>
	/// A hangar's room variable: 0 = destroyed, anything else = standing.
	/// </summary>
	public void DecideHangar(Room gameRoom, string varName, int state)
	{
		GameObject baseGame = GameObject.Find("BaseGame");
		// With no "BaseGame" object in the scene, nothing changes.
		if (baseGame == null) return;
		// Passing true also reaches hangars that are currently inactive.
		foreach (HangarCollider hangar in baseGame.GetComponentsInChildren<HangarCollider>(true))
		{
			// A hangar belongs to the variable when its parent's name equals varName; every hangar
			// that matches is updated.
			if (hangar.transform.parent.name != varName) continue;
			// A state of 0 destroys the hangar; any other value, negative ones included, restarts
			// it.
			if (state == 0) hangar.Killed();
			else hangar.Restart();
		}
	}

	/// <summary>
	/// 0 = the friendly side (team "a"), 1 = the enemy side.
	/// </summary>
	public static int getAirplaneTeam(AirplaneType type)
	{
		// A type that is not listed here gives 1.
		switch (type)
		{
			case (AirplaneType)0:
			case AirplaneType.SpadXIII:
			case AirplaneType.NieuportXI:
			case AirplaneType.NieuportXVII:
			case AirplaneType.SE5A:
			case AirplaneType.Tripehound:
			case AirplaneType.SopwithCamel:
				return 0;
			default:
				return 1;
		}
	}

	public static int getAirplaneTeam()
	{
		return getAirplaneTeam(airplaneIndex);
	}

	/// <summary>
	/// Array.IndexOf returns -1 when the id is absent, which is the case for every id before
	/// ReadTeam fills the arrays.
	/// </summary>
	public static int findAirplaneIndex(int id) { return Array.IndexOf(planes, id); }
	public static int findTankIndex(int id) { return Array.IndexOf(tanks, id); }
	public static int findPilotIndex(int id) { return Array.IndexOf(pilots, id); }

	// The upgraded stats of a model, from the catalogue.
	private static int Stat(ISFSArray records, int index, string stat)
	{
		// Reads one int field of the record at the id's position; the float getters widen that
		// int.
		return records.GetSFSObject(index).GetInt(stat);
	}
	/// <summary>
	/// With planes {3, 7}, id 7 is at index 1, so this returns the "speed" of record 1 in
	/// airplaneCharacteristics.
	/// </summary>
	public static float getMaxAirplaneSpeed(int avionid) { return Stat(airplaneCharacteristics, findAirplaneIndex(avionid), "speed"); }
	public static float getAirplaneMaxMan(int avionid) { return Stat(airplaneCharacteristics, findAirplaneIndex(avionid), "man"); }
	public static int getMaxArm(int avionid) { return Stat(airplaneCharacteristics, findAirplaneIndex(avionid), "arm"); }
	public static int getMaxAirplaneBomb(int avionid) { return Stat(airplaneCharacteristics, findAirplaneIndex(avionid), "bomb"); }
	public static float getTankMaxSpeed(int tankid) { return Stat(tankCharacteristics, findTankIndex(tankid), "speed"); }
	public static float getTankMaxMan(int tankid) { return Stat(tankCharacteristics, findTankIndex(tankid), "man"); }
	public static float getTankMaxDistance(int tankid) { return Stat(tankCharacteristics, findTankIndex(tankid), "distance"); }
	public static float getTankMaxReload(int tankid) { return Stat(tankCharacteristics, findTankIndex(tankid), "reload"); }
	public static float getTankMaxDamage(int tankid) { return Stat(tankCharacteristics, findTankIndex(tankid), "damage"); }

	/// <summary>
	/// Jumping needs the pilot's parachute; without a catalogue (single player) it is allowed.
	/// </summary>
	public static bool isParachuterEnabled()
	{
		// Only the first pilot record is checked; a "parachute" value above 0 allows the jump.
		return pilotCharacteristics.Count == 0 || pilotCharacteristics.GetSFSObject(0).GetInt("parachute") > 0;
	}

	/// <summary>
	/// The server's "team" reply: the match clock and date, a free pass, savings, missions and
	/// the shop catalogue.
	/// </summary>
	public void ReadTeam(ISFSObject dataObj)
	{
		// Read without a ContainsKey check, unlike the optional keys below.
		SmartFoxManager.gameBegins = dataObj.GetInt("gameBegins");
		string gameDate = dataObj.GetUtfString("gameDate");
		// The parse result is ignored; on a mismatch cloudDate becomes DateTime.MinValue.
		DateTime.TryParseExact(gameDate,"yyyyMMdd HH:mm",CultureInfo.InvariantCulture,DateTimeStyles.None,out SmartFoxManager.cloudDate);
		Debug.LogError("airplaneselection gameBegins:" + SmartFoxManager.gameBegins + " gameDate:" + gameDate + " cloudsTime:" + SmartFoxManager.cloudDate);

		string type = dataObj.GetUtfString("type");
		Debug.Log("team:"+type);
		SmartFoxManager.Log("I'll be team:"+type);
		// A free pass counts only when the key is present and true.
		if(dataObj.ContainsKey("freepass") && dataObj.GetBool("freepass")) {
			SmartFoxManager.Log("freepass");
			if(SmartFoxManager.amazon) {
				// On amazon builds the tomorrow's date is stored in yyyy-MM-dd form, and
				// "Lifetime" is set as well.
				PlayerPrefs.SetString("dogfightregistration", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
				PlayerPrefs.SetString("Lifetime", "yes");
			} else {
				PlayerPrefs.SetString("dogfightregistration", "yes");
			}
			// Prefs are saved here only; the maxMission and savings updates below do not call Save
			// themselves.
			PlayerPrefs.Save();
		}
		// When a key is absent, the earlier value is kept.
		if(dataObj.ContainsKey("savings")) {
			SmartFoxManager.Log("savings");
			SmartFoxManager.Instance.savings = dataObj.GetInt("savings");
		}
		if(dataObj.ContainsKey("maxMission")) {
			SmartFoxManager.Instance.maxMission = dataObj.GetInt("maxMission");
		}
		// The "planes" key gates the whole catalogue, so all the parallel arrays are replaced
		// together, and the other keys are read without checks.
		if(dataObj.ContainsKey("planes")) {
			SmartFoxManager.Log("planes");
			SmartFoxManager.pilots = dataObj.GetIntArray("pilots");
			SmartFoxManager.pilotCharacteristics = dataObj.GetSFSArray("pilotcharacteristic");
			SmartFoxManager.tanks = dataObj.GetIntArray("tanks");
			SmartFoxManager.tankPrices = dataObj.GetIntArray("tankprices");
			SmartFoxManager.tankBought = dataObj.GetIntArray("tankbought");
			SmartFoxManager.tankMinrank = dataObj.GetIntArray("tankminrank");
			SmartFoxManager.tankCharacteristics = dataObj.GetSFSArray("tankcharacteristic");
			SmartFoxManager.planes = dataObj.GetIntArray("planes");
			SmartFoxManager.airplanePrices = dataObj.GetIntArray("prices");
			SmartFoxManager.airplaneBought = dataObj.GetIntArray("bought");
			SmartFoxManager.airplaneMinrank = dataObj.GetIntArray("minrank");
			SmartFoxManager.airplaneCharacteristics = dataObj.GetSFSArray("characteristic");
			SmartFoxManager.airplanePaints = dataObj.GetSFSArray("airplanepaints");
		} else {
			SmartFoxManager.Log("no planes");
		}
		// Cleared on every team reply.
		SmartFoxManager.Instance.boughtMonthly = null;
	}

	// Purchases go through the store; the subscription is reported to the web server.
	public void InitPurchases()
	{
		// Removing before adding keeps repeated calls from subscribing twice; removing a handler
		// that was never added does nothing.
		Billing.Store.purchaseSucceededEvent -= OnPurchaseSucceeded;
		Billing.Store.purchaseFailedEvent -= OnPurchaseFailed;
		Billing.Store.purchaseSucceededEvent += OnPurchaseSucceeded;
		Billing.Store.purchaseFailedEvent += OnPurchaseFailed;
		Billing.Store.Init();
	}

	public void PurchaseMonthly()
	{
		// The outcome comes back through the store's events, not through a return value.
		Billing.Store.Purchase(monthlySubscription);
	}

	public void RestorePurchases()
	{
		// Restored products arrive through purchaseSucceededEvent, so a restored subscription is
		// reported to the web server again.
		Billing.Store.Restore();
	}

	private void OnPurchaseSucceeded(string product, string receipt)
	{
		if (product != monthlySubscription) return;
		boughtMonthly = receipt;
		StartCoroutine(ReportSubscription(receipt));
	}

	private void OnPurchaseFailed(string product, string error)
	{
		// Cleared so that another upgrade purchase can be started.
		upgradePurchasesCalled = false;
		Log("purchase of " + product + " failed: " + error);
	}

	private System.Collections.IEnumerator ReportSubscription(string receipt)
	{
		WWWForm form = new WWWForm();
		// Reports one month and zero points together with the receipt and the login fields.
		form.AddField("version", 2);
		form.AddField("months", 1);
		form.AddField("points", 0);
		form.AddField("receipt", receipt);
		addLoginInfo(form);
		WWW www = new WWW(parentUrl + "/server/updatepoints.php", form);
		yield return www;
		// A successful request has a null error, so the reply text is logged instead.
		Log("subscription reported: " + (www.error ?? www.text));
	}

	// IMGUI laid out for 1024x768 is scaled to the screen.
	private Matrix4x4 savedMatrix;

	public void BeginGUI()
	{
		// Kept so EndGUI can restore it; the two calls must be paired in the same OnGUI pass.
		savedMatrix = GUI.matrix;
		// On a 2048x1536 screen the scale is (2, 2), so a rect at (100, 50) is drawn at (200,
		// 100); on 1920x1080 it is (1.875, 1.40625), which stretches the layout unevenly.
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width / 1024f, Screen.height / 768f, 1));
	}

	public void EndGUI()
	{
		GUI.matrix = savedMatrix;
	}
}
