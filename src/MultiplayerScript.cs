/*
 * Sets up a multiplayer airplane match when the scene wakes. It finds the airplane's network and
 * movement components and copies the room's "...Begins" variables into static flags on
 * SmartFoxManager. It then starts the zeppelin and network, and picks one game type from those
 * flags in a fixed priority order. The same order picks which one-time mode description to show,
 * once the friends description's PlayerPrefs key exists. RestartAirplane needs Awake to have run
 * first, because the private network field is only filled there.
 */
using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine.UI;

public class MultiplayerScript : MonoBehaviour {
 
	//The network controller class to initialize the game													    
	private NetworkAirplane network;

	public MultiplayerTutorialScript multiplayerTutorial;

	public ZeppelinMultiplayerMove zeppelin;
	
	//The mission manager
	private MissionManager mmanager;

	//The HUD manager script
	public CustomHudManager hudManager;

	//The airplane character
	public MovingAirplane movingAirplane;

	//The description elements
	public FriendsDescription friendsDescription;
	public HangarsDescription hangarsDescription;
	public CarriersDescription carriersDescription;
	public BombCarriersDescription bombCarriersDescription;
	public ZepDescription zepDescription;
	public DogfightDescription dogfightDescription;
	public FlagDescription flagDescription;
	
	//Initialize the game components and identify the game type
	public void Awake() {

		//Disable the display keyboard and enable the hangars
		SmartFoxManager.displayKeyboard = false;
		SmartFoxManager.hangarsEnabled = true;
				
		//Get the components
		network = (NetworkAirplane) GameObject.Find ("airplane").GetComponent( typeof( NetworkAirplane ) );		
		mmanager = GameObject.Find("MissionManager").GetComponent<MissionManager>();	
		// Whatever was assigned to movingAirplane in the inspector is replaced by the component on
		// the "airplane" object.
		movingAirplane = (MovingAirplane) GameObject.Find ("airplane").GetComponent( typeof( MovingAirplane ) );	
		
		//Get the HUD manager component
		hudManager = GameObject.Find("cameraHolder").GetComponent<SetScreen>().hudManager;

		// Both hudManager and multiplayerTutorial are taken from SetScreen on "cameraHolder",
		// overriding any inspector assignment.
		multiplayerTutorial = GameObject.Find("cameraHolder").GetComponent<SetScreen>().multiplayerTutorial;
		
		//Initialize the network script
		network.multiplayerScript = this;
		// The zeppelin reference itself comes from the inspector; it is handed to the network
		// script before BeginZeppelin and BeginNetwork are called below.
		network.zeppelin = zeppelin;

		//Identify the game type
		if (SmartFoxManager.room.ContainsVariable ("dogfightBegins") && ((UserVariable)SmartFoxManager.room.GetVariable ("dogfightBegins")).GetIntValue () > -1) {
			// A mode counts as active only when its variable exists and is above -1; for example 0
			// makes allVsAll true, while a missing variable or -1 makes it false.
			SmartFoxManager.allVsAll = true;
		} else {
			SmartFoxManager.allVsAll = false;
		}
		
		if (SmartFoxManager.room.ContainsVariable ("bombCarriersBegins") && ((UserVariable)SmartFoxManager.room.GetVariable ("bombCarriersBegins")).GetIntValue () > -1) {
			SmartFoxManager.bombCarriers = true;
		} else {
			SmartFoxManager.bombCarriers = false;
		}

		// Unlike the two flags above, the raw integer is kept, with -1 standing for a missing
		// variable; later checks treat any value other than -1 as active.
		if (SmartFoxManager.room.ContainsVariable ("carrierBegins")) {
			SmartFoxManager.carrierBegins = ((UserVariable)SmartFoxManager.room.GetVariable ("carrierBegins")).GetIntValue ();
		} else {
			SmartFoxManager.carrierBegins = -1;
		}

		if (SmartFoxManager.room.ContainsVariable ("zepBegins")) {
			SmartFoxManager.zepBegins = ((UserVariable)SmartFoxManager.room.GetVariable ("zepBegins")).GetIntValue ();
		} else {
			SmartFoxManager.zepBegins = -1;
		}

		if (SmartFoxManager.room.ContainsVariable ("flagBegins")) {
			SmartFoxManager.flagBegins = ((UserVariable)SmartFoxManager.room.GetVariable ("flagBegins")).GetIntValue ();
		} else {
			SmartFoxManager.flagBegins = -1;
		}
		
		//Create the zeppelin if needed
		if (SmartFoxManager.zepBegins != -1) {
			// The zeppelin is started before BeginNetwork further down.
			network.BeginZeppelin();
		}

		//Put the bomb weights on the player character
		movingAirplane.bombWeights = true;
		// Every match starts with the bomb weights on and the full initial bomb count.
		movingAirplane.numberOfBombs = movingAirplane.initNumberOfBombs;

		//Assign the carriers if needed
		if (SmartFoxManager.allVsAll || SmartFoxManager.bombCarriers || SmartFoxManager.carrierBegins != -1) {
			// The carriers are handed to the network script only for dogfight, bomb-carrier or
			// capture-carrier rooms; otherwise network.carriers keeps its previous value.
			network.carriers = movingAirplane.carriers;
		}
		
		//Begin the network script
		network.BeginNetwork();

		// A PlayerPrefs key marks a description as already seen. When this key is missing, only
		// the friends description is shown here. DisplayNextTutorial is not called in that case.
		if (!PlayerPrefs.HasKey("FriendsDescription")) {

			// On Oculus the text is shown through an alert, with two localized lines joined by a
			// newline; other platforms activate the description object in the scene.
			if (InputManager.isOculus) {
				multiplayerTutorial.ShowAlert("FriendsDescription", LanguageScript.Instance.getLanguage("SpotEnemies"), LanguageScript.Instance.getLanguage("FDL1") + '\n' + LanguageScript.Instance.getLanguage("FDL2"), "missionScreens/smallterrainfriend");
			} else {
				friendsDescription.gameObject.SetActive(true);
			}

		} else {

			DisplayNextTutorial();

		}

		// The order of these checks sets the priority. If both dogfightBegins and
		// bombCarriersBegins are above -1, AllvsAll wins; with no active variables the game falls
		// back to BombHangar.
		if (SmartFoxManager.allVsAll) {
			SmartFoxManager.gameType = GameTypeEnum.AllvsAll;
		} else if (SmartFoxManager.bombCarriers) {
			SmartFoxManager.gameType = GameTypeEnum.BombCarriers;
		} else if (SmartFoxManager.carrierBegins != -1) {
			SmartFoxManager.gameType = GameTypeEnum.CaptureCarriers;
		} else if (SmartFoxManager.zepBegins != -1) {
			// The player's own "type" user variable picks the side: "b" attacks the zeppelin, and
			// any other value defends it.
			if (SmartFoxManager.Connection.MySelf.GetVariable("type").GetStringValue() == "b") {
				SmartFoxManager.gameType = GameTypeEnum.BringDownZep;
			} else {
				SmartFoxManager.gameType = GameTypeEnum.ProtectZep;
			}
		} else if (SmartFoxManager.flagBegins != -1) {
			SmartFoxManager.gameType = GameTypeEnum.CaptureFlag;
		} else {
			SmartFoxManager.gameType = GameTypeEnum.BombHangar;
		}
	} 

	/// <summary>
	/// Follows the same priority chain as the game type in Awake and shows at most one mode
	/// description. Nothing is shown when that mode's PlayerPrefs key already exists.
	/// </summary>
	public void DisplayNextTutorial() {

		if (SmartFoxManager.allVsAll) {
			if (!PlayerPrefs.HasKey("DogfightDescription")) {
				if (InputManager.isOculus) {
					multiplayerTutorial.ShowAlert("DogfightDescription", LanguageScript.Instance.getLanguage("DogfightDesc"), LanguageScript.Instance.getLanguage("DDL1") + '\n' + LanguageScript.Instance.getLanguage("DDL2"), "missionScreens/dogfightdesc");
				} else {
					dogfightDescription.gameObject.SetActive(true);
				}
			}
		} else if (SmartFoxManager.bombCarriers) {
			if (!PlayerPrefs.HasKey("BombCarriersDescription")) {
				if (InputManager.isOculus) {
					multiplayerTutorial.ShowAlert("BombCarriersDescription", LanguageScript.Instance.getLanguage("BombCarriersDesc"), LanguageScript.Instance.getLanguage("CBDL1") + '\n' + LanguageScript.Instance.getLanguage("CBDL2"), "missionScreens/carrierdesc");
				} else {
					bombCarriersDescription.gameObject.SetActive(true);
				}
			}
		} else if (SmartFoxManager.carrierBegins != -1) {
			if (!PlayerPrefs.HasKey("CarriersDescription")) {
				if (InputManager.isOculus) {
					multiplayerTutorial.ShowAlert("CarriersDescription", LanguageScript.Instance.getLanguage("CarriersDesc"), LanguageScript.Instance.getLanguage("CDL1") + '\n' + LanguageScript.Instance.getLanguage("CDL2"), "missionScreens/carrierdesc");
				} else {
					carriersDescription.gameObject.SetActive(true);
				}
			}
		} else if (SmartFoxManager.zepBegins != -1) {
			if (!PlayerPrefs.HasKey("ZepDescription")) {

				if (InputManager.isOculus) {
					// The zeppelin alert text depends on the player's side, using the same "type"
					// check as Awake.
					if (SmartFoxManager.Connection.MySelf.GetVariable("type").GetStringValue() == "b") {
						multiplayerTutorial.ShowAlert("ZepDescription", LanguageScript.Instance.getLanguage("ZepDescDown"), LanguageScript.Instance.getLanguage("ZDL1Down") + '\n' + LanguageScript.Instance.getLanguage("ZDL2Down"), "missionScreens/zepdesc");
					} else {
						multiplayerTutorial.ShowAlert("ZepDescription", LanguageScript.Instance.getLanguage("ZepDescProtect"), LanguageScript.Instance.getLanguage("ZDL1Protect") + '\n' + LanguageScript.Instance.getLanguage("ZDL2Protect"), "missionScreens/zepdesc");
					}
				} else {
					zepDescription.gameObject.SetActive(true);
				}
			}
		} else if (SmartFoxManager.flagBegins != -1) {
			if (!PlayerPrefs.HasKey("FlagDescription")) {
				if (InputManager.isOculus) {
					// The flag alert uses a single localized line rather than two joined by a
					// newline.
					multiplayerTutorial.ShowAlert("FlagDescription", LanguageScript.Instance.getLanguage("FlagDesc"), LanguageScript.Instance.getLanguage("FFDL1"), "missionScreens/flagdesc");
				} else {
					flagDescription.gameObject.SetActive(true);
				}
			}
		} else {
			if (!PlayerPrefs.HasKey("HangarsDescription")) {
				if (InputManager.isOculus) {
					multiplayerTutorial.ShowAlert("HangarsDescription", LanguageScript.Instance.getLanguage("HangarsDesc"), LanguageScript.Instance.getLanguage("HDL1") + '\n' + LanguageScript.Instance.getLanguage("HDL2"), "missionScreens/hangardesc");
				} else {
					hangarsDescription.gameObject.SetActive(true);
				}
			}
		}

	}

	//Restart the airplane
	public void RestartAirplane() {

		//Change the HUD
		movingAirplane.fireText = hudManager.airplaneHud.fireText;
		// The airplane HUD's fire text, joystick and speedometer are rebound before
		// ChangeMovingCharacter switches to the airplane HUD.
		movingAirplane.leftJoystick = hudManager.airplaneHud.leftJoystick;
		movingAirplane.speedText = hudManager.airplaneHud.speedometer;
		movingAirplane.ChangeMovingCharacter (CustomHudManager.HudTypeEnum.airplaneHud);

		movingAirplane.bombWeights = true;
		movingAirplane.numberOfBombs = movingAirplane.initNumberOfBombs;
		// Unlike Awake, a restart also refills the fires to their initial count.
		movingAirplane.numberOfFires = movingAirplane.initNumberOfFires;

		// The network restart comes last, after the local HUD and ammunition state has been
		// restored.
		network.RestartAirplane();
	}
}
