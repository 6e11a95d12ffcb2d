/*
 * Keeps the local player and every other player in a SmartFox game room in step. The local
 * vehicle's pose, shots, bombs, explosions and flag moves go out as extension requests. Server
 * messages arrive in OnExtensionResponse, which creates or updates one State per remote user in
 * the players dictionary. Movement packets only store a target pose and a local receive time;
 * doPhysics, run from FixedUpdate after smartFox.ProcessEvents, then moves each remote rigidbody
 * toward that pose, lets it coast on its last velocity, or destroys it after four seconds without
 * a packet. Room and user variable updates start game modes (carriers, dogfight, bomb carriers,
 * zeppelin, capture the flag) and keep weather, carrier and zeppelin health current. BeginNetwork
 * must run first: it sets multiplayer, takes the shared connection, registers the event callbacks
 * and seeds players from the room's user list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;

public class NetworkAirplane : MonoBehaviour {
	/// <summary>
	/// Remote players keyed by SmartFox user id. Entries are added by BeginNetwork, OnJoinRoom,
	/// OnUserEnterRoom or the first movement packet from a user, and are removed only in
	/// OnUserLeaveRoom. BeginNetwork and OnJoinRoom skip the local user's id.
	/// </summary>
	private Dictionary<int, State> players = new Dictionary<int, State>();

    public TerrainManager terrainManager;

    public FlagController friendFlag;
    public FlagController enemyFlag;

    /// <summary>
    /// Every road here is recalculated whenever any changed room variable name contains "road".
    /// </summary>
    public BreakableRoad[] roads;

	/// <summary>
	/// Parent for remote vehicle instances that are not riding a carrier; looked up by name in both
	/// Awake and Start.
	/// </summary>
	private Transform baseGame;

	public GameObject chatWindowGO;

	public ZeppelinMultiplayerMove zeppelin;
	
	private Vector3 beginPosition;
	
	public GameManager gameManager;
	private Quaternion beginRotation;
	public MovingAirplane movingAirplane;

    private MissionManager privMissionManager;
    /// <summary>
    /// Found by name on first use and cached; the lookup runs again whenever the cached reference
    /// reads as null, for example after that object is destroyed.
    /// </summary>
    public MissionManager missionManager {
        get {
            if (privMissionManager == null) {
                privMissionManager = (MissionManager)GameObject.Find("MissionManager").GetComponent (typeof(MissionManager));
            }
            return privMissionManager;
        }
    }

    /// <summary>
    /// Set by the first "game" command, so a repeated result message cannot show a win or a loss a
    /// second time.
    /// </summary>
    private bool gameEnded = false;
	
	public ShowHideAirplane airplayer;
	public GameObject bomb;
	public GameObject[] parachutes;
	public GameObject[] tanks;

	/// <summary>
	/// Transform whose position and rotation the Send*Position methods report. While multiplayer is
	/// on and a plane exists, Update calls RestartAirplane whenever this is null.
	/// </summary>
	public Transform myairplane;
	
	/// <summary>
	/// Found lazily by the "ef" handler, which hands each hit on the local player to its gotHit.
	/// </summary>
	private SetScreen mycamara;
	
	public EngineManager propeller;

	/// <summary>
	/// Gate for almost every sender and for the per-frame work in Update and FixedUpdate.
	/// BeginNetwork sets it; OnDisable and OnConnectionLost clear it.
	/// </summary>
	private bool multiplayer = false;
	private SmartFox smartFox;
	
	/// <summary>
	/// One received pose of a remote vehicle. timestamp is the local Environment.TickCount at the
	/// moment the packet was handled, not the sender's tick, so doPhysics ages it against the local
	/// clock.
	/// </summary>
	internal struct Data {
		internal int timestamp;
		internal Vector3 pos;
		internal Vector3 velocity;
		internal Quaternion rot;
		internal Vector3 torret;
	}
	/// <summary>
	/// Everything known about one remote user. Each vehicle kind has its own instance field so that
	/// switching vehicles can drop the old one; parachuter and FPS instances share gpsParachuter,
	/// because the "mp" and "mf" handlers both write there.
	/// </summary>
	public class State {
		internal GameObject instanceAirplane;
		internal GameObject instanceParachuter;
		internal GameObject instanceFPS;
		internal GameObject instanceTank;
		internal PropellerManager propeller;
		internal ParachuteMovement parachuteMovement;
		internal TankEngineManager tankEngine;
		internal Data gpsAirplane;
		internal Data gpsParachuter;
		internal Data gpsTank;
		internal string playerName;
		internal string team;
		internal int planeType;
		/// <summary>
		/// A rankid below 4 gets the longer m_Immunity window when the "re" handler processes this
		/// player's respawn.
		/// </summary>
		internal int rankid;
		internal int clanid;
		internal int userid;
		/// <summary>
		/// The user's "internalid" variable, 0 when it is absent; OnUserVariablesUpdate keeps it
		/// current.
		/// </summary>
		internal int internalId;
		/// <summary>
		/// Carrier transform the remote vehicle rides, or null. While it is set, received positions
		/// are carrier-local and doPhysics turns them into world points with TransformPoint.
		/// </summary>
		internal Transform carrier;
		internal string clan;
		internal bool friend;
		/// <summary>
		/// Set when an instance is created or the player respawns. The airplane branch of doPhysics
		/// then skips the blend once, so the plane jumps straight to the received pose instead of
		/// gliding from where it was spawned.
		/// </summary>
		internal bool reset = false;
		/// <summary>
		/// Time.time until which this player is immune after a respawn; IsImmune and EnemyFired
		/// compare the current Time.time against it.
		/// </summary>
		internal float resettimestamp = 0f;
	}

	// Registration, connection and login errors go to the chat feed.
	private string showAlert { set { if (value != null && ChatWindow.Instance() != null) ChatWindow.Instance().AddSystemMessage(value); } }

	/// <summary>
	/// Milliseconds: a pose handled within the last 150 ms is blended toward, an older one is
	/// extrapolated from its velocity.
	/// </summary>
	private int m_InterpolationBackTime = 150;
	/// <summary>
	/// Seconds of immunity after a respawn for players with rankid below 4; players of higher rank
	/// get 5 seconds.
	/// </summary>
	private int m_Immunity = 15;
	int m_ExpiredBackTime = 4000; //the time to remove the dead players
	private int m_ExtrapolationLimit = 500;
	// The newest movement stamp seen from each sender, by user id.
	private Dictionary<int, long> lastPackageTimes = new Dictionary<int, long>();

	/// <summary>
	/// Replaced with movingAirplane.carriers by BeginCarriers; GetCarrierById searches this array,
	/// so before that call it holds whatever was assigned in the inspector.
	/// </summary>
	public CarrierMultiplayerMove[] carriers;
	/// <summary>
	/// Set by RestartAirplane from Update and cleared by the next FixedUpdate, so the relocation
	/// and rigidbody reset happen in the physics step.
	/// </summary>
	private bool restarting = false;
	/// <summary>
	/// Seconds between position packets: 1 by default, 0.2 while the local user's "speed" variable
	/// is true.
	/// </summary>
	private float movementRate = 1;
	
	/// <summary>
	/// Time.time after which the next position packet may go out. One value throttles the tank,
	/// parachuter, FPS and airplane senders together, so switching vehicle does not restart the
	/// interval.
	/// </summary>
	private float nextMovement;

	/// <summary>
	/// Id of the carrier the local player is on, or -1. While set, the senders put carrier-local
	/// coordinates in "x/y/z" and add the world position as "wx/wy/wz".
	/// </summary>
	public int carrierParented = -1;
    private LevelBar level;
	
	public MultiplayerScript multiplayerScript;

	/// <summary>
	/// Ping first runs 5 seconds after Start and then every 60 seconds; it sends nothing until a
	/// connected SmartFox instance has been taken by BeginNetwork or OnConnection.
	/// </summary>
	void Start () {
		baseGame = GameObject.Find("BaseGame").transform;
		InvokeRepeating("Ping", 5, 60);
	}

	/// <summary>
	/// Sends the local DateTime ticks; the server's "pong" echoes them, and the "pong" handler
	/// measures the whole round trip against the local clock.
	/// </summary>
	public void Ping() {
		if(smartFox!=null && smartFox.IsConnected) {
			ISFSObject obj = new SFSObject();
			obj.PutLong("t",System.DateTime.Now.Ticks);
			smartFox.Send(new ExtensionRequest("ping",obj,SmartFoxManager.room,false));
		}
	}
	/// <summary>
	/// Switching off useGUILayout skips Unity's OnGUI layout pass for this component.
	/// </summary>
	private void Awake() {
		useGUILayout = false;
        baseGame = GameObject.Find("BaseGame").transform;
	}

	/// <summary>
	/// Turns tanks on for the session and announces it in red; OnRoomVariablesUpdate calls it when
	/// "tankEnabled" changes.
	/// </summary>
	public void BeginTank() {
		SmartFoxManager.tanksEnabled = true;
        missionManager.centeredText.SetTextAndBegin("Tanks are on!", Color.red);
	}

    public void BeginWalk() {
        SmartFoxManager.walkEnabled = true;
        missionManager.centeredText.SetTextAndBegin("Walking soldier is on!", Color.red);
    }

	/// <summary>
	/// Starts carrier play. The carrier HUD is shown only in team mode, that is neither dogfight
	/// nor bomb carriers. It expects movingAirplane.carriers to hold at least two entries, places
	/// both at once, copies capture percentage or remaining hits from room variables when present,
	/// destroys the hangars of both airports and turns hangars off.
	/// </summary>
	public void BeginCarriers() {
		if(!SmartFoxManager.allVsAll)
			Debug.Log("beginning carrier");
		
		if(!SmartFoxManager.allVsAll && !SmartFoxManager.bombCarriers) {
			GameObject.Find("guiManager").GetComponent<CustomHudManager>().carriersHuds.SetActiveRecursively(true);
		} else {
			GameObject.Find("guiManager").GetComponent<CustomHudManager>().carriersHuds.SetActiveRecursively(false);
		}

		// From here on GetCarrierById and all the movement handlers resolve carrier ids against
		// this array.
		carriers = movingAirplane.carriers;

		carriers[0].gameObject.SetActiveRecursively(true);
		carriers[1].gameObject.SetActiveRecursively(true);
				
		carriers[0].ImmediatePositionCarrier();
		carriers[1].ImmediatePositionCarrier();

		if(!SmartFoxManager.allVsAll && !SmartFoxManager.bombCarriers) {
            missionManager.centeredText.SetTextAndBegin(LanguageScript.Instance.getLanguage("FirstCaptureCarrier"), Color.red);
			Debug.LogError ("contains:" + SmartFoxManager.room.ContainsVariable("carrier0"));
			Debug.LogError ("carrier0:" + (UserVariable)SmartFoxManager.room.GetVariable("carrier0") + " carrier0 info:" + carriers[0].carrierId);
			Debug.LogError ("carrier1:" + (UserVariable)SmartFoxManager.room.GetVariable("carrier1") + " carrier1 info:" + carriers[1].carrierId);
			// Only "carrier0" is tested for; each carrier then reads the variable named by its own
			// carrierId, so the two carriers are expected to carry ids 0 and 1.
			if (SmartFoxManager.room.ContainsVariable("carrier0")) {
				carriers[0].PercentageBar = ((UserVariable)SmartFoxManager.room.GetVariable("carrier" + carriers[0].carrierId)).GetDoubleValue ();
				carriers[1].PercentageBar = ((UserVariable)SmartFoxManager.room.GetVariable("carrier" + carriers[1].carrierId)).GetDoubleValue ();
			}
		}

		if (SmartFoxManager.bombCarriers) {
			// As above: the presence of "carrierLife0" stands for both, and each carrier reads the
			// life variable that matches its carrierId.
			if (SmartFoxManager.room.ContainsVariable("carrierLife0")) {
				carriers[0].hitsLeft = (float)((UserVariable)SmartFoxManager.room.GetVariable("carrierLife" + carriers[0].carrierId)).GetDoubleValue ();
				carriers[1].hitsLeft = (float)((UserVariable)SmartFoxManager.room.GetVariable("carrierLife" + carriers[1].carrierId)).GetDoubleValue ();
			}
		}

		// Hangar colliders are collected including inactive children, so disabled hangars are
		// killed as well.
		if(GameObject.Find("airport") != null) {
			HangarCollider[] hangarColliders = GameObject.Find ("airport").GetComponentsInChildren<HangarCollider>(true);
			
			foreach(HangarCollider hangar in hangarColliders){ 
				hangar.Killed();
			}
		}
		if(GameObject.Find("airportenemy") != null) {
			HangarCollider[] hangarColliders = GameObject.Find ("airportenemy").GetComponentsInChildren<HangarCollider>(true);
			
			foreach(HangarCollider hangar in hangarColliders){ 
				hangar.Killed();
			}
		}

		SmartFoxManager.hangarsEnabled = false;
	}
	
	/// <summary>
	/// allVsAll is set before BeginCarriers, so the carrier HUD is hidden and IsFriend reports
	/// everyone as an enemy from this point.
	/// </summary>
	public void BeginDogfight(Transform[] spawns) {
		Debug.Log("beginning dogfight");
		SmartFoxManager.allVsAll = true;
		BeginCarriers();
		
		// Appends the new spawns after the existing ones: with 4 existing and 2 new, allSpawns has
		// 6 entries and the new points sit at indexes 4 and 5.
		Transform[] allSpawns = new Transform[spawns.Length + airplayer.spawns.Length];
		airplayer.spawns.CopyTo(allSpawns, 0);
		spawns.CopyTo(allSpawns, airplayer.spawns.Length);
		
		airplayer.spawns = allSpawns;

        missionManager.centeredText.SetTextAndBegin(LanguageScript.Instance.getLanguage("DogfightDesc"), Color.red);
	}
	
	/// <summary>
	/// bombCarriers is set first, so BeginCarriers hides the capture HUD and loads each carrier's
	/// remaining hits from its carrierLife variable.
	/// </summary>
	public void BeginBombCarriers(Transform[] spawns) {
		Debug.Log("beginning bomb carriers");
		SmartFoxManager.bombCarriers = true;
		BeginCarriers();
		
		Transform[] allSpawns = new Transform[spawns.Length + airplayer.spawns.Length];
		airplayer.spawns.CopyTo(allSpawns, 0);
		spawns.CopyTo(allSpawns, airplayer.spawns.Length);
		
		airplayer.spawns = allSpawns;
        missionManager.centeredText.SetTextAndBegin(LanguageScript.Instance.getLanguage("BombCarriersDesc"), Color.red);
	}


    /// <summary>
    /// Shows both flags by activating their parents, destroys every hangar and turns hangars off.
    /// OnRoomVariablesUpdate calls it once, when "flagBegins" first changes to a value other than
    /// -1.
    /// </summary>
    public void BeginCaptureFlag() {
        Debug.Log("beginning capture flag");
        friendFlag.transform.parent.gameObject.SetActive(true);
        enemyFlag.transform.parent.gameObject.SetActive(true);

        if(GameObject.Find("airport") != null) {
			HangarCollider[] hangarColliders = GameObject.Find ("airport").GetComponentsInChildren<HangarCollider>(true);
			
			foreach(HangarCollider hangar in hangarColliders){ 
				hangar.Killed();
			}
		}
		if(GameObject.Find("airportenemy") != null) {
			HangarCollider[] hangarColliders = GameObject.Find ("airportenemy").GetComponentsInChildren<HangarCollider>(true);
			
			foreach(HangarCollider hangar in hangarColliders){ 
				hangar.Killed();
			}
		}

		SmartFoxManager.hangarsEnabled = false;

        missionManager.centeredText.SetTextAndBegin(LanguageScript.Instance.getLanguage("FlagDesc"), Color.red);
    }
	
	/// <summary>
	/// Activation, the announcement and the reading of zeppelin health happen only while the
	/// zeppelin is inactive, but tanks and bombs are switched off on every call.
	/// </summary>
	public void BeginZeppelin() {
		if(!zeppelin.gameObject.activeSelf) {
			zeppelin.transform.parent.gameObject.SetActiveRecursively(true);
			// The local player's "type" decides the message: "b" is told to bring the zeppelin
			// down, any other type to protect it.
			if(SmartFoxManager.Connection.MySelf.GetVariable("type").GetStringValue()=="b") {
                missionManager.centeredText.SetTextAndBegin(LanguageScript.Instance.getLanguage("BringZepDown"), Color.red);
			} else {
                missionManager.centeredText.SetTextAndBegin(LanguageScript.Instance.getLanguage("ProtectZep"), Color.red);
			}
			// Fan and hull health start from the room's current values, so a player joining late
			// sees damage already done.
			zeppelin.rotorSmokes[0].hitsLeft = (float) ((UserVariable)SmartFoxManager.room.GetVariable("zepFan1")).GetDoubleValue();
			zeppelin.rotorSmokes[1].hitsLeft = (float) ((UserVariable)SmartFoxManager.room.GetVariable("zepFan2")).GetDoubleValue();
			zeppelin.hitsLeft = (float) ((UserVariable)SmartFoxManager.room.GetVariable("zepLife")).GetDoubleValue();
			if(GameObject.Find("airport") != null) {
				HangarCollider[] hangarColliders = GameObject.Find ("airport").GetComponentsInChildren<HangarCollider>(true);
				
				foreach(HangarCollider hangar in hangarColliders){ 
					hangar.Killed();
				}
			}
		}
		// Setting initNumberOfBombs to zero as well means anything that refills numberOfBombs from
		// it also gets zero bombs.
		SmartFoxManager.tanksEnabled = false;
		if(movingAirplane != null) {
			movingAirplane.initNumberOfBombs = 0;
			movingAirplane.numberOfBombs = movingAirplane.initNumberOfBombs;
		}
		if(airplayer != null) {
			airplayer.RemoveBomb();
			airplayer.bombEnabled = false;
		}
	}
	
	/// <summary>
	/// Compares a user's "type" with the local team from SmartFoxManager.getAirplaneTeam: "a"
	/// belongs with team 0 and "b" with team 1. With local team 1, "b" gives true and "a" gives
	/// false; any other string gives false. In all-versus-all mode everyone is an enemy.
	/// </summary>
	public bool IsFriend(string type) {
		
		if(SmartFoxManager.allVsAll)
			return false;
		
		if((type == "a" && SmartFoxManager.getAirplaneTeam(airplayer.indexPlane) == 0) || (type == "b" && SmartFoxManager.getAirplaneTeam(airplayer.indexPlane) == 1)) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Runs every FixedUpdate. Adds each live remote enemy object to movingAirplane.enemies once,
	/// and rebuilds movingAirplane.friends as the positions of friendly players. When one player
	/// has several live instances, the first present in the order tank, parachuter, FPS, airplane
	/// is the one used.
	/// </summary>
	public void HandleEnemyDots() {
		if(multiplayer) {
			int enemyCount = 0;
			int friendlyCount = 0;
			// First pass only sizes the friends array: a player with at least one live instance
			// counts as either friendly or enemy.
			foreach(State counted in players.Values) {
				if(counted.instanceAirplane != null || counted.instanceFPS != null || counted.instanceParachuter != null || counted.instanceTank != null) {
					if(counted.friend)
						friendlyCount++;
					else
						enemyCount++;
				}
			}
			State state;
			User u;
			int indexEnemy = 0;
			foreach(KeyValuePair<int, State> entry in players) {
				int user = entry.Key;
				state = entry.Value;
				if(state!=null && !state.friend) {
					if(state.instanceTank!=null) {
						u = smartFox.UserManager.GetUserById(user);
						// Users the client no longer knows, and the local user, are left out.
						if(u != null && smartFox.MySelf.Id!=u.Id) {
							if(!movingAirplane.enemies.Contains(state.instanceTank)) {
								movingAirplane.enemies.Add(state.instanceTank);
							}
							indexEnemy++;
						}
					} else if(state.instanceParachuter!=null) {
						u = smartFox.UserManager.GetUserById(user);
						if(u != null && smartFox.MySelf.Id!=u.Id) {
							if(!movingAirplane.enemies.Contains(state.instanceParachuter)) {
								movingAirplane.enemies.Add(state.instanceParachuter);
							}
							indexEnemy++;
						}
					} else if(state.instanceFPS!=null) {
						u = smartFox.UserManager.GetUserById(user);
						if(u != null && smartFox.MySelf.Id!=u.Id) {
							if(!movingAirplane.enemies.Contains(state.instanceFPS)) {
								movingAirplane.enemies.Add(state.instanceFPS);
							}
							indexEnemy++;
						}
					} else if(state.instanceAirplane) {
						u= smartFox.UserManager.GetUserById(user);
						if (u !=  null && smartFox.MySelf.Id!=u.Id) {
							if(!movingAirplane.enemies.Contains(state.instanceAirplane)) {
								movingAirplane.enemies.Add(state.instanceAirplane);
							}
							indexEnemy++;
						}
					}
				}
			}
			
			// Second and third passes fill enemies and friends with the same instance priority as
			// above.
			Vector3[] friendlies = new Vector3[friendlyCount];
			
			int indexFriendly = 0;
			foreach(KeyValuePair<int, State> entry in players) {
				int user = entry.Key;
				state = entry.Value;
				if(state!=null && state.friend) {
					if(state.instanceTank!=null) {
						u = smartFox.UserManager.GetUserById(user);
						if(u != null && smartFox.MySelf.Id!=u.Id) {
							friendlies[indexFriendly] = state.gpsTank.pos;
							indexFriendly++;
						}
					} else if(state.instanceParachuter!=null) {
						u = smartFox.UserManager.GetUserById(user);
						if(u != null && smartFox.MySelf.Id!=u.Id) {
							friendlies[indexFriendly] = state.gpsParachuter.pos;
							indexFriendly++;
						}
					} else if(state.instanceFPS!=null) {
						u = smartFox.UserManager.GetUserById(user);
						if(u != null && smartFox.MySelf.Id!=u.Id) {
							// FPS positions come from gpsParachuter, because the "mf" handler
							// stores FPS poses there.
							friendlies[indexFriendly] = state.gpsParachuter.pos;
							indexFriendly++;
						}
					} else if(state.instanceAirplane) {
						u = smartFox.UserManager.GetUserById(user);
						if(u != null && smartFox.MySelf.Id!=u.Id) {
							friendlies[indexFriendly] = state.gpsAirplane.pos;
							indexFriendly++;
						}
					}
				}
			}
			// The array is replaced on each call rather than edited in place.
			movingAirplane.friends = friendlies;
		}
	}
	
	#region ON_DISABLE
	/// <summary>
	/// Going to the background drops the server connection, except while an achievement is being
	/// displayed.
	/// </summary>
	private void OnApplicationPause(bool pausing) {
        if (pausing && !Achievements.isDisplayingAchievement)
        {
            SmartFoxManager.Log("pausing:" + pausing);
			SmartFoxManager.Instance.Disconnect();
		}
	}
	
	/// <summary>
	/// Enters multiplayer for the current room. Sets the flag and connection, registers callbacks,
	/// creates or refreshes a State for every other user, applies flag and hangar state from room
	/// variables, and posts join lines for everyone including the local player. Vehicle instances
	/// are cleared here; they are created by the first movement packets.
	/// </summary>
	public void BeginNetwork() {
		carrierParented = -1;
		multiplayer = true;
		ChatWindow.Instance().EnableKeyboard(true);
		smartFox = SmartFoxManager.Connection;
		gameManager = (GameManager) GameObject.Find("GameManager").GetComponent( typeof( GameManager ) );
		// Unregistering first keeps a repeated BeginNetwork from attaching each handler twice.
		UnregisterSFSSceneCallbacks();
		RegisterSFSSceneCallbacks();
		foreach(User u in SmartFoxManager.room.UserList) {
			if(smartFox.MySelf.Id!=u.Id) {
				string clan = null;
				// A clan is shown only when "clanid" exists and is not -1.
				if(u.ContainsVariable("clanid") && u.GetVariable("clanid").GetIntValue() != -1)
					clan = u.GetVariable("clan").GetStringValue();
				
				ChatWindow.Instance().AddPlayerJoinMessage(u.Name, clan, IsFriend(u.GetVariable("type").GetStringValue()), LanguageScript.Instance.getLanguage("Joined"));
				// An existing State is reused, so fields not reset below, such as carrier and the
				// gps data, keep their values; identity and instance fields are rewritten.
				State state = players.ContainsKey(u.Id) ? players[u.Id] : null;
				if(state == null) {
					state = new State();
				}

				state.team = u.GetVariable("type").GetStringValue();
				state.rankid = u.GetVariable("rankid").GetIntValue();
				state.internalId = (u.ContainsVariable("internalid") ? u.GetVariable("internalid").GetIntValue() : 0);
				state.userid = u.Id;
				state.friend = IsFriend(state.team);
				state.playerName = u.Name;
				state.propeller = null;
				state.instanceAirplane = null;
				state.parachuteMovement = null;
				state.instanceParachuter = null;
				state.instanceFPS = null;
				state.tankEngine = null;
				state.instanceTank = null;
				
				players[u.Id] = state;

                // When capture the flag is running and this user holds a flag, per "fuf" or "fue",
                // the matching flag is hidden until the user's instance appears and
                // AssignFlagToPlayer attaches it.
                if (SmartFoxManager.flagBegins != -1)
                {
                    if (SmartFoxManager.room.ContainsVariable("fuf") && ((UserVariable)SmartFoxManager.room.GetVariable("fuf")).GetIntValue() == state.userid)
                        friendFlag.HideFromView();
                    else if (SmartFoxManager.room.ContainsVariable("fue") && ((UserVariable)SmartFoxManager.room.GetVariable("fue")).GetIntValue() == state.userid)
                        enemyFlag.HideFromView();


                }
			}
		}
        // Room variables whose name starts with "h" and does not end in "Time" are passed to
        // DecideHangar; their string value is parsed with int.Parse, which throws on a non-numeric
        // value.
        foreach (RoomVariable rv in SmartFoxManager.room.GetVariables())
        {
            if (!rv.Name.EndsWith("Time") && rv.Name.StartsWith("h"))
            {
                SmartFoxManager.Instance.DecideHangar(SmartFoxManager.room, rv.Name, int.Parse(rv.GetStringValue()));
            }
        }
		
		string clanMyself = null;
		if(smartFox.MySelf.ContainsVariable("clanid") && smartFox.MySelf.GetVariable("clanid").GetIntValue() != -1)
			clanMyself = smartFox.MySelf.GetVariable("clan").GetStringValue();
		
		// The local player's own join line is marked friendly.
		ChatWindow.Instance().AddPlayerJoinMessage(smartFox.MySelf.Name, clanMyself, true, LanguageScript.Instance.getLanguage("Joined"));
		
		GameManager.Instance().unlockAchievement(Achievements.MULTIPLAYERENTRY, "Stepped into multiplayer", -1);
	}
	
	/// <summary>
	/// Takes the plane and engine now current in airplayer and schedules the physics reset for the
	/// next FixedUpdate.
	/// </summary>
	public void RestartAirplane() {
		SmartFoxManager.Log("Restartairplane");
		carrierParented = -1;
		restarting = true;
		myairplane = airplayer.currentPlane.transform;
		propeller = airplayer.propeller;
	    // Moves the local internal id on, so "ef" hits aimed at the previous life are ignored by
	    // the "ef" handler.
	    movingAirplane.movingCharacter.addInternalId();
	}
	
	/// <summary>
	/// Each of the short senders below returns quietly when multiplayer is off or the connection is
	/// down, and sends an empty request whose command name the server reads.
	/// </summary>
	public void StopSmoke() {
		if(!multiplayer || !smartFox.IsConnected) 
			return;
		smartFox.Send(new ExtensionRequest("ss",new SFSObject(),SmartFoxManager.room, true));
	}
	
	
	public void SafeParachute() {
		if(!multiplayer || !smartFox.IsConnected) 
			return;
		
		// Like the other one-off events here, this passes false as the final ExtensionRequest
		// argument, so it goes over TCP rather than UDP.
		smartFox.Send(new ExtensionRequest("safep",new SFSObject(),SmartFoxManager.room, false));
	}
	
	public void ZeppelinDown() {
		if(!multiplayer || !smartFox.IsConnected) 
			return;
		
		smartFox.Send(new ExtensionRequest("zdown",new SFSObject(),SmartFoxManager.room, false));
	}

	public void CarrierDown() {
		if(!multiplayer || !smartFox.IsConnected) 
			return;
		
		smartFox.Send(new ExtensionRequest("cdown",new SFSObject(),SmartFoxManager.room, false));
	}

	public void Reporting() {
		if(!multiplayer || !smartFox.IsConnected) 
			return;
		
		smartFox.Send(new ExtensionRequest("checkpoint",new SFSObject(),SmartFoxManager.room, false));
	}
	
	/// <summary>
	/// Restart is triggered only when multiplayer is on, a plane exists and myairplane has become
	/// null.
	/// </summary>
	public void Update() {
		if(!multiplayer || airplayer.currentPlane == null)
			return;
		
		if(myairplane == null) {
			RestartAirplane();
		}
	}
	
	
	/// <summary>
	/// A pending restart is handled before the multiplayer check, so it runs even without a current
	/// plane. SmartFox events are processed here, so every callback and the doPhysics pass run
	/// inside the physics step, after the enemy and friend lists are refreshed.
	/// </summary>
	public void FixedUpdate() {
		if(restarting) {
			restarting = false;
			airplayer.RelocateFromSpawns(GetComponent<Rigidbody>(), true);
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			propeller.StopExplode();
			// Restart sends "re", so other clients destroy this player's old instances and grant
			// respawn immunity.
			Restart();
		}
		if(!multiplayer || airplayer.currentPlane == null) 
			return;
		HandleEnemyDots();
		smartFox.ProcessEvents();
		doPhysics();
	}

	/// <summary>
	/// Returns null for an unknown user id.
	/// </summary>
	public State getPlayer(int user)
	{
		return players.ContainsKey(user) ? players[user] : null;
	}

	/// <summary>
	/// Used when an instance times out or is replaced by another vehicle. A flag carried by the
	/// instance is hidden rather than returned, since its holder may still appear again.
	/// </summary>
	private void DestroyPlayer(State player, GameObject objToDestroy) {
        if (SmartFoxManager.flagBegins != -1)
        {
            FlagController objFc = objToDestroy.GetComponentInChildren<FlagController>();
            if (objFc != null)
            {
                objFc.HideFromView();
            }
        }
		Destroy(objToDestroy);
	}


    /// <summary>
    /// Used on respawn and on leaving: a flag under the instance goes back to base with ResetFlag
    /// and a chat line before the object is destroyed.
    /// </summary>
    private void DestroyPlayerAndResetFlag(State player, GameObject objToDestroy) {
        if (SmartFoxManager.flagBegins != -1)
        {
            FlagController objFc = objToDestroy.GetComponentInChildren<FlagController>();
            if (objFc != null)
            {
                objFc.ResetFlag(player.userid);
                ChatWindow.Instance().AddSystemMessage("One flag is back to the base.");
            }
        }
        Destroy(objToDestroy);

    }

    /// <summary>
    /// Resets whichever flag the room variables "fuf" or "fue" say this user holds; nothing happens
    /// outside capture the flag or when the user holds none.
    /// </summary>
    private void ReturnToBaseFlag(int userid)
    {
        if (SmartFoxManager.flagBegins != -1)
        {

            if (SmartFoxManager.room.ContainsVariable("fuf") && ((UserVariable)SmartFoxManager.room.GetVariable("fuf")).GetIntValue() == userid)
                friendFlag.ResetFlag(userid);               
            else if (SmartFoxManager.room.ContainsVariable("fue") && ((UserVariable)SmartFoxManager.room.GetVariable("fue")).GetIntValue() == userid)
                enemyFlag.ResetFlag(userid);

        }

    }

	/// <summary>
	/// Moves every remote instance from its stored gps data. With TickCount 10000, renderTime is
	/// 9850: a pose handled at 9900 is blended toward, one handled at 9000 lets the rigidbody coast
	/// on its last velocity, and one handled before 6000 (10000 minus 4000) gets the instance
	/// destroyed and removed from enemies.
	/// </summary>
	public void doPhysics() {
		int renderTime = System.Environment.TickCount - m_InterpolationBackTime;
		foreach(KeyValuePair<int, State> entry in players) {
			State state = entry.Value;
			if(state.instanceAirplane != null) {
				if(state.gpsAirplane.timestamp > renderTime) {
	                if(!state.reset) {
						// The stored target is replaced by a point 3*deltaTime of the way from the
						// current local position: with deltaTime 0.02 that is 6% of the gap.
						// Rotation blends at 15*deltaTime, 30% at the same step.
						state.gpsAirplane.pos = Vector3.Lerp(state.instanceAirplane.transform.localPosition, state.gpsAirplane.pos, 3 * Time.deltaTime);
						state.gpsAirplane.rot = Quaternion.Lerp(state.instanceAirplane.transform.rotation, state.gpsAirplane.rot, 15 * Time.deltaTime);
					} else {
						state.reset = false;
					}
		                //rotation
		                if(state.carrier == null) {
							state.instanceAirplane.GetComponent<Rigidbody>().MovePosition(state.gpsAirplane.pos);
						} else {
							state.instanceAirplane.GetComponent<Rigidbody>().MovePosition(state.carrier.TransformPoint(state.gpsAirplane.pos));
						}
						state.instanceAirplane.GetComponent<Rigidbody>().MoveRotation(state.gpsAirplane.rot);
	            } else if(state.gpsAirplane.timestamp<System.Environment.TickCount-m_ExpiredBackTime) {
					state.propeller = null;
					if(state.instanceAirplane != null) {
						movingAirplane.enemies.Remove(state.instanceAirplane);
						DestroyPlayer(state, state.instanceAirplane);
						state.instanceAirplane = null;
					}
					
					
		        } else {
						// Between 150 ms and 4 s old the rigidbody keeps the last received
						// velocity.
						state.instanceAirplane.GetComponent<Rigidbody>().velocity = state.gpsAirplane.velocity;

		        }
			}
			// FPS soldiers follow the same three cases using gpsParachuter, with rotation blended
			// at 3*deltaTime.
			if (state.instanceFPS != null)
			{
				if (state.gpsParachuter.timestamp > renderTime)
				{
					state.gpsParachuter.pos = Vector3.Lerp(state.instanceFPS.transform.localPosition, state.gpsParachuter.pos, 3 * Time.deltaTime);
					//rotation
					state.gpsParachuter.rot = Quaternion.Lerp(state.instanceFPS.GetComponent<Rigidbody>().rotation, state.gpsParachuter.rot, 3 * Time.deltaTime);
					if (state.carrier == null)
					{
						state.instanceFPS.GetComponent<Rigidbody>().MovePosition(state.gpsParachuter.pos);
					}
					else
					{
						state.instanceFPS.GetComponent<Rigidbody>().MovePosition(state.carrier.TransformPoint(state.gpsParachuter.pos));
					}
					state.instanceFPS.GetComponent<Rigidbody>().MoveRotation(state.gpsParachuter.rot);

				}
				else if (state.gpsParachuter.timestamp < System.Environment.TickCount - m_ExpiredBackTime)
				{
					state.parachuteMovement = null;
					if (state.instanceFPS != null)
					{
						movingAirplane.enemies.Remove(state.instanceFPS);
                        DestroyPlayer(state, state.instanceFPS);
					}
					state.instanceFPS = null;
				}
				else
				{

					state.instanceFPS.GetComponent<Rigidbody>().velocity = state.gpsParachuter.velocity;

				}


			}

			// Parachuters use the same rules and also gpsParachuter; only one of FPS and
			// parachuter is expected to be live, since the "mf" handler destroys the parachuter
			// when an FPS instance is created.
			if (state.instanceParachuter != null) {
				if (state.gpsParachuter.timestamp > renderTime) {
					state.gpsParachuter.pos = Vector3.Lerp(state.instanceParachuter.transform.localPosition, state.gpsParachuter.pos, 3*Time.deltaTime);
					//rotation
					state.gpsParachuter.rot = Quaternion.Lerp(state.instanceParachuter.GetComponent<Rigidbody>().rotation, state.gpsParachuter.rot, 3*Time.deltaTime);
					if(state.carrier == null) {
						state.instanceParachuter.GetComponent<Rigidbody>().MovePosition(state.gpsParachuter.pos);
					} else {
						state.instanceParachuter.GetComponent<Rigidbody>().MovePosition(state.carrier.TransformPoint(state.gpsParachuter.pos));
					}
					state.instanceParachuter.GetComponent<Rigidbody>().MoveRotation(state.gpsParachuter.rot);
		        } else if(state.gpsParachuter.timestamp<System.Environment.TickCount-m_ExpiredBackTime) {
					state.parachuteMovement = null;
					if(state.instanceParachuter != null) {
						movingAirplane.enemies.Remove(state.instanceParachuter);
						DestroyPlayer(state, state.instanceParachuter);
					}
					state.instanceParachuter = null;
		        } else {
						state.instanceParachuter.GetComponent<Rigidbody>().velocity = state.gpsParachuter.velocity;

		        }
			}
			// Tanks use gpsTank, with position blended at 3*deltaTime and rotation at 15*deltaTime
			// like planes.
			if(state.instanceTank != null) {
				if(state.gpsTank.timestamp > renderTime) {
					state.gpsTank.pos = Vector3.Lerp(state.instanceTank.transform.localPosition, state.gpsTank.pos, 3 * Time.deltaTime);
					//rotation
					state.gpsTank.rot = Quaternion.Lerp(state.instanceTank.GetComponent<Rigidbody>().rotation, state.gpsTank.rot, 15 * Time.deltaTime);
					if(state.carrier == null) {
						state.instanceTank.GetComponent<Rigidbody>().MovePosition(state.gpsTank.pos);
					} else {
						state.instanceTank.GetComponent<Rigidbody>().MovePosition(state.carrier.TransformPoint(state.gpsTank.pos));
					}
					state.instanceTank.GetComponent<Rigidbody>().MoveRotation(state.gpsTank.rot);
		        } else if(state.gpsTank.timestamp<System.Environment.TickCount-m_ExpiredBackTime) { //cuando muere uno
					state.tankEngine = null;
					if(state.instanceTank != null) {
						movingAirplane.enemies.Remove(state.instanceTank);
						DestroyPlayer(state, state.instanceTank);
					}
					state.instanceTank = null;
		        } else {
					state.instanceTank.GetComponent<Rigidbody>().velocity = state.gpsTank.velocity;
		        }
			}
		}
	}

    /// <summary>
    /// Reports the local tank's pose, turret angles, velocity and engine speed at most once per
    /// movementRate.
    /// </summary>
    public void SendTankPosition(float torretY, float torretX, float speed)
    {
        if (!multiplayer || airplayer.currentPlane == null)
            return;

        // With movementRate 1 and a send at 10.0, calls at 10.3 or 10.9 send nothing; the next
        // packet goes at the first call after 11.0.
        if (Time.time > nextMovement)
        {
            nextMovement = Time.time + movementRate;
            Vector3 position;
            // GetCarrierById returns null when no carrier has this id, and .transform would then
            // throw.
            if (carrierParented != -1)
                position = GetCarrierById(carrierParented).transform.InverseTransformPoint(myairplane.position);
            else
                position = myairplane.position;

            Quaternion rotation = myairplane.rotation;
            // Velocity comes from this component's own rigidbody, not from myairplane.
            Vector3 velocity = GetComponent<Rigidbody>().velocity;

            ISFSObject obj = new SFSObject();
            obj.PutFloat("x", position.x);
            obj.PutFloat("y", position.y);
            obj.PutFloat("z", position.z);

            if (carrierParented != -1)
            {
                position = myairplane.position;
                obj.PutFloat("wx", position.x);
                obj.PutFloat("wy", position.y);
                obj.PutFloat("wz", position.z);
            }

            obj.PutFloat("rx", rotation.x);
            obj.PutFloat("ry", rotation.y);
            obj.PutFloat("rz", rotation.z);
            obj.PutFloat("rw", rotation.w);

            // Turret angles arrive as "tx" and "ty"; the "mt" handler builds local Euler angles
            // (tx, ty, 0) from them.
            obj.PutFloat("ty", torretY);
            obj.PutFloat("tx", torretX);
            obj.PutFloat("vx", velocity.x);
            obj.PutFloat("vy", velocity.y);
            obj.PutFloat("vz", velocity.z);

            obj.PutFloat("r", speed);

            // Tick count, so receivers can drop packets that are not newer than the sender's last
            // one (see lastPackageTimes).
            obj.PutLong("t", System.Convert.ToInt64(System.Environment.TickCount));
            obj.PutInt("c", carrierParented);

            // A failed send is logged and the connection dropped, not retried.
            try
            {
                // The final true asks SmartFox to send over UDP, which suits frequent position
                // updates; the flag, hit and explosion requests pass false and go over TCP.
                smartFox.Send(new ExtensionRequest("mt",obj,SmartFoxManager.room, true));
            }
            catch (System.Exception exc)
            {
                SmartFoxManager.LogError(exc.ToString());
                SmartFoxManager.Instance.Disconnect();
            }
        }

    }

    /// <summary>
    /// Same layout and throttle as the tank sender, without turret or engine speed, sent as "mp".
    /// </summary>
    public void SendParachuterPosition()
    {
        if (!multiplayer || airplayer.currentPlane == null)
            return;
        if (Time.time > nextMovement)
        {
            nextMovement = Time.time + movementRate;
            Vector3 position = Vector3.zero;
            if (carrierParented != -1)
                position = GetCarrierById(carrierParented).transform.InverseTransformPoint(myairplane.position);
            else
                position = myairplane.position;

            Quaternion rotation = myairplane.rotation;
            Vector3 velocity = GetComponent<Rigidbody>().velocity;

            ISFSObject obj = new SFSObject();
            obj.PutFloat("x", position.x);
            obj.PutFloat("y", position.y);
            obj.PutFloat("z", position.z);

            if (carrierParented != -1)
            {
                position = myairplane.position;
                obj.PutFloat("wx", position.x);
                obj.PutFloat("wy", position.y);
                obj.PutFloat("wz", position.z);
            }

            obj.PutFloat("rx", rotation.x);
            obj.PutFloat("ry", rotation.y);
            obj.PutFloat("rz", rotation.z);
            obj.PutFloat("rw", rotation.w);

            obj.PutFloat("vx", velocity.x);
            obj.PutFloat("vy", velocity.y);
            obj.PutFloat("vz", velocity.z);
            obj.PutLong("t", System.Convert.ToInt64(System.Environment.TickCount));
            obj.PutInt("c", carrierParented);
            try
            {
				smartFox.Send (new ExtensionRequest ("mp", obj, SmartFoxManager.room, true));
            }
            catch (System.Exception exc)
            {
                SmartFoxManager.LogError(exc.ToString());
                SmartFoxManager.Instance.Disconnect();
            }
        }
    }

    /// <summary>
    /// Same layout and throttle, plus the upper body rotation from toppart as "tx/ty/tz/tw"; the
    /// "mf" handler applies it to the remote toppart.
    /// </summary>
    public void SendFPSPosition(Transform toppart)
    {
		if(!multiplayer || airplayer.currentPlane == null)
			return;

		if(Time.time > nextMovement)
        {
			nextMovement = Time.time + movementRate;
            Vector3 position = Vector3.zero;
			if(carrierParented != -1)
				position = GetCarrierById(carrierParented).transform.InverseTransformPoint(myairplane.position);
			else
				position = myairplane.position;

			Quaternion rotation = myairplane.rotation;

			Vector3 velocity = GetComponent<Rigidbody>().velocity;
			
			ISFSObject obj = new SFSObject();
			obj.PutFloat("x", position.x);
			obj.PutFloat("y", position.y);
			obj.PutFloat("z", position.z);

			if(carrierParented != -1)
			{
				position = myairplane.position;
				obj.PutFloat("wx", position.x);
				obj.PutFloat("wy", position.y);
				obj.PutFloat("wz", position.z);
			}

			obj.PutFloat("rx", rotation.x);
			obj.PutFloat("ry", rotation.y);
			obj.PutFloat("rz", rotation.z);
			obj.PutFloat("rw", rotation.w);

			rotation = toppart.rotation;
			obj.PutFloat("tx", rotation.x);
			obj.PutFloat("ty", rotation.y);
			obj.PutFloat("tz", rotation.z);
			obj.PutFloat("tw", rotation.w);

			obj.PutFloat("vx", velocity.x);
			obj.PutFloat("vy", velocity.y);
			obj.PutFloat("vz", velocity.z);
			obj.PutLong("t", System.Convert.ToInt64(System.Environment.TickCount));
			obj.PutInt("c", carrierParented);
			try {
				smartFox.Send (new ExtensionRequest ("mf", obj, SmartFoxManager.room, true));
			} catch (System.Exception exc) {
                SmartFoxManager.LogError(exc.ToString());
				SmartFoxManager.Instance.Disconnect();
			}
		}
	}
	
	/// <summary>
	/// As in the tank, parachuter and FPS senders, on a carrier "x/y/z" is the carrier-local position
	/// and "wx/wy/wz" the world one. "c" carries the carrier id, and -1 when there is none.
	/// </summary>
	public void SendAirplanePosition(Vector3 pos, Vector3 localPos, Quaternion rot, Vector3 velocity, float rotor) {
		// This overload is not throttled and does not check the connection; the parameterless
		// overload supplies the throttle.
		if(!multiplayer) return;
		ISFSObject obj = new SFSObject();
		// On a carrier, as for the other vehicles: "x/y/z" carrier-local, "wx/wy/wz" world.
		obj.PutFloat("x", carrierParented != -1 ? localPos.x : pos.x);
		obj.PutFloat("y", carrierParented != -1 ? localPos.y : pos.y);
		obj.PutFloat("z", carrierParented != -1 ? localPos.z : pos.z);
		if(carrierParented != -1)
		{
			Vector3 pos2 = pos;
			obj.PutFloat("wx", pos2.x);
			obj.PutFloat("wy", pos2.y);
			obj.PutFloat("wz", pos2.z);
		}

		obj.PutFloat("rx", rot.x);
		obj.PutFloat("ry", rot.y);
		obj.PutFloat("rz", rot.z);
		obj.PutFloat("rw", rot.w);
		
		obj.PutFloat("vx", velocity.x);
		obj.PutFloat("vy", velocity.y);
		obj.PutFloat("vz", velocity.z);
		obj.PutFloat("r", rotor);
		obj.PutLong("t", System.Convert.ToInt64(System.Environment.TickCount));
		obj.PutInt("c", carrierParented);
		try {
			smartFox.Send (new ExtensionRequest ("m", obj, SmartFoxManager.room, true));
		} catch (System.Exception exc) {
            SmartFoxManager.LogError(exc.ToString());

			SmartFoxManager.Instance.Disconnect();
		}
		
	}
	
	/// <summary>
	/// Throttled wrapper: off a carrier pos and localPos are the same world point; on one, localPos
	/// is the carrier-local point.
	/// </summary>
	public void SendAirplanePosition() {
        if (!multiplayer || airplayer.currentPlane == null) return;
		if(Time.time > nextMovement) {
			nextMovement = Time.time + movementRate;
			Vector3 pos, localPos;
			if(carrierParented == -1) {
				pos = myairplane.position;
		   		localPos = pos;
			} else {
				pos = myairplane.position;
				localPos = GetCarrierById(carrierParented).transform.InverseTransformPoint(myairplane.position);
			}
			
			// Engine speed from the current propeller travels as "r" and drives SetRotorSpeed on
			// other clients.
			SendAirplanePosition(pos, localPos, myairplane.rotation, GetComponent<Rigidbody>().velocity, propeller.rotor);
		}
	}
	
	/// <summary>
	/// Replaces the transform the position senders read.
	/// </summary>
	public void UpdateTransform(Transform t) {
		myairplane = t;
	}
	
	/// <summary>
	/// True when the given user id belongs to a player whose respawn immunity still runs and who is
	/// still known; also posts an "Immune" line. Null, "-1" and unparsable ids give false. E.g. a
	/// respawn at Time.time 100 with rankid 2 makes the player immune until 115.
	/// </summary>
	public bool IsImmune(string enemyId) {
		if(enemyId == null || enemyId == "-1")
			return false;
        try
        {
            int enemyNumber = 0;
            if (int.TryParse(enemyId, out enemyNumber))
            {
                State player = players.ContainsKey(enemyNumber) ? players[enemyNumber] : null;
                if (player != null && player.resettimestamp >= Time.time)
                {
                    User u = smartFox.UserManager.GetUserById(enemyNumber);
                    if (u != null)
                    {
                        ChatWindow.Instance().AddSystemMessage(u.Name + LanguageScript.Instance.getLanguage("Immune"));
                        return true;
                    }
                }
            }
            else
            {
                Debug.LogError("I couldn't parse int:" + enemyId);
            }
        }
        catch (System.Exception exc)
        {
            Debug.LogError("exception:" + exc);
        }
		return false;
	}

    /// <summary>
    /// Flag senders carry "f", true for the friendly flag; the receiving handlers choose friendFlag
    /// or enemyFlag from it and read the acting user from "u".
    /// </summary>
    public void SendFlagPickUp(bool friendFlag)
    {
        if (!multiplayer || !smartFox.IsConnected)
            return;
        ISFSObject obj = new SFSObject();
        obj.PutBool("f", friendFlag);
        smartFox.Send(new ExtensionRequest("fpu", obj, SmartFoxManager.room, false));
    }

    /// <summary>
    /// Drop, capture, return and position messages carry the flag's position and rotation as
    /// "x/y/z" and "rx..rw".
    /// </summary>
    public void SendFlagDrop(bool friendFlag, Vector3 pos, Quaternion rot)
    {
        if (!multiplayer || !smartFox.IsConnected)
            return;
        ISFSObject obj = new SFSObject();

        obj.PutBool("f", friendFlag);

        obj.PutFloat("x", pos.x);
        obj.PutFloat("y", pos.y);
        obj.PutFloat("z", pos.z);

        obj.PutFloat("rx", rot.x);
        obj.PutFloat("ry", rot.y);
        obj.PutFloat("rz", rot.z);
        obj.PutFloat("rw", rot.w);

        smartFox.Send(new ExtensionRequest("fd", obj, SmartFoxManager.room, false));
    }

    public void SendFlagCaptured(bool friendFlag, Vector3 pos, Quaternion rot)
    {
        if (!multiplayer || !smartFox.IsConnected)
            return;
        ISFSObject obj = new SFSObject();

        obj.PutBool("f", friendFlag);

        obj.PutFloat("x", pos.x);
        obj.PutFloat("y", pos.y);
        obj.PutFloat("z", pos.z);

        obj.PutFloat("rx", rot.x);
        obj.PutFloat("ry", rot.y);
        obj.PutFloat("rz", rot.z);
        obj.PutFloat("rw", rot.w);
        smartFox.Send(new ExtensionRequest("fc", obj, SmartFoxManager.room, false));
    }

    public void SendFlagReturned(bool friendFlag, Vector3 pos, Quaternion rot)
    {
        if (!multiplayer || !smartFox.IsConnected)
            return;
        ISFSObject obj = new SFSObject();

        obj.PutBool("f", friendFlag);

        obj.PutFloat("x", pos.x);
        obj.PutFloat("y", pos.y);
        obj.PutFloat("z", pos.z);

        obj.PutFloat("rx", rot.x);
        obj.PutFloat("ry", rot.y);
        obj.PutFloat("rz", rot.z);
        obj.PutFloat("rw", rot.w);
        smartFox.Send(new ExtensionRequest("fr", obj, SmartFoxManager.room, false));
    }


    public void SendFlagPosition(bool friendFlag, Vector3 pos, Quaternion rot)
    {
        if (!multiplayer || !smartFox.IsConnected)
            return;
        ISFSObject obj = new SFSObject();

        obj.PutBool("f", friendFlag);

        obj.PutFloat("x", pos.x);
        obj.PutFloat("y", pos.y);
        obj.PutFloat("z", pos.z);

        obj.PutFloat("rx", rot.x);
        obj.PutFloat("ry", rot.y);
        obj.PutFloat("rz", rot.z);
        obj.PutFloat("rw", rot.w);
        smartFox.Send(new ExtensionRequest("fp", obj, SmartFoxManager.room, false));
    }

    /// <summary>
    /// Sends a tank shot over UDP. The "ft" handler on other clients fires from the tank's own
    /// cannon rather than from pos, and passes distance and damage through.
    /// </summary>
    public void FireTank(Vector3 pos, Vector3 dir, float distance, float damage)
    {
        if (!multiplayer || !smartFox.IsConnected)
            return;
        ISFSObject obj = new SFSObject();
        obj.PutFloat("x", pos.x);
        obj.PutFloat("y", pos.y);
        obj.PutFloat("z", pos.z);
        obj.PutFloat("dx", dir.x);
        obj.PutFloat("dy", dir.y);
        obj.PutFloat("dz", dir.z);
        obj.PutFloat("dis", distance);
        obj.PutFloat("d", damage);
        smartFox.Send(new ExtensionRequest("ft", obj, SmartFoxManager.room, true));
    }

    /// <summary>
    /// Sends a shot direction; receivers fire from the shooter's parachute body if it has one,
    /// otherwise from its propeller.
    /// </summary>
    public void Fire(Vector3 pos, Vector3 dir)
    {
	    if(!multiplayer || !smartFox.IsConnected) return;
	    ISFSObject obj = new SFSObject();
	    obj.PutFloat("x", pos.x);
	    obj.PutFloat("y", pos.y);
	    obj.PutFloat("z", pos.z);
	    obj.PutFloat("dx", dir.x);
	    obj.PutFloat("dy", dir.y);
	    obj.PutFloat("dz", dir.z);
	    smartFox.Send(new ExtensionRequest("f",obj,SmartFoxManager.room, true));
	}
	/// <summary>
	/// The bomb's rotation travels in "dx/dy/dz/dw", as the "b" handler reads it.
	/// </summary>
	public void Bomb(Vector3 pos, Quaternion rot, Vector3 velocity) {
        if (!multiplayer || !smartFox.IsConnected) return;
		ISFSObject obj = new SFSObject();
		obj.PutFloat("x", pos.x);
		obj.PutFloat("y", pos.y);
		obj.PutFloat("z", pos.z);
		obj.PutFloat("dx", rot.x);
		obj.PutFloat("dy", rot.y);
		obj.PutFloat("dz", rot.z);
		obj.PutFloat("dw", rot.w);
		obj.PutFloat("vx", velocity.x);
		obj.PutFloat("vy", velocity.y);
		obj.PutFloat("vz", velocity.z);
		smartFox.Send(new ExtensionRequest("b",obj,SmartFoxManager.room, false));
	}
	
	/// <summary>
	/// Reports damage to a carrier together with the local user's id as "who".
	/// </summary>
	public void BombCarrier(int carrierId, float damage) {
		if(!multiplayer || !smartFox.IsConnected) return;
        SmartFoxManager.Log("enviando bombardeo de carrier (0 is left, 1 is right):" + carrierId);
		ISFSObject obj = new SFSObject();
		obj.PutInt("p", carrierId);
		obj.PutInt("who", SmartFoxManager.Connection.MySelf.Id);
		obj.PutFloat("d", damage);
		smartFox.Send(new ExtensionRequest("ec",obj,SmartFoxManager.room, false));
	}
	
	/// <summary>
	/// A null attacker is sent as -1; any other value goes through int.Parse, which throws on
	/// non-numeric text.
	/// </summary>
	public void GotBombed(string n, string byWho, float damage) {
		if(!multiplayer || !smartFox.IsConnected) return;
        SmartFoxManager.Log("enviando bombardeo de:" + n + " by:" + byWho);
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("n", n);
		obj.PutInt("who", byWho == null ? -1 : int.Parse(byWho));
		obj.PutFloat("d", damage);
		smartFox.Send(new ExtensionRequest("eo",obj,SmartFoxManager.room, false));
	}
	
	/// <summary>
	/// Announces the local player's new internal id to the room.
	/// </summary>
	public void SendInternalId(int internalid) {
		if(!multiplayer || !smartFox.IsConnected) return;
		Debug.LogError ("sending internalid:" + internalid);
	    ISFSObject obj = new SFSObject();
	    obj.PutInt("id",internalid);
	    smartFox.Send(new ExtensionRequest("ind",obj,SmartFoxManager.room, false));
	}
	
	/// <summary>
	/// Reports that the local player hit another user. A target still immune after respawn only
	/// gets an "Immune" line and nothing is sent. The target's current internal id is sent as "in",
	/// so a hit on an earlier life can be discarded.
	/// </summary>
	public void EnemyFired(string enemyId, float power, string where) {
        if (!multiplayer || enemyId == null || !smartFox.IsConnected)
            return;
        // int.Parse throws on non-numeric ids; "-1" parses to -1 and skips the lookup below.
        int enemyNumber = int.Parse(enemyId);
		int internalId = 0;
		if(enemyId != "-1") {
			State state = players.ContainsKey(enemyNumber) ? players[enemyNumber] : null;
			User u = smartFox.UserManager.GetUserById(enemyNumber);
			if(u != null) {
				// A target without "internalid" is reported with 0.
				internalId = (u.ContainsVariable("internalid") ? u.GetVariable("internalid").GetIntValue() : 0);
                if (state != null && state.resettimestamp >= Time.time)
                {
                    ChatWindow.Instance().AddSystemMessage(u.Name + LanguageScript.Instance.getLanguage("Immune"));
                    return;
                }
				// Hits on parts named "wing..." get the wing message, "canope" gets none, and any
				// other part gets the plain hit message.
				if(where != null) {
					if(where.StartsWith("wing")) {
						ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("YouHit") + " " + u.Name + LanguageScript.Instance.getLanguage("YouHitWing"));
					} else if(where != "canope") {
						ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("YouHit") + " " + u.Name);
					}
				}
			}
		}

	    ISFSObject obj = new SFSObject();
	    
	    obj.PutInt("n",enemyNumber);
	    obj.PutFloat("power",power);
	    obj.PutInt("in",internalId);
		// "where" is added only when it is neither null nor empty.
		if(where != null && where != string.Empty) {
	    	obj.PutUtfString("where",where);
		}
	    
	    smartFox.Send(new ExtensionRequest("ef",obj,SmartFoxManager.room, false));
	}

	/// <summary>
	/// Sends "pe" for the local parachuter's death, with the killer's id as "n" or -1 when no id is
	/// given; the chat line names a killer still in the room.
	/// </summary>
	public void ParachuteExplode(string id) {
		if(!multiplayer || !smartFox.IsConnected)
			return;
		
		ISFSObject obj = new SFSObject();
		
		if(id != null) {
			
			obj.PutInt("n",int.Parse(id));
			SmartFoxManager.Log("id is:" + id);
			User u = smartFox.UserManager.GetUserById(int.Parse(id));
			if(u == null) {
				// The shooter has already left the room: no line names him.
			} else if(!SmartFoxManager.allVsAll) {
                ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("BroughtDownBy") + u.Name);
			} else {
                // In all-versus-all mode the killer's "kills" variable is appended to the line.
                ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("BroughtDownBy") + u.Name + " (" + u.GetVariable("kills").Value + " kills)");
			}
			
		} else {
			obj.PutInt("n",-1);
		}
		
        smartFox.Send(new ExtensionRequest("pe", obj, SmartFoxManager.room, false));
	}

	/// <summary>
	/// Sends "te" for the local tank's destruction, naming the attacker in chat when known.
	/// </summary>
	public void TankExplode(string id) {
		if(!multiplayer || !smartFox.IsConnected)
			return;
		
		ISFSObject obj = new SFSObject();
		
		if(id != null) {

			obj.PutInt("n",int.Parse(id));
			SmartFoxManager.Log("id is:" + id);
			User u = smartFox.UserManager.GetUserById(int.Parse(id));
            if(u != null) ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("DestroyedBy") + u.Name);

		} else {
			obj.PutInt("n",-1);
		}
		
        smartFox.Send(new ExtensionRequest("te", obj, SmartFoxManager.room, false));
	}
	
	/// <summary>
	/// Sends "e" for the local plane's death; unlike the parachuter and tank versions, "-1" is also
	/// treated as no killer.
	/// </summary>
	public void Explode(string id) {
		if(!multiplayer || !smartFox.IsConnected) 
			return;
		
		ISFSObject obj = new SFSObject();
		
		if(id != null && id != "-1") {

			obj.PutInt("n",int.Parse(id));
			SmartFoxManager.Log("id is:" + id);
			User u = smartFox.UserManager.GetUserById(int.Parse(id));
			if(u == null) {
				// The shooter has already left the room: no line names him.
			} else if(!SmartFoxManager.allVsAll) {
                ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("BroughtDownBy") + u.Name);
			} else {
                ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("BroughtDownBy") + u.Name + " (" + u.GetVariable("kills").Value + " kills)");
			}

		} else {
			obj.PutInt("n",-1);
		}

	    smartFox.Send(new ExtensionRequest("e", obj, SmartFoxManager.room, false));
	}

	/// <summary>
	/// Starts this player's smoke on other clients; "bs" is answered on the tank when there is one,
	/// else on the plane.
	/// </summary>
	public void BeginSmoke()
    {
	    if(!multiplayer || !smartFox.IsConnected) return;
	    smartFox.Send(new ExtensionRequest("bs",new SFSObject(),SmartFoxManager.room, false));
	}

	/// <summary>
	/// "c" crashes this player's instance on other clients.
	/// </summary>
	public void Crash() {
	    if(!multiplayer || !smartFox.IsConnected) return;
		SmartFoxManager.Log("sending crash");
	    smartFox.Send(new ExtensionRequest("c",new SFSObject(),SmartFoxManager.room, false));
	}
	
	/// <summary>
	/// Called from FixedUpdate after a restart; other clients then destroy this player's old
	/// instances and start its immunity.
	/// </summary>
	public void Restart() {
	    if(!multiplayer || !smartFox.IsConnected) return;
	    smartFox.Send(new ExtensionRequest("re",new SFSObject(),SmartFoxManager.room, false));
	}
	
	
	/// <summary>
	/// Callbacks are registered only when SmartFoxManager reports no error.
	/// </summary>
	private string connectMe() {
		string errorMessage = SmartFoxManager.Instance.connectMe();
		if(errorMessage ==  null) {
			UnregisterSFSSceneCallbacks();
			RegisterSFSSceneCallbacks();
		}
		return errorMessage;
	}
	
	/// <summary>
	/// On success the cached connection is refreshed, so senders use the new SmartFox object.
	/// </summary>
	public void OnConnection(BaseEvent evt) {
		bool success = (bool)evt.Params["success"];
		string error = (string)evt.Params["errorMessage"];

		if (success) 
		{
		    SmartFoxManager.Log("nConnected");
		    smartFox = SmartFoxManager.Connection;
		} else {
			showAlert = "Error registering, please try later";
			SmartFoxManager.Log( error );
		}
	}
	
	/// <summary>
	/// Shows the connection error, stops multiplayer, tells the mission manager and drops the
	/// callbacks. It does not read evt, which lets OnExtensionResponse call it with null.
	/// </summary>
	private void OnConnectionLost(BaseEvent evt) 
	{
		SmartFoxManager.Log("nConnection lost / no connection to server");
		showAlert = LanguageScript.Instance.getLanguage("ErrorConnecting");
		multiplayer = false;
        missionManager.OnConnectionLost();
        UnregisterSFSSceneCallbacks();
	}
	
	
	/// <summary>
	/// Disabling the component stops network work and removes every listener.
	/// </summary>
	void OnDisable() 
	{
	  	multiplayer = false;
		UnregisterSFSSceneCallbacks();
	}
	
	public void OnAdminMessage(BaseEvent evt) {
		
		string message = (string)evt.Params["message"];
		SmartFoxManager.Log("Admin said: " + message);
		movingAirplane.DisplayNotification(message);
	}
	
	/// <summary>
	/// A message starting with ":" goes to chat as a promotion without its colon; others show as a
	/// notification.
	/// </summary>
	public void OnModeratorMessage(BaseEvent evt) {
		
		string message = (string)evt.Params["message"];
		SmartFoxManager.Log("Moderator said: " + message);
		if(message.StartsWith(":")) {
			ChatWindow.Instance().AddPromotionMessage(message.Substring(1));
		} else {
			movingAirplane.DisplayNotification(message);
		}
	}
	
	public void OnDebugMessage(BaseEvent evt) {
		string message = (string)evt.Params["message"];
		SmartFoxManager.Log("n[SFS DEBUG] " + message);
	}
	#endregion
	
	#region AIRPLANEMODEL
	/// <summary>
	/// Resolves a plane type id to its prefab through GameManager.
	/// </summary>
	private GameObject LoadPlane(int idavion)
	{
		return GameManager.Instance().fromAvionIdToGameObject(idavion);
	}

	/// <summary>
	/// Spawns a tank in the enemy layer with a mass of 1000; its engine is flagged as coming from a
	/// parachuter.
	/// </summary>
	public GameObject InstantiateStaticTank(Vector3 pos, Quaternion rot)
	{
		GameObject newTank = (GameObject)ObjectInstantiator.Instantiate(tanks[0],pos,rot);
		Rigidbody rb = newTank.GetComponent<Rigidbody>();
		TankEngineManager tankEngine = newTank.GetComponent<TankEngineManager>();
		tankEngine.isTankFromParachuter = true;
		if(rb != null)
		{
			rb.mass = 1000;
		}
		foreach(Collider collider in newTank.GetComponentsInChildren<Collider>()) {
			collider.gameObject.layer = LayerMask.NameToLayer("enemy");
			collider.gameObject.tag = "enemy";
		}
		return newTank;
	}
	#endregion


	/// <summary>
	/// Linear search by carrierId; returns null when none matches, and callers in this class use
	/// the result without a null check.
	/// </summary>
	private CarrierMultiplayerMove GetCarrierById(int id)
	{
		foreach(CarrierMultiplayerMove carrier in carriers)
		{
			if(carrier.carrierId == id)
			{
				return carrier;
			}
		}
		return null;
	}

    /// <summary>
    /// Attaches a flag to a freshly created instance when room variables say this user holds it;
    /// called after every instance creation in the movement handlers.
    /// </summary>
    void AssignFlagToPlayer(State player)
    {
        if (SmartFoxManager.flagBegins != -1)
        {

            if (SmartFoxManager.room.ContainsVariable("fuf") && ((UserVariable)SmartFoxManager.room.GetVariable("fuf")).GetIntValue() == player.userid)
                friendFlag.AssignToPlayer(player);
            else if (SmartFoxManager.room.ContainsVariable("fue") && ((UserVariable)SmartFoxManager.room.GetVariable("fue")).GetIntValue() == player.userid)
                enemyFlag.AssignToPlayer(player);


        }
    }

	/// <summary>
	/// Handles every extension command from the server on Unity's main thread. Movement commands
	/// create, swap or update remote instances; the rest handle fire, bombs, flags, explosions,
	/// respawns, ping, game results and account data. Any exception disconnects and runs
	/// OnConnectionLost.
	/// </summary>
	private void OnExtensionResponse(BaseEvent evt) {
		// The body runs through the dispatcher on the main thread; each "return" below leaves only
		// this lambda.
		UnityThreadHelper.Dispatcher.Dispatch(() => {
			try {
				string cmd = (string)evt.Params["cmd"];
			    ISFSObject dataObj = (SFSObject)evt.Params["params"];

				// Every movement command drops any packet whose sender tick is not newer than the
				// last one seen from that sender.
				if(cmd == "m") {
					// Stamps are compared per sender across all four movement commands: after an
					// "m" with t 5000, an "mt" from the same user with t 4990 is dropped.
					long time = dataObj.GetLong("t");
					int sender = dataObj.GetInt("id");
					if(!lastPackageTimes.ContainsKey(sender) || time > lastPackageTimes[sender]) {
						lastPackageTimes[sender] = time;
						Vector3 position = new Vector3(dataObj.GetFloat("x"), dataObj.GetFloat("y"), dataObj.GetFloat("z"));
						Quaternion rotation = new Quaternion(dataObj.GetFloat("rx"),dataObj.GetFloat("ry"), dataObj.GetFloat("rz"), dataObj.GetFloat("rw"));
						Vector3 velocity = new Vector3(dataObj.GetFloat("vx"), dataObj.GetFloat("vy"), dataObj.GetFloat("vz"));
						float rotor = dataObj.GetFloat("r");
						int id = dataObj.GetInt("id");
						State player = players.ContainsKey(id) ? players[id] : null;
						int carrierId = dataObj.ContainsKey("c") ? dataObj.GetInt("c") : -1;
						// First sign of this user: a State and a plane are created together;
						// unknown users are skipped.
						if(player == null) {
							User u= smartFox.UserManager.GetUserById(id);
							if (u==null) return;
							player = new State();
							player.playerName = u.Name;
							player.team = u.GetVariable("type").GetStringValue();
							player.rankid = u.GetVariable("rankid").GetIntValue();
							player.internalId = (u.ContainsVariable("internalid") ? u.GetVariable("internalid").GetIntValue() : 0);
							player.userid = u.Id;
							// The "plane" variable is a string holding the numeric plane type.
							player.planeType = int.Parse(u.GetVariable("plane").GetStringValue());
							player.instanceAirplane = (GameObject) ObjectInstantiator.Instantiate(LoadPlane(player.planeType),position, rotation);
							// Remote planes are shown at twice the prefab scale.
							player.instanceAirplane.transform.localScale = Vector3.one * 2f;
				    		player.propeller = (PropellerManager) player.instanceAirplane.GetComponent(typeof(PropellerManager));
							player.clanid = u.GetVariable("clanid").GetIntValue();
							player.clan = player.clanid==-1?null:u.GetVariable("clan").GetStringValue();
							// Marks the plane as enemy or friend, with clan, name, id as text and
							// the texture index parsed from "planetexture".
							player.propeller.SetEnemy(!IsFriend(player.team), player.clan, u.Name, string.Empty+id, int.Parse ( u.GetVariable("planetexture").GetStringValue()));
							player.friend = IsFriend(player.team);
							player.reset = true;
							// The spawned plane is parented under its carrier or under BaseGame,
							// so its localPosition is in the frame doPhysics expects.
							if(carrierId != -1) {
								player.carrier = GetCarrierById(carrierId).transform;
								player.instanceAirplane.transform.parent = player.carrier;
							} else {
								player.instanceAirplane.transform.parent = baseGame;
							}
		
							// Every collider goes to the "enemy" layer and tag, including those of
							// friendly players.
							foreach(Collider collider in player.instanceAirplane.GetComponentsInChildren<Collider>()) {
								collider.gameObject.layer = LayerMask.NameToLayer("enemy");
								collider.gameObject.tag = "enemy";
							}
							player.instanceAirplane.layer = LayerMask.NameToLayer("enemy");
							player.instanceAirplane.tag = "enemy";
							player.propeller.FadeEngine();
							// Receive time on the local clock, used by doPhysics for blending and
							// expiry.
							player.gpsAirplane.timestamp = System.Environment.TickCount;
							player.gpsAirplane.pos = position;
							player.gpsAirplane.velocity = velocity;
							player.gpsAirplane.rot = rotation;
							
							players[id] = player;

                            AssignFlagToPlayer(player);
						} else {
							// Known user without a live plane, as after a respawn or a change from
							// another vehicle: a new plane is built.
							if(player.instanceAirplane == null) {
								User u= smartFox.UserManager.GetUserById(id);
								if (u==null) return;
								player.team = u.GetVariable("type").GetStringValue();
								player.planeType = int.Parse(u.GetVariable("plane").GetStringValue());
								player.instanceAirplane = (GameObject) ObjectInstantiator.Instantiate(LoadPlane(player.planeType),position, rotation);
								player.instanceAirplane.transform.localScale = Vector3.one * 2f;
				    			player.propeller = (PropellerManager) player.instanceAirplane.GetComponent(typeof(PropellerManager));
								player.clanid = u.GetVariable("clanid").GetIntValue();
								player.clan = player.clanid==-1?null:u.GetVariable("clan").GetStringValue();
								player.propeller.SetEnemy(!IsFriend(player.team), player.clan, u.Name, string.Empty+id, int.Parse ( u.GetVariable("planetexture").GetStringValue()));
								player.friend = IsFriend(player.team);
								player.reset = true;

								
								foreach(Collider collider in player.instanceAirplane.GetComponentsInChildren<Collider>()) {
									collider.gameObject.layer = LayerMask.NameToLayer("enemy");
									collider.gameObject.tag = "enemy";
								}
								player.instanceAirplane.layer = LayerMask.NameToLayer("enemy");
								player.instanceAirplane.tag = "enemy";
								player.propeller.FadeEngine();

                                AssignFlagToPlayer(player);
							}
							// Parent follows the carrier id of each packet, so a plane that lands
							// on or leaves a carrier is re-parented.
							if(carrierId != -1) {
								player.carrier = GetCarrierById(carrierId).transform;
								if(player.instanceAirplane.transform.parent != player.carrier) {
									player.instanceAirplane.transform.parent = player.carrier;
								}
							} else {
								player.carrier = null;
								if(player.instanceAirplane.transform.parent != baseGame) {
									player.instanceAirplane.transform.parent = baseGame;
								}
							}


							// Each packet replaces the whole gps record; planes carry no turret,
							// so torret is zero.
							Data mygpsdata;
							mygpsdata.timestamp = System.Environment.TickCount;
							mygpsdata.pos = position;
							mygpsdata.velocity = velocity;
							mygpsdata.rot = rotation;
							mygpsdata.torret = Vector3.zero;
							player.gpsAirplane = mygpsdata;
						}
						// Runs for both new and existing players after the pose is stored.
						player.propeller.SetRotorSpeed(rotor);

					}
				} else if(cmd == "mf") {
					long time = dataObj.GetLong("t");
					int sender = dataObj.GetInt("id");
					if(!lastPackageTimes.ContainsKey(sender) || time > lastPackageTimes[sender]) {
						lastPackageTimes[sender] = time;
						Vector3 position = new Vector3(dataObj.GetFloat("x"), dataObj.GetFloat("y"), dataObj.GetFloat("z"));
						Quaternion rotation = new Quaternion(dataObj.GetFloat("rx"),dataObj.GetFloat("ry"), dataObj.GetFloat("rz"), dataObj.GetFloat("rw"));
						Quaternion rotation2 = new Quaternion(dataObj.GetFloat("tx"),dataObj.GetFloat("ty"), dataObj.GetFloat("tz"), dataObj.GetFloat("tw"));
						Vector3 velocity = new Vector3(dataObj.GetFloat("vx"), dataObj.GetFloat("vy"), dataObj.GetFloat("vz"));
						int id = dataObj.GetInt("id");
						State player = players.ContainsKey(id) ? players[id] : null;
						int carrierId = dataObj.ContainsKey("c") ? dataObj.GetInt("c") : -1;
						if(player == null) {
							User u= smartFox.UserManager.GetUserById(id);
							if (u==null) return;
							player = new State();
							player.playerName = u.Name;
							player.team = u.GetVariable("type").GetStringValue();
							player.rankid = u.GetVariable("rankid").GetIntValue();
							player.internalId = (u.ContainsVariable("internalid") ? u.GetVariable("internalid").GetIntValue() : 0);
							player.userid = u.Id;
							player.planeType = int.Parse(u.GetVariable("plane").GetStringValue());
							player.instanceFPS = (GameObject) ObjectInstantiator.Instantiate(parachutes[0], position, rotation);
							player.parachuteMovement = player.instanceFPS.GetComponent<ParachuteMovement>();
							player.parachuteMovement.isFPS = true;
							AnimationController ac = player.instanceFPS.GetComponent<AnimationController>();
							ac.enabled = true;
							Destroy(player.parachuteMovement.parachute.gameObject);
							player.clanid = u.GetVariable("clanid").GetIntValue();
							player.clan = player.clanid==-1?null:u.GetVariable("clan").GetStringValue();
							player.parachuteMovement.SetEnemy(!IsFriend(player.team), player.clan, u.Name, string.Empty+id, 0);
							player.friend = IsFriend(player.team);
							player.reset = true;
							if(carrierId != -1) {
								player.carrier = GetCarrierById(carrierId).transform;
								player.instanceFPS.transform.parent = player.carrier;
							} else {
								player.instanceFPS.transform.parent = baseGame;
							}		
							foreach(Collider collider in player.instanceFPS.GetComponentsInChildren<Collider>()) {
								collider.gameObject.layer = (int)UnityLayers.Enemy;
								collider.gameObject.tag = "enemy";
							}
							player.instanceFPS.layer = (int)UnityLayers.Enemy;
							player.instanceFPS.tag = "enemy";
							player.gpsParachuter.timestamp = System.Environment.TickCount;
							player.gpsParachuter.pos = position;
							player.gpsParachuter.velocity = velocity;
							player.gpsParachuter.rot = rotation;
							player.parachuteMovement.ActivateNetworkPlayer();
							players[id] = player;

                            AssignFlagToPlayer(player);

						} else {
							if(player.instanceFPS == null) {
								User u= smartFox.UserManager.GetUserById(id);
								if (u==null) return;
								player.team = u.GetVariable("type").GetStringValue();
								player.planeType = int.Parse(u.GetVariable("plane").GetStringValue());

								// A parachuter instance is destroyed when the user turns into an
								// FPS soldier.
								if(player.instanceParachuter != null) {
									movingAirplane.enemies.Remove(player.instanceParachuter);
                                    DestroyPlayer(player, player.instanceParachuter);
									player.instanceParachuter = null;
								}
								// The plane is only taken out of the enemy list here; doPhysics
								// destroys it once its gps data is 4 s old.
								if(player.instanceAirplane != null) {
									movingAirplane.enemies.Remove(player.instanceAirplane);
								}

								player.instanceFPS = (GameObject) ObjectInstantiator.Instantiate(parachutes[0], position, rotation);
								player.parachuteMovement = player.instanceFPS.GetComponent<ParachuteMovement>();
								player.parachuteMovement.isFPS = true;
								AnimationController ac = player.instanceFPS.GetComponent<AnimationController>();
								ac.enabled = true;
								Destroy(player.parachuteMovement.parachute.gameObject);
								player.clanid = u.GetVariable("clanid").GetIntValue();
								player.clan = player.clanid==-1?null:u.GetVariable("clan").GetStringValue();
								player.parachuteMovement.SetEnemy(!IsFriend(player.team), player.clan, u.Name, string.Empty+id, 0);
								player.friend = IsFriend(player.team);
								foreach(Collider collider in player.instanceFPS.GetComponentsInChildren<Collider>()) {
									collider.gameObject.layer = (int)UnityLayers.Enemy;
									collider.gameObject.tag = "enemy";
								}
								player.instanceFPS.layer = (int)UnityLayers.Enemy;
								player.instanceFPS.tag = "enemy";
								player.parachuteMovement.ActivateNetworkPlayer();
                                AssignFlagToPlayer(player);
							}

							if(carrierId != -1) {
								player.carrier = GetCarrierById(carrierId).transform;
								if(player.instanceFPS.transform.parent != player.carrier) {
									player.instanceFPS.transform.parent = player.carrier;
								}
							} else {
								player.carrier = null;
								if(player.instanceFPS.transform.parent != baseGame) {
									player.instanceFPS.transform.parent = baseGame;
								}
							}

							// Upper body rotation is applied directly, without blending.
							player.parachuteMovement.toppart.transform.rotation = rotation2;

							Data mygpsdata;
							mygpsdata.timestamp = System.Environment.TickCount;
							mygpsdata.pos = position;
							mygpsdata.velocity = velocity;
							mygpsdata.rot = rotation;
							mygpsdata.torret = Vector3.zero;
							player.gpsParachuter = mygpsdata;
						}
					}
				} else if(cmd == "mp") {
					long time = dataObj.GetLong("t");
					int sender = dataObj.GetInt("id");
					if(!lastPackageTimes.ContainsKey(sender) || time > lastPackageTimes[sender]) {
						lastPackageTimes[sender] = time;
						Vector3 position = new Vector3(dataObj.GetFloat("x"), dataObj.GetFloat("y"), dataObj.GetFloat("z"));
						Quaternion rotation = new Quaternion(dataObj.GetFloat("rx"),dataObj.GetFloat("ry"), dataObj.GetFloat("rz"), dataObj.GetFloat("rw"));
						Vector3 velocity = new Vector3(dataObj.GetFloat("vx"), dataObj.GetFloat("vy"), dataObj.GetFloat("vz"));
						int id = dataObj.GetInt("id");
						State player = players.ContainsKey(id) ? players[id] : null;
						int carrierId = dataObj.ContainsKey("c") ? dataObj.GetInt("c") : -1;
						if(player == null) {
							User u= smartFox.UserManager.GetUserById(id);
							if (u==null) return;
							player = new State();
							player.playerName = u.Name;
							player.team = u.GetVariable("type").GetStringValue();
							player.rankid = u.GetVariable("rankid").GetIntValue();
							player.internalId = (u.ContainsVariable("internalid") ? u.GetVariable("internalid").GetIntValue() : 0);
							player.userid = u.Id;
							player.planeType = int.Parse(u.GetVariable("plane").GetStringValue());
							player.instanceParachuter = (GameObject) ObjectInstantiator.Instantiate(parachutes[0],position, rotation);
							player.parachuteMovement = player.instanceParachuter.GetComponent<ParachuteMovement>();
							player.clanid = u.GetVariable("clanid").GetIntValue();
							player.clan = player.clanid==-1?null:u.GetVariable("clan").GetStringValue();
							player.parachuteMovement.SetEnemy(!IsFriend(player.team), player.clan, u.Name, string.Empty+id, 0);
							player.friend = IsFriend(player.team);
							player.reset = true;
							if(carrierId != -1) {
								player.carrier = GetCarrierById(carrierId).transform;
								player.instanceParachuter.transform.parent = player.carrier;
							} else {
								player.instanceParachuter.transform.parent = baseGame;
							}
							foreach(Collider collider in player.instanceParachuter.GetComponentsInChildren<Collider>()) {
								collider.gameObject.layer = (int)UnityLayers.Enemy;
								collider.gameObject.tag = "enemy";
							}
							player.instanceParachuter.layer = (int)UnityLayers.Enemy;
							player.instanceParachuter.tag = "enemy";
							player.gpsParachuter.timestamp = System.Environment.TickCount;
							player.gpsParachuter.pos = position;
							player.gpsParachuter.velocity = velocity;
							player.gpsParachuter.rot = rotation;
							player.parachuteMovement.ActivateNetworkPlayer();
							
							players[id] = player;

                            AssignFlagToPlayer(player);
							
						} else {
							if(player.instanceParachuter == null) {
								User u= smartFox.UserManager.GetUserById(id);
								if (u==null) return;
								player.team = u.GetVariable("type").GetStringValue();
								player.planeType = int.Parse(u.GetVariable("plane").GetStringValue());
								if(player.instanceAirplane != null) {
									movingAirplane.enemies.Remove(player.instanceAirplane);
								}
								player.instanceParachuter = (GameObject) ObjectInstantiator.Instantiate(parachutes[0],position, rotation);
								player.parachuteMovement = player.instanceParachuter.GetComponent<ParachuteMovement>();
								player.clanid = u.GetVariable("clanid").GetIntValue();
								player.clan = player.clanid==-1?null:u.GetVariable("clan").GetStringValue();
								player.parachuteMovement.SetEnemy(!IsFriend(player.team), player.clan, u.Name, string.Empty+id, 0);
								player.friend = IsFriend(player.team);
								foreach(Collider collider in player.instanceParachuter.GetComponentsInChildren<Collider>()) {
									collider.gameObject.layer = (int)UnityLayers.Enemy;
									collider.gameObject.tag = "enemy";
								}
								player.instanceParachuter.layer = (int)UnityLayers.Enemy;
								player.instanceParachuter.tag = "enemy";
								player.parachuteMovement.ActivateNetworkPlayer();
                                AssignFlagToPlayer(player);
							}
							if(carrierId != -1) {
								player.carrier = GetCarrierById(carrierId).transform;
								if(player.instanceParachuter.transform.parent != player.carrier) {
									player.instanceParachuter.transform.parent = player.carrier;
								}
							} else {
								player.carrier = null;
								if(player.instanceParachuter.transform.parent != baseGame) {
									player.instanceParachuter.transform.parent = baseGame;
								}
							}

							Data mygps;
							mygps.timestamp = System.Environment.TickCount;
							mygps.pos = position;
							mygps.velocity = velocity;
							mygps.rot = rotation;
							mygps.torret = Vector3.zero;
							player.gpsParachuter = mygps;
						}
					}
				} else if(cmd == "mt") {
					long time = dataObj.GetLong("t");
					int sender = dataObj.GetInt("id");
					if(!lastPackageTimes.ContainsKey(sender) || time > lastPackageTimes[sender]) {
						lastPackageTimes[sender] = time;
						Vector3 position = new Vector3(dataObj.GetFloat("x"), dataObj.GetFloat("y"), dataObj.GetFloat("z"));
						Quaternion rotation = new Quaternion(dataObj.GetFloat("rx"),dataObj.GetFloat("ry"), dataObj.GetFloat("rz"), dataObj.GetFloat("rw"));
						// Turret angles arrive as x and y; z is fixed at 0.
						Vector3 torret = new Vector3(dataObj.GetFloat("tx"), dataObj.GetFloat("ty"), 0);
						Vector3 velocity = new Vector3(dataObj.GetFloat("vx"), dataObj.GetFloat("vy"), dataObj.GetFloat("vz"));
						float rotor = dataObj.GetFloat("r");
						int id = dataObj.GetInt("id");
						State player = players.ContainsKey(id) ? players[id] : null;
						int carrierId = dataObj.ContainsKey("c") ? dataObj.GetInt("c") : -1;
						if(player == null) {
							User u= smartFox.UserManager.GetUserById(id);
							if (u==null) return;
							player = new State();
							player.playerName = u.Name;
							player.team = u.GetVariable("type").GetStringValue();
							player.rankid = u.GetVariable("rankid").GetIntValue();
							player.internalId = (u.ContainsVariable("internalid") ? u.GetVariable("internalid").GetIntValue() : 0);
							player.userid = u.Id;
							player.planeType = int.Parse(u.GetVariable("plane").GetStringValue());
							player.instanceTank = (GameObject) ObjectInstantiator.Instantiate(tanks[0], position, rotation);
							Rigidbody rb = player.instanceTank.GetComponent<Rigidbody>();
							// Remote tanks get a mass of 1000, as in InstantiateStaticTank.
							if(rb != null)
							{
								rb.mass = 1000;
							}
							player.tankEngine = player.instanceTank.GetComponent<TankEngineManager>();
			    			player.tankEngine.SetRotorSpeed(rotor);
							player.clanid = u.GetVariable("clanid").GetIntValue();
							player.clan = player.clanid==-1?null:u.GetVariable("clan").GetStringValue();
							player.tankEngine.SetEnemy(!IsFriend(player.team), player.clan, u.Name, string.Empty+id, 0);
							player.friend = IsFriend(player.team);
							player.reset = true;
							if(carrierId != -1) {
								player.carrier = GetCarrierById(carrierId).transform;
								player.instanceTank.transform.parent = player.carrier;
							} else {
								player.instanceTank.transform.parent = baseGame;
							}
							
							foreach(Collider collider in player.instanceTank.GetComponentsInChildren<Collider>()) {
								collider.gameObject.layer = LayerMask.NameToLayer("enemy");
								collider.gameObject.tag = "enemy";
							}
							player.instanceTank.layer = LayerMask.NameToLayer("enemy");
							player.instanceTank.tag = "enemy";
			    			// Turret angles are set directly on each packet, without blending.
			    			player.tankEngine.torret.localEulerAngles = torret;
							player.gpsTank.timestamp = System.Environment.TickCount;
							player.gpsTank.pos = position;
							player.gpsTank.velocity = velocity;
							player.gpsTank.rot = rotation;
							player.gpsTank.torret = torret;
							player.tankEngine.FadeEngine();
							players[id] = player;

                            AssignFlagToPlayer(player);
						} else {
							if(player.instanceTank == null) {
								User u= smartFox.UserManager.GetUserById(id);
								if (u==null) return;
								player.team = u.GetVariable("type").GetStringValue();
								player.planeType = int.Parse(u.GetVariable("plane").GetStringValue());
								player.instanceTank = (GameObject) ObjectInstantiator.Instantiate(tanks[0],position, rotation);
								Rigidbody rb = player.instanceTank.GetComponent<Rigidbody>();
								if(rb != null) rb.mass = 1000;
								player.tankEngine = player.instanceTank.GetComponent<TankEngineManager>();
								player.clanid = u.GetVariable("clanid").GetIntValue();
								player.clan = player.clanid==-1?null:u.GetVariable("clan").GetStringValue();
								player.tankEngine.SetEnemy(!IsFriend(player.team), player.clan, u.Name, string.Empty+id, 0);
								player.friend = IsFriend(player.team);
								foreach(Collider collider in player.instanceTank.GetComponentsInChildren<Collider>()) {
									collider.gameObject.layer = LayerMask.NameToLayer("enemy");
									collider.gameObject.tag = "enemy";
								}
								player.instanceTank.layer = LayerMask.NameToLayer("enemy");
								player.instanceTank.tag = "enemy";
								player.tankEngine.FadeEngine();
                                AssignFlagToPlayer(player);
							}
							if(carrierId != -1) {
								player.carrier = GetCarrierById(carrierId).transform;
								if(player.instanceTank.transform.parent != player.carrier) {
									player.instanceTank.transform.parent = player.carrier;
								}
							} else {
								player.carrier = null;
								if(player.instanceTank.transform.parent != baseGame) {
									player.instanceTank.transform.parent = baseGame;
								}
							}
							player.tankEngine.torret.localEulerAngles = torret;
							player.tankEngine.SetRotorSpeed(rotor);
							Data mygpsdata;
							mygpsdata.timestamp = System.Environment.TickCount;
							mygpsdata.pos = position;
							mygpsdata.velocity = velocity;
							mygpsdata.rot = rotation;
							mygpsdata.torret = torret;
							player.gpsTank = mygpsdata;
							}
					}
				} else if(cmd == "fpu") {
                    FlagController fc = dataObj.GetBool("f") ? friendFlag : enemyFlag;
                    int userPickedUpFlag = dataObj.GetInt("u");
                    Debug.LogError("user:" + userPickedUpFlag + " me is:" + SmartFoxManager.Connection.MySelf.Id + " picking up friendly:" + fc.friendFlag + " from network");
                    movingAirplane.PickupFlag(userPickedUpFlag, fc.friendFlag);
                    User u = SmartFoxManager.Connection.UserManager.GetUserById(userPickedUpFlag);
                    if(u != null)
                        ChatWindow.Instance().AddSystemMessage(u.Name + " picked up the flag.");
                    State player = players.ContainsKey(userPickedUpFlag) ? players[userPickedUpFlag] : null;
                    if(player != null)
                        fc.AssignToPlayer(player);
                } else if (cmd == "fd") {
                    FlagController fc = dataObj.GetBool("f") ? friendFlag : enemyFlag;
                    int userDropFlag = dataObj.GetInt("u");
                    Debug.LogError("flag dropped by user:" + userDropFlag + " friendly:" + fc.friendFlag);
                    Vector3 position = new Vector3(dataObj.GetFloat("x"), dataObj.GetFloat("y"), dataObj.GetFloat("z"));
                    Quaternion rotation = new Quaternion(dataObj.GetFloat("rx"), dataObj.GetFloat("ry"), dataObj.GetFloat("rz"), dataObj.GetFloat("rw"));
                    movingAirplane.DropFlagDelegate(userDropFlag, fc.friendFlag);
                    fc.MoveTo(position, rotation);
                    User u = SmartFoxManager.Connection.UserManager.GetUserById(userDropFlag);
                    if (u != null)
                        ChatWindow.Instance().AddSystemMessage(u.Name + " dropped the flag.");
                } else if (cmd == "fc") {
                    FlagController fc = dataObj.GetBool("f") ? friendFlag : enemyFlag;
                    int userReturnedFlag = dataObj.GetInt("u");
                    User u = SmartFoxManager.Connection.UserManager.GetUserById(userReturnedFlag);
                    if (u != null)
                        ChatWindow.Instance().AddSystemMessage(u.Name + " captured the flag.");
                    fc.ResetFlag(-1);
                } else if (cmd == "fr") {
                    FlagController fc = dataObj.GetBool("f") ? friendFlag : enemyFlag;
                    int userReturnedFlag = dataObj.GetInt("u");
                    Debug.LogError("flag reset by user:" + userReturnedFlag + " friendly:" + fc.friendFlag);
                    User u = SmartFoxManager.Connection.UserManager.GetUserById(userReturnedFlag);
                    if (u != null)
                        ChatWindow.Instance().AddSystemMessage(u.Name + " returned the flag to base.");
                    fc.ResetFlag(-1);

                } else if (cmd == "fp") {
                    Debug.LogError("flag position from network, we are going to drop it");
                    FlagController fc = dataObj.GetBool("f") ? friendFlag : enemyFlag;
                    if (fc.CurrentOrLastUser == SmartFoxManager.Connection.MySelf.Id)
                    {
                        Debug.LogError("trying to reposition a flag that I dropped myself, ignoring it");
                    }
                    else
                    {
                        int userDropFlag = -1;
                        Vector3 position = new Vector3(dataObj.GetFloat("x"), dataObj.GetFloat("y"), dataObj.GetFloat("z"));
                        Quaternion rotation = new Quaternion(dataObj.GetFloat("rx"), dataObj.GetFloat("ry"), dataObj.GetFloat("rz"), dataObj.GetFloat("rw"));
                        movingAirplane.DropFlagDelegate(userDropFlag, fc.friendFlag);
                        fc.MoveTo(position, rotation);
                    }
                } else if (cmd == "f") {
					Vector3 dir = new Vector3(dataObj.GetFloat("dx"),dataObj.GetFloat("dy"),dataObj.GetFloat("dz"));
					State player = players.ContainsKey(dataObj.GetInt("id")) ? players[dataObj.GetInt("id")] : null;
					
					if(player != null) {
						if(player.parachuteMovement != null) {
							player.parachuteMovement.FireBullet(player.parachuteMovement.transform.position, dir);
						} else if(player.propeller != null) {
							player.propeller.FireBullet(player.propeller.transform.position, dir);
						}
					}
				} else if (cmd == "ft") {
					Vector3 dir = new Vector3(dataObj.GetFloat("dx"),dataObj.GetFloat("dy"),dataObj.GetFloat("dz"));
					int id = dataObj.GetInt("id");
					State player = players.ContainsKey(id) ? players[id] : null;
					if(player != null && player.tankEngine != null) {
						Vector3 position = player.tankEngine.canon.TransformPoint(0,0,3);
						player.tankEngine.FireBullet(position, dir, string.Empty+id, dataObj.GetFloat("dis"), dataObj.GetFloat("d"));
					}
				} else if(cmd == "b") {
					Vector3 pos = new Vector3(dataObj.GetFloat("x"), dataObj.GetFloat("y"), dataObj.GetFloat("z"));
					Vector3 velocity = new Vector3(dataObj.GetFloat("vx"), dataObj.GetFloat("vy"), dataObj.GetFloat("vz"));
					Quaternion rotation = new Quaternion(dataObj.GetFloat("dx"), dataObj.GetFloat("dy"), dataObj.GetFloat("dz"), dataObj.GetFloat("dw"));
					int id = dataObj.GetInt("id");
					GameObject newBomb = (GameObject) ObjectInstantiator.Instantiate(bomb,pos,rotation);
					BombTrajectory bc = newBomb.GetComponent<BombTrajectory>();
					bc.GetComponent<Rigidbody>().isKinematic = false;
					bc.GetComponent<Rigidbody>().velocity = velocity;
					bc.bombEnabled = true;
					bc.playerId = string.Empty + id;
					SmartFoxManager.Log("dropping bomb from:" + id + " and I am:" + SmartFoxManager.Connection.MySelf.Id + " or:" + smartFox.MySelf.Id);
					bc.ignoreCollision = "enemy";
					Destroy(newBomb, 120);
				} else if (cmd == "maxMission") {
					SmartFoxManager.Instance.maxMission = dataObj.GetInt ("mission");
				} else if (cmd == "ec") {
					int id = dataObj.GetInt("who");
					SmartFoxManager.Log("carrier bombed by:" + id + " I am:" + smartFox.MySelf.Id);
					if(id != -1) {
						int carrier = dataObj.GetInt("p");
						User u = smartFox.UserManager.GetUserById(id);
						if(u == null) return;
                        ChatWindow.Instance().AddSystemIdentityMessage(u.Name, IsFriend(u.GetVariable("type").GetStringValue()), LanguageScript.Instance.getLanguage("CarrierBombedBy"));
					}
				} else if (cmd == "eo") {
					int id = dataObj.GetInt("id");
					SmartFoxManager.Log("hangar bombed by:" + id + " I am:" + smartFox.MySelf.Id);
					if(id != -1) {
						User u = smartFox.UserManager.GetUserById(id);
						if(u == null) return;
						if (u.Id == smartFox.MySelf.Id) { //you blew up the base
							GameManager.Instance().unlockAchievement(Achievements.FIRSTHANGAR, "First hangar destroyed", -1);
						}
                        ChatWindow.Instance().AddSystemIdentityMessage(u.Name, IsFriend(u.GetVariable("type").GetStringValue()), LanguageScript.Instance.getLanguage("HangarBombedBy"));
					}
				} else if (cmd == "ac") {
					string achievementId = dataObj.GetUtfString("aid");
					string smsg = dataObj.GetUtfString("smsg");
					GameManager.Instance().unlockAchievement(achievementId, smsg, -1);
					
				} else if (cmd == "e" || cmd == "pe" || cmd == "te") {
					int id = dataObj.GetInt("id");
					int number = dataObj.GetInt("n");
					State player = players.ContainsKey(id) ? players[id] : null;
					if(player != null) {
						if(player.propeller != null && cmd == "e") {
		   					player.propeller.ExplodeSmall();
						} else if(player.tankEngine != null && cmd == "te") { 
							player.tankEngine.ExplodeCrash();
						}
						if(number != -1) {
							User u = smartFox.UserManager.GetUserById(number);
							if(u == null) return;
							if(cmd == "e") {
                                // The kill count suffix appears only in all-versus-all mode.
                                ChatWindow.Instance().AddSystemDualIdentityMessage(player.playerName, u.Name, IsFriend(player.team), IsFriend(u.GetVariable("type").GetStringValue()), LanguageScript.Instance.getLanguage("PilotBroughtDownBy"), !SmartFoxManager.allVsAll ? string.Empty : " (" + u.GetVariable("kills").Value + " kills)");

								if(u.Id == smartFox.MySelf.Id) {
									GameManager.Instance().unlockAchievement(Achievements.FIRSTAIRPLANE, "First airplane down", -1);
								}
							} else if(cmd == "pe") {
                                ChatWindow.Instance().AddSystemDualIdentityMessage(player.playerName, u.Name, IsFriend(player.team), IsFriend(u.GetVariable("type").GetStringValue()), LanguageScript.Instance.getLanguage("PilotShotParachuteBy"), !SmartFoxManager.allVsAll ? string.Empty : " (" + u.GetVariable("kills").Value + " kills)");
							} else if(cmd == "te") {
                                ChatWindow.Instance().AddSystemDualIdentityMessage(player.playerName, u.Name, IsFriend(player.team), IsFriend(u.GetVariable("type").GetStringValue()), LanguageScript.Instance.getLanguage("PilotSDestroyedBy"), !SmartFoxManager.allVsAll ? string.Empty : " (" + u.GetVariable("kills").Value + " kills)");
							}
						} else {
                            ChatWindow.Instance().AddSystemMessage(player.playerName + LanguageScript.Instance.getLanguage("IsDown"));
						}
					} else {
						SmartFoxManager.Log ("it didn't find player to bring down, error?");
					}
				} else if (cmd == "ping") {
					ISFSObject obj = new SFSObject();
					obj.PutLong("t",dataObj.GetLong("t"));
					smartFox.Send(new ExtensionRequest("pong",obj,SmartFoxManager.room,false));
				} else if (cmd == "pong") {
					// "t" carries DateTime ticks from Ping; more than 4 s in all is slow.
					System.DateTime other = new System.DateTime(dataObj.GetLong("t"));
					if(System.DateTime.Now.Subtract(other).TotalSeconds > 4)
						movingAirplane.DisplayNotification("Your internet is very slow.\nCheck your connection or\nswitch to different server\nplease.", Color.red, 7);
				} else if (cmd == "ef") {
					int myInternalId = (dataObj.ContainsKey("in") ? dataObj.GetInt("in") : 0);
					// E.g. after a respawn moved the local id from 3 to 4, a hit still stamped
					// with 3 is dropped.
					if(myInternalId != MovingCharacter.internalId) {
                        SmartFoxManager.LogError("ignoring, got hit at:" + myInternalId + " but my iid is:" + MovingCharacter.internalId);
						return;
                        
					}
					int idenemy = dataObj.GetInt("id");
					float power = dataObj.GetFloat("power");
					string where = null;
					if(dataObj.ContainsKey("where")) {
						where = dataObj.GetUtfString("where");
					}
					if(mycamara==null) {
						mycamara = GameObject.Find("cameraHolder").GetComponent<SetScreen>();
					}
					User u = smartFox.UserManager.GetUserById(idenemy);
					if (u==null) 
						return;
					SmartFoxManager.Log("you were hit by " + u.Name + " in " + where);
					// The attacker id travels as text, the form the rest of this class uses for
					// player ids.
					mycamara.gotHit(power, string.Empty+idenemy, u.Name, where);
				} else if (cmd == "bs") {
				    int id = dataObj.GetInt("id");
					State player = players.ContainsKey(id) ? players[id] : null;
				    if (player != null) {
				    	if(player.propeller != null && player.tankEngine == null) {
							player.propeller.BeginSmoke();
						} else if(player.tankEngine != null) {
							player.tankEngine.BeginSmoke();
						}
				    } else {
				    	SmartFoxManager.Log("it didn't find player to begin smoke, error?");
				    }
				} else if (cmd == "ss") {
				    int id = dataObj.GetInt("id");
					State player = players.ContainsKey(id) ? players[id] : null;
				    if (player != null) {
				    	if(player.propeller != null) {
							player.propeller.StopSmoke();
						} else {
							SmartFoxManager.Log("ss found instance but no propeller, error?");
							SmartFoxManager.Log("ss player was" + player.playerName + ", error?");
						}
				    } else {
				    	SmartFoxManager.Log("it didn't find player to stop smoke, error?");
				    }
				} else if (cmd == "c") {
				    SmartFoxManager.Log("got crash");
					int id = dataObj.GetInt("id");
				    State player = players.ContainsKey(id) ? players[id] : null;
				    if(player != null) {
				    	if(player.tankEngine != null) {
							if(player.tankEngine.rotor != 0) {
								ChatWindow.Instance().AddSystemMessage(player.playerName + LanguageScript.Instance.getLanguage("Crashed"));
							}
							player.tankEngine.ExplodeCrash();
						} else if(player.propeller != null) {
							if(player.propeller.rotor != 0)
							{
								ChatWindow.Instance().AddSystemMessage(player.playerName + LanguageScript.Instance.getLanguage("Crashed"));
							}
							player.propeller.ExplodeCrash();
						}
				    }
				} else if (cmd == "boughtPoints") {
					if(dataObj.ContainsKey("points")) {
						SmartFoxManager.Instance.boughtPoints = SmartFoxManager.Instance.boughtPoints - dataObj.GetInt("points");
					}
				} else if(cmd == "gameBegins") {
					int gameBegins = dataObj.GetInt("gameBegins");
					SmartFoxManager.gameBegins = gameBegins;
					
					SmartFoxManager.Log ("Server says game began " + gameBegins + " milliseconds ago.");
					
					GameObject cloudGenerator = GameObject.Find("Cloud_Generator");
					
					if(cloudGenerator != null) {
						CloudC cloud = cloudGenerator.GetComponent<CloudC>();
						cloud.MoveTimeForward(gameBegins);
					} else {
						Debug.Log ("Cloud not found");
					}
				} else if (cmd == "info") {
                    string infoMessage = dataObj.GetUtfString("msg");
                    ChatWindow.Instance().AddPromotionMessage(infoMessage);
                } else if (cmd == "game") {
				    if(gameEnded) return;
					gameEnded = true;
					string gameWinner = dataObj.GetUtfString("game");
				    Debug.Log("winner:"+gameWinner);
				    if (gameWinner == "a") {
						if(SmartFoxManager.getAirplaneTeam(airplayer.indexPlane) == 0) {
						    missionManager.MultiplayerWin();
                            ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("YouWin"));
						} else {
						    missionManager.MultiplayerGameOver();
                            ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("YouLose"));
						}
				    } else {
						Debug.Log ("else");
						if(SmartFoxManager.getAirplaneTeam(airplayer.indexPlane) == 1) {
						    missionManager.MultiplayerWin();
                            ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("YouWin"));
						} else {
						    missionManager.MultiplayerGameOver();
                            ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("YouLose"));
						}
				    }
				} else if (cmd == "quit") {
				    gameManager.DisplayMainMenu();
				    SmartFoxManager.Instance.Disconnect();
				} else if (cmd == "re") {
				    int id = dataObj.GetInt("id");

				    State player = players.ContainsKey(id) ? players[id] : null;
				    if (player != null) {
				    	player.propeller = null;
						player.parachuteMovement = null;
						player.tankEngine = null;
				        if (player.instanceAirplane != null) {
							movingAirplane.enemies.Remove(player.instanceAirplane);
                            DestroyPlayerAndResetFlag(player, player.instanceAirplane);
				        }
						if (player.instanceParachuter != null) {
							movingAirplane.enemies.Remove(player.instanceParachuter);
                            DestroyPlayerAndResetFlag(player, player.instanceParachuter);
				        }
						if (player.instanceFPS != null) {
							movingAirplane.enemies.Remove(player.instanceFPS);
                            DestroyPlayerAndResetFlag(player, player.instanceFPS);
						}
						if (player.instanceTank != null) {
							movingAirplane.enemies.Remove(player.instanceTank);
                            DestroyPlayerAndResetFlag(player, player.instanceTank);
						}
				    	player.instanceAirplane = null;
						player.instanceParachuter = null;
						player.instanceFPS = null;
						player.instanceTank = null;
						if(player.rankid < 4) {
							player.resettimestamp = Time.time + m_Immunity;
						} else {
							player.resettimestamp = Time.time + 5f;
						}
				        // The airplane branch of doPhysics skips one blend for the next plane
				        // instance.
				        player.reset = true;
				    }

					ReturnToBaseFlag(id);
				} else if (cmd == "msg") {
					ChatWindow.Instance().AddSystemMessage(dataObj.GetUtfString("msg"));
				} else if (cmd == "server") {
				  	SmartFoxManager.Instance.ConnectionIP = dataObj.GetUtfString("server");
				    ChatWindow.Instance().AddSystemMessage(LanguageScript.Instance.getLanguage("ChangingServer"));
				    gameManager.DisplayMainMenu();
				    SmartFoxManager.Instance.Disconnect();
				} else if (cmd == "reg") {
                    Debug.Log("recibi reg");
                    if (SmartFoxManager.amazon)
                    {
                        if (dataObj.ContainsKey("expires")) {
                            PlayerPrefs.SetString("dogfightregistration", dataObj.GetUtfString("expires"));
                        }
                    }
                    else
                    {
                        PlayerPrefs.SetString("dogfightregistration", "yes");
                    }
                    if(dataObj.ContainsKey("subscription")) {
						PlayerPrefs.SetString(dataObj.GetUtfString("subscription"), dataObj.GetUtfString("value"));
					}

                    PlayerPrefs.Save();
                } else if (cmd == "restore") {
                    SmartFoxManager.Instance.InitPurchases();
                    Invoke("RestorePurchases", 15f);
                }
			} catch (System.Exception exc) {
				SmartFoxManager.Log("networkException:" + exc);
				SmartFoxManager.Instance.Disconnect();
				OnConnectionLost(null);
			}
		});
	}


    public void RestorePurchases() {
        Debug.Log("restoring purchases");
        SmartFoxManager.Instance.RestorePurchases();
    }

	/// <summary>
	/// On a failed login the reason goes to chat, where the code "NF" becomes the localized
	/// AccountNotFound text, and the connection is closed.
	/// </summary>
	public void OnLogin(BaseEvent evt) 
	{
        UnityThreadHelper.Dispatcher.Dispatch(() => {
		    try {
		    	string errorMessage = null;
		        if (evt.Params.Contains("success") && !(bool)evt.Params["success"]) {
					
					errorMessage = (string)evt.Params[ "errorMessage" ];
					if(errorMessage == "NF") {
						showAlert = LanguageScript.Instance.getLanguage("AccountNotFound");
					} else {
						showAlert = errorMessage;
					}
		            SmartFoxManager.Log( "Login failed: " + errorMessage);
                    SmartFoxManager.Instance.Disconnect();
		            return;
		        }
		
				SmartFoxManager.Log("Logged");
		    }
		    catch (System.Exception e) {
		        SmartFoxManager.Log( "Exception handling login request: " + e.Message + " " + e.StackTrace);
		    }			
        });
	}
	
	
	/// <summary>
	/// Listeners are removed on logout; BeginNetwork or connectMe adds them again.
	/// </summary>
	private void OnLogout(BaseEvent evt) 
	{
		SmartFoxManager.Log("nLog out");
		UnregisterSFSSceneCallbacks();
	}
	
	/// <summary>
	/// Drops this component's SmartFox listeners when a room list arrives.
	/// </summary>
	private void OnRoomList(Dictionary<string, object> roomList) {
	    SmartFoxManager.Log("Received roomlist");
		UnregisterSFSSceneCallbacks();
	}
	
	/// <summary>
	/// With plane chat on, a message carrying data with a team "t" equal to the local team goes to
	/// team chat, one without data goes to public chat, and one for another team is only logged.
	/// </summary>
	private void OnPublicMessage(BaseEvent evt) 
	{
        UnityThreadHelper.Dispatcher.Dispatch(() => {
            if (SmartFoxManager.Instance.EnabledPlaneChat) {

                string message = (string)evt.Params["message"];
                User sender = (User)evt.Params["sender"];

                ISFSObject mObj = (ISFSObject)evt.Params["data"];

                if(mObj != null && SmartFoxManager.getAirplaneTeam() == mObj.GetInt("t")) {
                    ChatWindow.Instance().AddPrivChatMessage(sender.Name, IsFriend(sender.GetVariable("type").GetStringValue()), message);
                }
                else if (mObj == null)
                {
                    ChatWindow.Instance().AddChatMessage(sender.Name, IsFriend(sender.GetVariable("type").GetStringValue()), message);
                }
                SmartFoxManager.Log("User " + sender.Name + " said: " + message);
            }
        });	
	}
	
	/// <summary>
	/// For a game room, creates or resets a State for each other user, with instances cleared until
	/// movement packets arrive.
	/// </summary>
	public void OnJoinRoom(BaseEvent evt) 
	{
        UnityThreadHelper.Dispatcher.Dispatch(() => {
		    Room room = (Room) evt.Params["room"];
		    SmartFoxManager.Log("NetworkAirplane: Joining game room");
			if(room.IsGame) {

				SmartFoxManager.Log("Joining game room " + room.Name);
				
				foreach(User u in room.UserList) {
					if(smartFox.MySelf.Id!=u.Id) {
						SmartFoxManager.Log("On user enter roomid:" + room.Id + " user:" + u.Name + " userid:" + u.Id + " type:" + u.GetVariable("type").Value);
						State state = players.ContainsKey(u.Id) ? players[u.Id] : null;
						if(state == null) {
							state = new State();
						}
						state.team = u.GetVariable("type").GetStringValue();
						state.rankid = u.GetVariable("rankid").GetIntValue();
						state.internalId = (u.ContainsVariable("internalid") ? u.GetVariable("internalid").GetIntValue() : 0);
						state.userid = u.Id;
						state.friend = IsFriend(state.team);
						state.playerName = u.Name;
						
						state.propeller = null;
						state.instanceAirplane = null;
						state.parachuteMovement = null;
						state.instanceParachuter = null;
						state.instanceFPS = null;
						state.tankEngine = null;
						state.instanceTank = null;
						
						players[u.Id] = state;
					}
				}
			}
        });
	}
	
	public void OnCreateRoomError(BaseEvent evt) {
	    string  message = (string)evt.Params["errorMessage"];
	    SmartFoxManager.Log("Room creation error; the following error occurred: " + message);
	}
	
	/// <summary>
	/// Same State reset for one arriving user, plus a join line in chat.
	/// </summary>
	public void OnUserEnterRoom(BaseEvent evt) {
        UnityThreadHelper.Dispatcher.Dispatch(() => {
		    User user = (User)evt.Params["user"];
		    Room room = (Room) evt.Params["room"];
		    SmartFoxManager.Log("On user enter roomid:" + room.Id + " user:" + user.Name + " userid:" + user.Id + " type:" + user.GetVariable("type").Value);
				
			State state = players.ContainsKey(user.Id) ? players[user.Id] : null;
			if(state == null) {
				state = new State();
			}
			state.team = user.GetVariable("type").GetStringValue();
			state.rankid = user.GetVariable("rankid").GetIntValue();
			state.internalId = (user.ContainsVariable("internalid") ? user.GetVariable("internalid").GetIntValue() : 0);
			state.userid = user.Id;
			state.friend = IsFriend(state.team);
			state.playerName = user.Name;
			
			state.propeller = null;
			state.instanceAirplane = null;
			state.parachuteMovement = null;
			state.instanceParachuter = null;
			state.instanceFPS = null;
			state.tankEngine = null;
			state.instanceTank = null;
			
			players[user.Id] = state;
			string clan = null;
			if(user.ContainsVariable("clanid") && user.GetVariable("clanid").GetIntValue() != -1)
				clan = user.GetVariable("clan").GetStringValue();
			ChatWindow.Instance().AddPlayerJoinMessage(user.Name, clan, state.friend, LanguageScript.Instance.getLanguage("Joined"));
        });
	}
	
	/// <summary>
	/// The State is removed from players first, then its instances are destroyed with flags
	/// returned; ReturnToBaseFlag runs even when no State existed.
	/// </summary>
	private void OnUserLeaveRoom(BaseEvent evt) 
	{
        UnityThreadHelper.Dispatcher.Dispatch(() => {
		    User user = (User)evt.Params["user"];
		    Room room = (Room) evt.Params["room"];
		
		    SmartFoxManager.Log("On user leave roomid:" + room.Id + " user:" + user.Name + " userid:" + user.Id);
				
			State state = players.ContainsKey(user.Id) ? players[user.Id] : null;
			players.Remove(user.Id);
				
			if(state != null) {
				string clan = null;
				if(user.ContainsVariable("clanid") && user.GetVariable("clanid").GetIntValue() != -1)
					clan = user.GetVariable("clan").GetStringValue();
				
				ChatWindow.Instance().AddPlayerLeftMessage(user.Name, clan, state.friend, LanguageScript.Instance.getLanguage("Left"));
				state.propeller = null;
				state.parachuteMovement = null;
				state.tankEngine = null;
			    if (state.instanceAirplane != null) {
					movingAirplane.enemies.Remove(state.instanceAirplane);
			    	DestroyPlayerAndResetFlag(state, state.instanceAirplane);
			    }
				state.instanceAirplane = null;
				
				if (state.instanceParachuter != null) {
					movingAirplane.enemies.Remove(state.instanceParachuter);
			    	DestroyPlayerAndResetFlag(state, state.instanceParachuter);
			    }
				state.instanceParachuter = null;
				if (state.instanceFPS != null) {
					movingAirplane.enemies.Remove(state.instanceFPS);
			    	DestroyPlayerAndResetFlag(state, state.instanceFPS);
			    }
				state.instanceFPS = null;
				
				if (state.instanceTank != null) {
					movingAirplane.enemies.Remove(state.instanceTank);
			    	DestroyPlayerAndResetFlag(state, state.instanceTank);
			    }
				state.instanceTank = null;
				
			}

            ReturnToBaseFlag(user.Id);
			
				
			state = null;
        });
	}

    /// <summary>
    /// Found by name on first use and cached.
    /// </summary>
    private LevelBar levelBar
    {
        get {
            if (level == null)
                level = GameObject.Find("Level").GetComponent<LevelBar>();
            return level;
        }
    }

	/// <summary>
	/// For the local user, updates send rate, experience and savings, and announces rank changes.
	/// For other users only "internalid" and "rankid" changes matter.
	/// </summary>
	public void OnUserVariablesUpdate(BaseEvent evt) {
        UnityThreadHelper.Dispatcher.Dispatch(() => {
			if(!SmartFoxManager.IsConnected()) return;
			
		    User user = (User)evt.Params["user"];
		    IList changedVars = (IList)evt.Params["changedVars"];
			
			if(smartFox.MySelf.Id == user.Id && changedVars != null && changedVars.Count > 0) {
				// A true "speed" variable makes position packets go every 0.2 seconds instead of
				// every 1.
				float newMovementRate = user.GetVariable("speed").GetBoolValue()?.2f:1f;
				if(newMovementRate!=movementRate) {
						movementRate = newMovementRate;
						SmartFoxManager.Log("changing speed to: " + movementRate);
				}	
				                        
				int currentPoints = user.GetVariable("currentPoints").GetIntValue();
				int requiredPoints = user.GetVariable("requiredPoints").GetIntValue();
				int savings = user.GetVariable("savings").GetIntValue();

                levelBar.savingsAmount = savings;
                levelBar.currentExperience = currentPoints;
                levelBar.maxExperience = requiredPoints;
				int newLevel = user.GetVariable("rankid").GetIntValue();
				// A level-up is announced only when the rank differs from the one SmartFoxManager
				// holds.
				if(newLevel != SmartFoxManager.Instance.rankId) {
					ChatWindow.Instance().AddLevelUpMessage(user.Name, true, newLevel);
                    levelBar.rankId = newLevel;
                    SmartFoxManager.Instance.rankId = newLevel;
				}
			} else {
				if(changedVars.Contains("internalid")) {
					State state = players.ContainsKey(user.Id) ? players[user.Id] : null;
					Debug.Log("internalid updated for:" + user.Name+ " new internalid: " + user.GetVariable("internalid").GetIntValue());
					if(state != null) {
						state.internalId = user.GetVariable("internalid").GetIntValue();
					}
				}
				if(changedVars.Contains("rankid")) {
					State state = players.ContainsKey(user.Id) ? players[user.Id] : null;
					// A rank change for another player is announced only when it differs from the
					// stored rank.
					if(state != null &&  user.GetVariable("rankid").GetIntValue()!=state.rankid) {
						state.rankid = user.GetVariable("rankid").GetIntValue();
						ChatWindow.Instance().AddLevelUpMessage(user.Name, true, state.rankid);
					}
				} 
			}
        });
	}
	
	/// <summary>
	/// Applies room variable changes: weather, game mode starts, carrier and zeppelin health,
	/// walking, tanks and roads. Mode starts guard against repeats through their SmartFoxManager
	/// fields.
	/// </summary>
	public void OnRoomVariablesUpdate(BaseEvent evt) 
	{
        UnityThreadHelper.Dispatcher.Dispatch(() => {
		    Room room = (Room)evt.Params["room"];
		    IList changedVars = (IList)evt.Params["changedVars"];
		    // Only "Rain", "Sun" and "Snow" change the weather; other values are ignored.
		    if(changedVars.Contains("weather")) {
				string weather = ((UserVariable) room.GetVariable("weather")).GetStringValue();
				if(weather == "Rain") {
					terrainManager.ChangeWeather(WeatherType.Rain);
				} else if(weather == "Sun") {
					terrainManager.ChangeWeather(WeatherType.Sun);
				} else if(weather == "Snow") {
					terrainManager.ChangeWeather(WeatherType.Snow);
				}
		    } if(changedVars.Contains("zepBegins")) {
				if(SmartFoxManager.zepBegins == -1) {
					SmartFoxManager.zepBegins = ((UserVariable) room.GetVariable("zepBegins")).GetIntValue();
					if(SmartFoxManager.zepBegins != -1) {
						BeginZeppelin();
					}
				}
		    }
			// Dogfight and bomb carriers each start once, then the local plane is moved to a spawn
			// of the enlarged spawn list.
			if(changedVars.Contains("dogfightBegins")) {
				if(!SmartFoxManager.allVsAll) {
					BeginDogfight(movingAirplane.spawns);
					if(airplayer != null) {
						airplayer.RelocateFromSpawns(GetComponent<Rigidbody>(), false);
					}
				}
			}
			
			if(changedVars.Contains("bombCarriersBegins")) {
				if(!SmartFoxManager.bombCarriers) {
					BeginBombCarriers(movingAirplane.spawns);
					if(airplayer != null) {
						airplayer.RelocateFromSpawns(GetComponent<Rigidbody>(), false);
					}
				}
			}
			
			// Carrier play starts once, like the zeppelin.
			if(changedVars.Contains("carrierBegins")) {
				if(SmartFoxManager.carrierBegins == -1) {
					SmartFoxManager.carrierBegins = ((UserVariable) room.GetVariable("carrierBegins")).GetIntValue();
					if(SmartFoxManager.carrierBegins != -1) {
						BeginCarriers();
					}
				}
		    }

            // Capture the flag starts once, when flagBegins first leaves -1.
            if (changedVars.Contains("flagBegins"))
            {
                if (SmartFoxManager.flagBegins == -1)
                {
                    SmartFoxManager.flagBegins = ((UserVariable)room.GetVariable("flagBegins")).GetIntValue();
                    if (SmartFoxManager.flagBegins != -1)
                    {
                        BeginCaptureFlag();
                    }
                }
            }
            // Carrier health and capture percentage use ids 0 and 1 through GetCarrierById.
            if (changedVars.Contains("carrierLife0")) {
				GetCarrierById(0).hitsLeft = (float) ((UserVariable) SmartFoxManager.room.GetVariable("carrierLife0")).GetDoubleValue();
		    }
			if(changedVars.Contains("carrierLife1")) {
				GetCarrierById(1).hitsLeft = (float) ((UserVariable) SmartFoxManager.room.GetVariable("carrierLife1")).GetDoubleValue();
		    }
			if(changedVars.Contains("carrier0")) {
				GetCarrierById(0).PercentageBar = ((UserVariable) room.GetVariable("carrier0")).GetDoubleValue();
			}
			if(changedVars.Contains("carrier1")) {
				GetCarrierById(1).PercentageBar = ((UserVariable) room.GetVariable("carrier1")).GetDoubleValue();
			}
			
			if(changedVars.Contains("zepFan1")) {
				zeppelin.rotorSmokes[0].hitsLeft = (float)((UserVariable) room.GetVariable("zepFan1")).GetDoubleValue();
			}
			if(changedVars.Contains("zepFan2")) {
				zeppelin.rotorSmokes[1].hitsLeft = (float)((UserVariable) room.GetVariable("zepFan2")).GetDoubleValue();
			}
			if(changedVars.Contains("zepLife")) {
				zeppelin.hitsLeft = (float)((UserVariable) room.GetVariable("zepLife")).GetDoubleValue();
			}

			if(changedVars.Contains("walkEnabled")) {
				BeginWalk();
			}
			
			if(changedVars.Contains("tankEnabled")) {
				BeginTank();
			}

            
			// Every changed name containing "road" triggers a recalculation of all roads, so two
			// road changes recalculate twice.
			foreach(string change in changedVars)	{
				if(change.Contains("road")) {
					foreach(BreakableRoad br in roads) {
						br.Recalculate();
					}
				}
			}
        });
		
	}

	/// <summary>
	/// Removes the same fourteen listeners that RegisterSFSSceneCallbacks adds; with no connection
	/// yet it does nothing.
	/// </summary>
	private void UnregisterSFSSceneCallbacks() {
		SmartFoxManager.Log ("networkairplane: unregistering");
		if(smartFox != null) {
		    smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		    smartFox.RemoveEventListener(SFSEvent.LOGIN, OnLogin);
		    smartFox.RemoveEventListener(SFSEvent.LOGOUT, OnLogout);
		    smartFox.RemoveEventListener(SFSEvent.CONNECTION, OnConnection);
		    smartFox.RemoveEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		    smartFox.RemoveEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
		    smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
		    smartFox.RemoveEventListener(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
		    smartFox.RemoveEventListener(SFSEvent.MODERATOR_MESSAGE, OnModeratorMessage);
		    smartFox.RemoveEventListener(SFSEvent.ROOM_CREATION_ERROR, OnCreateRoomError);
		    smartFox.RemoveEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
		    smartFox.RemoveEventListener(SFSEvent.USER_EXIT_ROOM, OnUserLeaveRoom);
		    smartFox.RemoveEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
		    smartFox.RemoveEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
		}
	}
	
	/// <summary>
	/// Adds the listeners to the current connection; callers unregister first to avoid duplicates.
	/// </summary>
	private void RegisterSFSSceneCallbacks() {
		if(smartFox != null) {
		    smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		    smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
		    smartFox.AddEventListener(SFSEvent.LOGOUT, OnLogout);
		    smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		    smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		    smartFox.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
		    smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
		    smartFox.AddEventListener(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
		    smartFox.AddEventListener(SFSEvent.MODERATOR_MESSAGE, OnModeratorMessage);
		    smartFox.AddEventListener(SFSEvent.ROOM_CREATION_ERROR, OnCreateRoomError);
		    smartFox.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
		    smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserLeaveRoom);
		    smartFox.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
		    smartFox.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
		}
	}

	/// <summary>
	/// Listeners are removed when the component is destroyed so SmartFox no longer calls into it.
	/// </summary>
	public void OnDestroy() {
		UnregisterSFSSceneCallbacks();
	}
}
