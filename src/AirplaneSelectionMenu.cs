/*
 * Runs a hangar screen where the player browses airplanes, a tank and a pilot for one side, reads
 * their characteristic bars, buys items, upgrades and paints through HTTP form posts, and then
 * continues into a single-player mission or a networked game. The current choice is held in
 * resourceIndex, resourceTankIndex, resourcePaintIndex, displayingType and the airplane, tank,
 * pilot and paintInfo objects. Each Select method sets labels, swaps the 3D model on the platform
 * and ends in RepositionAll, which sets the bars and the buy and continue buttons. DoEnable must
 * run before any selection, because it builds the catalogues and the focus list that OnGUI walks
 * for keyboard or joystick input. Online, SmartFox events pumped in FixedUpdate drive the order:
 * joining a lobby sends the team request, the team reply sends the airplane choice, and joining a
 * game room starts multiplayer.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

/// <summary>
/// Hangar menu component; the nested PilotInfo and TankInfo classes copy one row each out of the
/// SmartFoxManager characteristic tables and hold a reference back to this menu so they can refresh
/// its savings label.
/// </summary>
public class AirplaneSelectionMenu : MonoBehaviour, IAirplaneSelection
{
	public Renderer bottomBar;
	public Transform cameraHolder;
	public Transform oculusGUIHolder;
	public GameObject recordBt, pauseBt;
    public GameObject friendBuildings, enemyBuildings;
	public GameObject alertPrefab;
	/// <summary>
	/// Static, so one alert instance is shared by every menu instance and survives after this menu
	/// is destroyed if its object does.
	/// </summary>
	static public AlertScript alertScript = null;
	public SpriteText YouHaveLb{get{return youhavelb;}}
	public bool IsSinglePlayer {get{return singlePlayer;}}
	/// <summary>
	/// Creates the alert from alertPrefab on first use, parents it to rotationCamera at local depth
	/// 7 with identity rotation and unit scale, and leaves it inactive until ShowAlert is called;
	/// later reads return the same instance. Callers subscribe to accepted or canceled right after
	/// calling ShowAlert.
	/// </summary>
	public AlertScript alert { 
		get{
			if(alertScript == null) {
				GameObject go = MonoBehaviour.Instantiate(alertPrefab) as GameObject;
				go.transform.parent = rotationCamera.transform;
				go.transform.localPosition = new Vector3(0, 0, 7);
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;
				alertScript = go.GetComponent<AlertScript>();
				go.SetActive(false);
			}
			return alertScript; 
		}
	}
	//new airplane selection menu variable	
	private enum DisplayType { Airplane, Tank, Pilot };
	/// <summary>
	/// Defaults to Airplane, the first enum member, and picks the branch that ShowArrows,
	/// NextButton, PrevButton, the purchase popups and RepositionAll follow.
	/// </summary>
	private DisplayType displayingType;
	public GameObject airplaneTopRightPanel, airplaneTopRightPaintPanel, tankTopRightPanel, pilotTopRightPanel;
	public TutorialScript tutorial1, tutorial2, tutorial3;
	public bool isFriend = true;
	public Transform friendPosition, enemyPosition;
	public SpriteText lbName, lbRank, lbSquadronName;
	public CharacteristicsBars speed, arm, man, bomb, fuel, tankSpeed, tankDamage, tankMan, tankDistance, tankReload, tankFuel, pilotParachute, pilotWeapon, pilotArmament;
	public UIButton buyAirplaneButton, unlockGameButton, buyPaintButton;
	public GameObject airportFriend, airportEnemy;
	public GameObject terrain;
	public Camera cameraSelectPlane, cameraGUI;
	
	/// <summary>
	/// Raw backing store for tabIndex; it is written only through the tabIndex setter, which keeps
	/// it wrapped into range.
	/// </summary>
	private int tabIndexValue;
	
	public AutoSpriteControlBase insertionButton;
	public AutoSpriteControlBase[] buttons;
	public AutoSpriteControlBase[] airplaneButtons;
	public AutoSpriteControlBase[] tankButtons;
	public AutoSpriteControlBase[] parachuterButtons;
	public AutoSpriteControlBase[] paintingButtons;
	/// <summary>
	/// Ordered focus list for keyboard and joystick input, built in DoEnable from buttons with the
	/// active category's buttons inserted just after insertionButton.
	/// </summary>
	public List<AutoSpriteControlBase> myButtons;
	public Transform lightSource;
	
	public GUISkin myskin;
	public Color requiredColor, okColor;
	public GameObject rotationCamera;
	public GameObject lockedLabel;
	public Transform platform;
	public SpriteText title, type, price, youhavelb, pricelb, requires, requireslb, requireslbbg;
	public SpriteText painttitle, painttype, paintprice, paintyouhavelb, paintpricelb, paintrequires, paintrequireslb, paintrequireslbbg;
	public UIButton left, right, leftPaint, rightPaint, continueButton, purchaseButton;
	//new airplane selection menu variable
	public int displayingIndex;
	/// <summary>
	/// The model currently standing on the platform; each Load*FromCache call destroys it and
	/// creates a new one, and OnDisable and hideMe destroy it.
	/// </summary>
	public GameObject displayingObject;
	public AirplaneInfo[] airplaneFriends, airplaneEnemies;
	public TankInfo[] tankFriends, tankEnemies;
	/// <summary>
	/// resourceIndex indexes airplaneFriends or airplaneEnemies according to isFriend and is saved
	/// under "resourceIndex"; resourceTankIndex is saved under "resourceTankIndex";
	/// resourcePaintIndex indexes airplane.paints and is saved under "resourcePaintIndex" followed
	/// by the airplane id.
	/// </summary>
	public int resourceIndex, resourceTankIndex, resourcePaintIndex;
	PaintInfo paintInfo;
	public AirplaneInfo airplane;
	public TankInfo tank;
	public PilotInfo pilot;
	public bool singlePlayer;

	/// <summary>
	/// Both getter and setter wrap the value into 0..Count-1, so stepping past either end of
	/// myButtons lands on the other end; the getter wraps again because the list length changes
	/// when a category is swapped. With 5 buttons, setting -1 stores 4 and setting 5 stores 0.
	/// </summary>
	private int tabIndex{
		get{
			return mod(tabIndexValue,myButtons.Count);
		}
		set{
			tabIndexValue = mod(value,myButtons.Count);
		}
	}
	/// <summary>
	/// C# % keeps the sign of the dividend, so -1 % 5 is -1; adding m turns it into 4. m must be
	/// non-zero, or the % throws DivideByZeroException, so myButtons must not be empty when
	/// tabIndex is used.
	/// </summary>
	private int mod(int x, int m) {
		int r = x%m;
		return r<0 ? r+m : r;
	}
	/// <summary>
	/// Set at the end of DoEnable and cleared in OnDisable; OnGUI ignores input while it is false.
	/// </summary>
	private bool doneEnabled;
	/// <summary>
	/// While true, a confirmation popup for an upgrade is open and confirmPurchasePopupNow ignores
	/// new requests. confirmCharacteristic carries the chosen characteristic name into the
	/// coroutine's form and is cleared on cancel.
	/// </summary>
	public bool confirmPurchase;
	public string confirmCharacteristic;
	
	private void CheckEveryplayButtons(){
	}
	
	/// <summary>
	/// Scales a width from a 480-wide layout to a 1024-wide one, e.g. 240 becomes 512.
	/// </summary>
	private float CalcWidth(float width){
		return width * 1024f/480;
	}
	
	/// <summary>
	/// Scales a height from a 320-high layout to a 768-high one, e.g. 160 becomes 384.
	/// </summary>
	private float CalcHeight(float height){
		return height * 768f/320;
	}
	
	/// <summary>
	/// Turning off useGUILayout makes Unity skip the layout pass before OnGUI, which here only
	/// reads input and draws no layout controls.
	/// </summary>
	private void Awake(){
		useGUILayout = false;
	}
	
	public void recordVideo(){
	}
	
	public void pauseVideo(){
	}

	/// <summary>
	/// Shows the purchase button only when purchases are allowed. With the headset the 2D cameras
	/// and the bottom bar are switched off, and the GUI holders are moved under the headset camera
	/// and the selection camera; otherwise the selection camera is registered as GUIInit camera
	/// slot 1.
	/// </summary>
	public void SetupCameras(){
		purchaseButton.gameObject.SetActive(SmartFoxManager.allowPurchases);
		if(InputManager.isOculus){
			bottomBar.enabled=false;
			cameraSelectPlane.enabled=false;
			cameraGUI.enabled = false;
			GameManager.Instance().RelocateGUI(cameraHolder,GameManager.Instance().ovrCamera.transform);
			GameManager.Instance().RelocateGUI(oculusGUIHolder,cameraSelectPlane.transform);
		}else{
			GUIInit.instance.cameras[1] = cameraSelectPlane.gameObject;
		}
	}
	//new airplane selection menu functions
	private void SelectPaint(){
		continueButton.gameObject.SetActive(false);
		ShowPaintArrows();
		paintpricelb.Color=okColor;
		paintInfo = airplane.paints[resourcePaintIndex];
		painttitle.Text = paintInfo.paintName;
		// The "#,#" format adds thousands separators, so 12500 shows as "12,500"; with this format
		// a price of 0 gives an empty string.
		paintpricelb.Text = paintInfo.bought ? LanguageScript.Instance.getLanguage("InHangar",pricelb) : paintInfo.price.ToString("#,#");
		buyPaintButton.gameObject.SetActive(airplane.bought && (paintInfo.requiredRank <= SmartFoxManager.Instance.rankId));
		if(paintInfo.bought){
			PlayerPrefs.SetInt("resourcePaintIndex"+airplane.idaviones, resourcePaintIndex);
			PlayerPrefs.Save();
			buyPaintButton.Text = LanguageScript.Instance.getLanguage("Select");
			buyPaintButton.text = LanguageScript.Instance.getLanguage("Select");
		}else{
			buyPaintButton.Text = LanguageScript.Instance.getLanguage("Buy");
			buyPaintButton.text = LanguageScript.Instance.getLanguage("Buy");
		}
		if(paintInfo.requiredRank > SmartFoxManager.Instance.rankId){
			// A required rank of 32 or above is shown as "available soon" and not as a rank name.
			// The airplane and tank checks use the same >= 32 threshold.
			if(paintInfo.requiredRank >= 32){
				paintrequireslb.Text = LanguageScript.Instance.getLanguage("AvailableSoon");
			}else{
				paintrequireslb.Text = Ranks.getRankName(paintInfo.requiredRank) + " (" + paintInfo.requiredRank + ")";
			}
			paintrequireslbbg.Text = paintrequireslb.Text;
			// The row is switched on only when it is off, and off only when it is on, so the three
			// labels always change together.
			if(!paintrequires.gameObject.activeSelf){
				paintrequires.gameObject.SetActive(true);
				paintrequireslb.gameObject.SetActive(true);
				paintrequireslbbg.gameObject.SetActive(true);
			}
		}else{
			if(paintrequires.gameObject.activeSelf){
				paintrequires.gameObject.SetActive(false);
				paintrequireslb.gameObject.SetActive(false);
				paintrequireslbbg.gameObject.SetActive(false);
			}
		}
		ChangeTexture(paintInfo.idPaint);
	}
	/// <summary>
	/// Saves resourceIndex first, then follows one of two paths. In single player only index 0
	/// (first friend airplane) and index 1 (airplaneEnemies[1], titled as captured) exist, and
	/// prices and rank rows are hidden. Online, the saved paint for the airplane is restored and
	/// the rank requirement row is shown or hidden before the model is loaded.
	/// </summary>
	private void SelectPlane(){
		continueButton.gameObject.SetActive(false);
		PlayerPrefs.SetInt("resourceIndex", resourceIndex);
		PlayerPrefs.Save();
		ShowArrows();
		if(singlePlayer){
			airportFriend.SetActive(true);
			requires.gameObject.SetActive(false);
			requireslb.gameObject.SetActive(false);
			requireslbbg.gameObject.SetActive(false);
			// Index 0 loads friend slot 0; any other index loads enemy slot 1, which
			// LoadAirplaneFromCache places on the friend side because singlePlayer is set.
			if(resourceIndex == 0){
				airplane = airplaneFriends[resourceIndex];
				resourcePaintIndex = 0;
				title.Text = airplane.name;
				pricelb.Text = airplane.price.ToString("#,#");
				LoadAirplaneFromCache(0, true);
			}else{
				airplane = airplaneEnemies[resourceIndex];
				resourcePaintIndex = 0;
				title.Text = airplane.name + LanguageScript.Instance.getLanguage("Captured",title);
				pricelb.Text = airplane.price.ToString("#,#");
				LoadAirplaneFromCache(1, false);
			}
			// Single player has no paint catalogue: the model keeps its own skin.
			if(airplane.paints.Count > 0) {
				paintInfo = airplane.paints[resourcePaintIndex];
				ChangeTexture(paintInfo.idPaint);
			}
			RepositionAll();
		}else{
			pricelb.Color=okColor;
			if(isFriend) {
				airplane = airplaneFriends[resourceIndex];
				// The saved paint index is clamped to the last paint: a saved 3 with 2 paints
				// gives Min(3, 1) = 1. This path expects every airplane to have at least one
				// paint, since an empty list gives index -1.
				resourcePaintIndex = Mathf.Min(PlayerPrefs.GetInt("resourcePaintIndex"+airplane.idaviones, 0), airplane.paints.Count - 1);
				paintInfo = airplane.paints[resourcePaintIndex];
				// A saved paint the player no longer owns is replaced by index 0 both in memory
				// and in PlayerPrefs, so the next visit starts from 0 as well.
				if(!paintInfo.bought){
					PlayerPrefs.SetInt("resourcePaintIndex"+airplane.idaviones, 0);
					PlayerPrefs.Save();
					resourcePaintIndex = 0;
					paintInfo = airplane.paints[resourcePaintIndex];
				}
				airportFriend.SetActive(true);
			} else {
				airplane = airplaneEnemies[resourceIndex];
				resourcePaintIndex = Mathf.Min(PlayerPrefs.GetInt("resourcePaintIndex"+airplane.idaviones, 0), airplane.paints.Count - 1);
				paintInfo = airplane.paints[resourcePaintIndex];
				if(!paintInfo.bought){
					PlayerPrefs.SetInt("resourcePaintIndex"+airplane.idaviones, 0);
					PlayerPrefs.Save();
					resourcePaintIndex = 0;
					paintInfo = airplane.paints[resourcePaintIndex];
				}

				airportEnemy.SetActive(true);
			}
			title.Text = airplane.name;
			// Owned airplanes show the localized hangar text in place of a price.
			pricelb.Text = airplane.bought ? LanguageScript.Instance.getLanguage("InHangar",pricelb) : airplane.price.ToString("#,#");
			// The airplane is gated when its minRank is above the player's rankId; the row then
			// shows the rank name and number, e.g. minRank 12 shows the name followed by " (12)".
			if(airplane.minRank > SmartFoxManager.Instance.rankId){
				if(airplane.minRank >= 32){
					requireslb.Text = LanguageScript.Instance.getLanguage("AvailableSoon");
				}else{
					requireslb.Text = Ranks.getRankName(airplane.minRank) + " (" + airplane.minRank + ")";
				}
				requireslbbg.Text = requireslb.Text;
				if(!requires.gameObject.activeSelf){
					requires.gameObject.SetActive(true);
					requireslb.gameObject.SetActive(true);
					requireslbbg.gameObject.SetActive(true);
				}
			}else{
				if(requires.gameObject.activeSelf){
					requires.gameObject.SetActive(false);
					requireslb.gameObject.SetActive(false);
					requireslbbg.gameObject.SetActive(false);
				}
			}
			// The model is loaded before ChangeTexture, because ChangeTexture acts on
			// displayingObject, and RepositionAll runs last because it reads the airplane's owned
			// and pending state to set the buttons.
			LoadAirplaneFromCache(resourceIndex, isFriend);
			ChangeTexture(paintInfo.idPaint);
			RepositionAll();
		}
	}
	
	/// <summary>
	/// Same flow as the online airplane path without paints: save the index, pick the tank for the
	/// side, fill the labels and the rank row, load the model and refresh the buttons.
	/// </summary>
	private void SelectTank(){
		continueButton.gameObject.SetActive(false);
		PlayerPrefs.SetInt("resourceTankIndex", resourceTankIndex);
		PlayerPrefs.Save();
		ShowArrows();
		pricelb.Color=okColor;
		if(isFriend) {
			tank = tankFriends[resourceTankIndex];
			airportFriend.SetActive(true);
		} else {
			tank = tankEnemies[resourceTankIndex];
			airportEnemy.SetActive(true);
		}
		title.Text = tank.name;
		pricelb.Text = tank.bought ? LanguageScript.Instance.getLanguage("InHangar",pricelb) : tank.price.ToString("#,#");
		if(tank.minRank > SmartFoxManager.Instance.rankId){
			if(tank.minRank >= 32){
				requireslb.Text = LanguageScript.Instance.getLanguage("AvailableSoon");
			}else{
				requireslb.Text = Ranks.getRankName(tank.minRank) + " (" + tank.minRank + ")";
			}
			requireslbbg.Text = requireslb.Text;
			if(!requires.gameObject.activeSelf){
				requires.gameObject.SetActive(true);
				requireslb.gameObject.SetActive(true);
				requireslbbg.gameObject.SetActive(true);
			}
		}else{
			if(requires.gameObject.activeSelf){
				requires.gameObject.SetActive(false);
				requireslb.gameObject.SetActive(false);
				requireslbbg.gameObject.SetActive(false);
			}
		}
		LoadTankFromCache(resourceTankIndex, isFriend);
		RepositionAll();
	}
	
	/// <summary>
	/// There is a single pilot, so there is nothing to browse: the price label always shows the
	/// hangar text and the requirement row is hidden.
	/// </summary>
	private void SelectPilot(){
		continueButton.gameObject.SetActive(false);
		ShowArrows();
		pricelb.Color=okColor;
		if(isFriend) {
			airportFriend.SetActive(true);
		} else {
			airportEnemy.SetActive(true);
		}
		title.Text = pilot.name;
		pricelb.Text = LanguageScript.Instance.getLanguage("InHangar", pricelb);
		if(requires.gameObject.activeSelf){
			requires.gameObject.SetActive(false);
			requireslb.gameObject.SetActive(false);
			requireslbbg.gameObject.SetActive(false);
		}
		LoadPilotFromCache(isFriend);
		RepositionAll();
	}

	/// <summary>
	/// singlePlayer is set before DoEnable so that DoEnable forces resourceIndex to 0 and skips
	/// filling the savings label from the server. The price, savings and requirement labels are
	/// then hidden, and no SmartFox listeners are registered on this path.
	/// </summary>
	public void ActivateSinglePlayer(){
		singlePlayer = true;
		SetupCameras();
		isFriend = true;
		DoEnable();
		rotationCamera.SetActive(true);
		pricelb.gameObject.SetActive(false);
		price.gameObject.SetActive(false);
		youhavelb.gameObject.SetActive(false);
		requires.gameObject.SetActive(false);
		requireslb.gameObject.SetActive(false);
		requireslbbg.gameObject.SetActive(false);
		if(lockedLabel.active){
			lockedLabel.SetActive(false);
		}
		SelectPlane();
	}
	
	/// <summary>
	/// team true shows the friend side and false the enemy side. The method returns right after
	/// DoEnable when either airport is missing, before any listeners are registered.
	/// </summary>
	public void ActivateWithTeam(bool team, bool setupcameras = true) {
		singlePlayer = false;
		if(setupcameras){
			SetupCameras();
		}
		Debug.LogError("activate team:"+team);
		DoEnable();
		if(airportEnemy == null || airportFriend == null){
			return;
		}
		// Registered before the labels are filled, so server events that arrive while the menu is
		// open reach OnExtensionResponse and the connection handlers.
		RegisterSFSSceneCallbacks();
		isFriend = team;
		rotationCamera.SetActive(true);
		if(lockedLabel.active){
			lockedLabel.SetActive(false);
		}
		lbName.Text = SmartFoxManager.Instance.gamePlayer;
		lbRank.Text = SmartFoxManager.Instance.rankName + " (" + SmartFoxManager.Instance.rankId + ")";
		// "#,0" adds separators and still prints 0 as "0", e.g. 2500 becomes "$2,500".
		youhavelb.Text = "$" + SmartFoxManager.Instance.savings.ToString("#,0");
		// A clan id of -1 is treated as having no squadron, and the label keeps its previous text.
		if(SmartFoxManager.Instance.myClanId != -1) {
			lbSquadronName.Text = SmartFoxManager.Instance.myClanName;
		}
		SelectPlane();
		// Shown only while the "tutorial1" preference is 0. The handlers are nested so the second
		// tutorial opens only after the first is accepted and the third only after the second.
		if(PlayerPrefs.GetInt("tutorial1", 0) == 0) {
			tutorial1.ShowTutorial(LanguageScript.Instance.getLanguage("TutorialH1"));
			tutorial1.accepted += () => {
				tutorial2.ShowTutorial(LanguageScript.Instance.getLanguage("TutorialH2"));
				tutorial2.accepted += () => {
					tutorial3.ShowTutorial(LanguageScript.Instance.getLanguage("TutorialH3"));
				};
			};
		}
	}

	/// <summary>
	/// Listeners are removed before disconnecting so the disconnect events do not run this menu's
	/// handlers while another panel is shown.
	/// </summary>
	public void BuyPointsButton(){
		SmartFoxManager.Log("buy points pressed");
		if(SmartFoxManager.IsConnected()) {
			UnregisterSFSSceneCallbacks();
			SmartFoxManager.Instance.Disconnect();
		}
		GameManager.Instance().DisplayPanelInMenu("PurchasePoints");
	}

	/// <summary>
	/// Acts on the first PropellerManager under the model; a model without one, such as a tank or
	/// pilot, is left unchanged. After setting the texture it creates the pilot figure and shows
	/// off the wings.
	/// </summary>
	public void ChangeTexture(int textureId) {
		if(displayingObject != null) {
			PropellerManager propManager = displayingObject.GetComponentInChildren<PropellerManager>();
			if(propManager != null) {
				propManager.SetTexture(textureId);
				propManager.CreatePilot();
				propManager.ShowOffWings(true);
			}
		}
	}

	/// <summary>
	/// DestroyImmediate removes the old model at once, so the old and new models never exist in the
	/// same frame. The platform is moved under the side's anchor with its local pose reset, the
	/// pilot is created at half scale with only the platform's yaw, and its Rigidbody is removed so
	/// physics does not move it.
	/// </summary>
	private void LoadPilotFromCache(bool friend) {
		if(displayingObject != null) {
			DestroyImmediate(displayingObject);
		}
		if(friend) {
			platform.parent = friendPosition;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			displayingObject =  ObjectInstantiator.Instantiate(LoadPilot(), platform.position,Quaternion.Euler(0, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
			displayingObject.transform.localScale =new Vector3(1,1,1)/2;
			displayingObject.transform.localPosition = new Vector3(0,-0.325f,0);
			displayingObject.transform.localRotation = Quaternion.Euler(0,0,0);
			Destroy(displayingObject.GetComponent<Rigidbody>());
			ActivateShadow();
		}else {
			// Only the enemy side moves lightSource under the platform; the friend side leaves it
			// where it is.
			platform.parent = enemyPosition;
			lightSource.parent = platform;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			displayingObject =  ObjectInstantiator.Instantiate(LoadPilot(), platform.position, Quaternion.Euler(0, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
			displayingObject.transform.localScale =new Vector3(1,1,1)/2;
			// The enemy-side vertical offset is -0.37, against -0.325 on the friend side.
			displayingObject.transform.localPosition = new Vector3(0,-0.37f,0);
			displayingObject.transform.localRotation = Quaternion.Euler(0,0,0);
			Destroy(displayingObject.GetComponent<Rigidbody>());
			ActivateShadow();
		}
	}

	/// <summary>
	/// Same steps as LoadPilotFromCache, but the tank prefab's own scale is halved instead of being
	/// replaced, and the vertical offset is 0.31 on the friend side and 0.18 on the enemy side.
	/// </summary>
	private void LoadTankFromCache(int index, bool friend){
		if(displayingObject != null)
			DestroyImmediate(displayingObject);
		if(friend){
			platform.parent = friendPosition;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			displayingObject =  ObjectInstantiator.Instantiate(LoadTank(tankFriends[index].indexArray), platform.position,Quaternion.Euler(0, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
			displayingObject.transform.localScale = displayingObject.transform.localScale/2;
			displayingObject.transform.localPosition = new Vector3(0,0.31f,0);
			displayingObject.transform.localRotation = Quaternion.Euler(0,0,0);
			Destroy(displayingObject.GetComponent<Rigidbody>());
			ActivateShadow();
		}else{
			platform.parent = enemyPosition;
			lightSource.parent = platform;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			displayingObject =  ObjectInstantiator.Instantiate(LoadTank(tankEnemies[index].indexArray), platform.position , Quaternion.Euler(0, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
			displayingObject.transform.localScale = displayingObject.transform.localScale/2;
			displayingObject.transform.localPosition = new Vector3(0,0.18f,0);
			displayingObject.transform.localRotation = Quaternion.Euler(0,0,0);
			Destroy(displayingObject.GetComponent<Rigidbody>());
			ActivateShadow();
		}
	}
	
	/// <summary>
	/// Shows the airplane pitched 344.2439 degrees about its local x axis on the side's platform.
	/// The friend branch also switches on the friend buildings. The enemy branch uses the friend
	/// side in single player, which is how the captured airplane at index 1 appears on the player's
	/// side.
	/// </summary>
	private void LoadAirplaneFromCache(int index, bool friend){
		if(displayingObject != null)
			DestroyImmediate(displayingObject);
		if(friend){
            friendBuildings.SetActive(true);
            platform.parent = friendPosition;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			// The spawn rotation keeps the platform's yaw; once the model is parented, its local
			// rotation is replaced by the pitch alone.
			displayingObject =  ObjectInstantiator.Instantiate(LoadPlane(airplaneFriends[index].idaviones), platform.position,Quaternion.Euler(344.2439f, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
			displayingObject.transform.localRotation = Quaternion.Euler(344.2439f,0,0);
			Destroy(displayingObject.GetComponent<Rigidbody>());
			ActivateShadow();
		}else{
            if (singlePlayer)
            {
                friendBuildings.SetActive(true);
                platform.parent = friendPosition;
            }
            else
            {
                enemyBuildings.SetActive(true);
                platform.parent = enemyPosition;
            }
            lightSource.parent = platform;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			displayingObject =  ObjectInstantiator.Instantiate(LoadPlane(airplaneEnemies[index].idaviones), platform.position, Quaternion.Euler(0, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
            displayingObject.transform.localRotation = Quaternion.Euler(344.2439f, 0, 0);
            Destroy(displayingObject.GetComponent<Rigidbody>());
            ActivateShadow();
		}
	}

	/// <summary>
	/// Maps an airplane id to its prefab through GameManager, e.g.
	/// LoadPlane(airplaneFriends[index].idaviones).
	/// </summary>
	GameObject LoadPlane (int idavion){
		return GameManager.Instance().fromAvionIdToGameObject(idavion);	
	}

	/// <summary>
	/// Indexes GameManager's tank prefab array with the tank's indexArray, not with its server id.
	/// </summary>
	GameObject LoadTank (int name){
		return GameManager.Instance().tanks[name];
	}
	
	GameObject LoadPilot(){
		return GameManager.Instance().pilot;
	}
	
	/// <summary>
	/// Tears down the selection scene before leaving: it restores the game cameras, hides the
	/// platform and the selection camera, and destroys the terrain and the model. After this,
	/// terrain is null, so OnGUI stops reading input and OnConnectionLost returns to the main menu.
	/// </summary>
	void hideMe(){	
		GameManager.Instance().InitCameras();
		cameraSelectPlane.enabled = false;
		platform.gameObject.SetActive(false);
		cameraSelectPlane.gameObject.SetActive(false);
		terrain.SetActive(false);
		DestroyImmediate(terrain);
		terrain = null;
		DestroyImmediate(displayingObject);
		displayingObject = null;
	}
	
	/// <summary>
	/// Prepares the menu for display: hides the tank and pilot panels, restores resourceIndex,
	/// rebuilds the pilot, builds the catalogues once, and resets the focus list to the airplane
	/// group with focus on its first entry.
	/// </summary>
	public void DoEnable(){
		tankTopRightPanel.SetActive(false);
		pilotTopRightPanel.SetActive(false);
        // Online, the last airplane index is restored from PlayerPrefs; single player always
        // starts at 0.
        resourceIndex = singlePlayer ? 0 : PlayerPrefs.GetInt("resourceIndex",0);
		if(lockedLabel.active){
			lockedLabel.SetActive(false);
		}
		// The pilot is rebuilt on every enable, so its characteristics are read again from the
		// SmartFoxManager tables.
		pilot=new PilotInfo(this,0,1,"Pilot");
		// Only airplaneFriends is tested, but both airplane arrays are built together, so they are
		// either both null or both built; a later call reuses the arrays from the first call.
		if(airplaneFriends == null){
			airplaneFriends = new AirplaneInfo[] {
				new AirplaneInfo(this,0,00,"Airco DH2","Fighter",2,3,2,1,1),		
				new AirplaneInfo(this,7,07,"Nieport XI","Fighter",2,2,3,1,1),	
				new AirplaneInfo(this,3,03,"SPAD XIII","Fighter",3,2,3,1,1),		
				new AirplaneInfo(this,4,04,"Nieport XVII","Fighter",2,3,4,1,1),	
				new AirplaneInfo(this,8,08,"SE5a","Fighter",2,3,4,1,1),			
				new AirplaneInfo(this,10,10,"Sopwith Tripehound","Fighter",2,3,4,1,1),
				new AirplaneInfo(this,13,41,"Sopwith Camel F.1","Fighter",2,3,4,1,1),
			};
			airplaneEnemies = new AirplaneInfo[] {
				new AirplaneInfo(this,1,02,"Fokker E.III","Fighter",2,3,2,1,1),	
				new AirplaneInfo(this,2,01,"Albatros D.III","Fighter",3,2,3,1,1),	
				new AirplaneInfo(this,5,06,"Pfalz D.III","Fighter",2,3,4,1,1),		
				new AirplaneInfo(this,6,05,"Albatros D.V","Fighter",2,3,4,1,1),
				new AirplaneInfo(this,9,09,"Fokker Dr.I","Fighter",2,3,4,1,1),
				new AirplaneInfo(this,11,11,"Fokker D.VII","Fighter",2,3,4,1,1),	
				new AirplaneInfo(this,12,46,"Siemens Schuckert IV","Fighter",2,3,4,1,1)			
			};
		}

		// Built once in the same way; each side holds a single tank, so the tank arrows never
		// show.
		if(tankFriends == null){
			tankFriends = new TankInfo[] {
				new TankInfo(this,0,01,"Renault FT 17","Tank"),
			};

			tankEnemies = new TankInfo[] {
				new TankInfo(this,1,02,"Renault FT 17","Tank"),
			};
		}

		type.Text=LanguageScript.Instance.getLanguage("Fighter",type);
		price.Text=LanguageScript.Instance.getLanguage("Price",price);
		if(!singlePlayer){
			youhavelb.Text=SmartFoxManager.Instance.savings.ToString("#,0");
		}

		// The List constructor copies the inspector array, so the inserts and removals below never
		// change buttons itself.
		myButtons = new List<AutoSpriteControlBase>(buttons);
		AddButtonsAt(insertionButton,airplaneButtons);
		tabIndex=0;
		SelectButton();
		doneEnabled = true;
	}
	
	/// <summary>
	/// Puts the UIButton at tabIndex in the OVER state and every other UIButton in NORMAL; controls
	/// that are not UIButtons get no state change, and the focused control is also handed to
	/// UIManager as the focus object.
	/// </summary>
	public void SelectButton(){
		foreach (AutoSpriteControlBase button in myButtons) {
			if(button is UIButton){
				((UIButton)button).SetControlState(myButtons[tabIndex] == button ? UIButton.CONTROL_STATE.OVER : UIButton.CONTROL_STATE.NORMAL);
			}
			if(myButtons[tabIndex] == button)
				UIManager.instance.FocusObject=myButtons[tabIndex];
		}
	}
	
	/// <summary>
	/// Destroys the model and clears doneEnabled so OnGUI stops reading input while the menu is
	/// inactive.
	/// </summary>
	void OnDisable() {
		if(displayingObject != null) {
			DestroyImmediate(displayingObject);
			displayingObject = null;
		}
		doneEnabled = false;
	}

	/// <summary>
	/// The left arrow is hidden at index 0 and the right arrow at the last paint. With 3 paints at
	/// index 2 only the left arrow shows; with a single paint both are hidden.
	/// </summary>
	void ShowPaintArrows() {
		if(resourcePaintIndex > 0) {
			leftPaint.gameObject.SetActive(true);
		} else {
			leftPaint.gameObject.SetActive(false);
		}

		if(resourcePaintIndex >= airplane.paints.Count - 1) {
			rightPaint.gameObject.SetActive(false);
		} else {
			rightPaint.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Clamped to the last paint, so a press at the end reselects the same paint.
	/// </summary>
	public void NextPaintButton() {
		GameManager.Instance().PlayClick();
		resourcePaintIndex = Mathf.Min(resourcePaintIndex + 1, airplane.paints.Count - 1);
		SelectPaint();
	}

	/// <summary>
	/// Clamped at 0, so a press at the start reselects the same paint.
	/// </summary>
	public void PrevPaintButton() {
		GameManager.Instance().PlayClick();
		resourcePaintIndex = Mathf.Max(0, resourcePaintIndex - 1);
		SelectPaint();
	}
	
	/// <summary>
	/// Sets the browse arrows for the current view. Single player has only indexes 0 and 1, so the
	/// right arrow is hidden at 1. Online the limit is the last index of the side's array. The
	/// pilot view hides both arrows.
	/// </summary>
	private void ShowArrows() {
		if(displayingType == DisplayType.Airplane) {
			if(resourceIndex > 0) {
				left.gameObject.SetActive(true);
			} else {
				left.gameObject.SetActive(false);
			}
			if(singlePlayer) {
				if(resourceIndex == 1) {
					right.gameObject.SetActive(false);
				} else {
					right.gameObject.SetActive(true);
				}
			} else if(isFriend) {
				if(resourceIndex == airplaneFriends.Length - 1) {
					right.gameObject.SetActive(false);
				} else {
					right.gameObject.SetActive(true);
				}
			} else {
				if(resourceIndex == airplaneEnemies.Length - 1) {
					right.gameObject.SetActive(false);
				} else {
					right.gameObject.SetActive(true);
				}
			}
		} else if(displayingType == DisplayType.Tank) {
			if(resourceTankIndex > 0) {
				left.gameObject.SetActive(true);
			} else {
				left.gameObject.SetActive(false);
			}
			if(isFriend) {
				if(resourceTankIndex == tankFriends.Length - 1) {
					right.gameObject.SetActive(false);
				} else {
					right.gameObject.SetActive(true);
				}
			} else {
				if(resourceTankIndex == tankEnemies.Length - 1) {
					right.gameObject.SetActive(false);
				} else {
					right.gameObject.SetActive(true);
				}
			}
		} else if(displayingType == DisplayType.Pilot) {
			left.gameObject.SetActive(false);
			right.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Steps forward with clamping, so a press at the end redraws the same item. Single player
	/// stops at index 1; online stops at the last entry of the side's array.
	/// </summary>
	public void NextButton() {
		GameManager.Instance().PlayClick();
		if(displayingType == DisplayType.Airplane) {
			if(singlePlayer) {
				resourceIndex = Mathf.Min(resourceIndex + 1 , 1);
			} else if(isFriend) {
				resourceIndex = Mathf.Min(resourceIndex + 1, airplaneFriends.Length  - 1);
			} else {
				resourceIndex = Mathf.Min(resourceIndex + 1, airplaneEnemies.Length - 1);
			}
			SelectPlane();
		} else if(displayingType == DisplayType.Tank) {
			if(isFriend) {
				resourceTankIndex = Mathf.Min(resourceTankIndex + 1, tankFriends.Length - 1);
			} else {
				resourceTankIndex = Mathf.Min(resourceTankIndex + 1, tankEnemies.Length - 1);
			}
			SelectTank();
		} else if(displayingType == DisplayType.Pilot) {
			SelectPilot();
		}
	}

	/// <summary>
	/// Steps back with a floor of 0; the pilot view just redraws the pilot.
	/// </summary>
	public void PrevButton() {
		GameManager.Instance().PlayClick();
		if(displayingType == DisplayType.Airplane) {
			resourceIndex = Mathf.Max(0, resourceIndex - 1);
			SelectPlane();
		} else if(displayingType == DisplayType.Tank) {
			resourceTankIndex = Mathf.Max(0, resourceTankIndex - 1);
			SelectTank();
		} else if(displayingType == DisplayType.Pilot) {
			SelectPilot();
		}
	}
	
	/// <summary>
	/// Does nothing when tanks are already shown. Otherwise it swaps the top-right panel and
	/// replaces the airplane, pilot and paint buttons in the focus list with the tank buttons.
	/// </summary>
	public void ShowTanks() {
		GameManager.Instance().PlayClick();
		if(displayingType == DisplayType.Tank)
			return;
		displayingType = DisplayType.Tank;
		pilotTopRightPanel.SetActive(false);
		airplaneTopRightPanel.SetActive(false);
		airplaneTopRightPaintPanel.SetActive(false);
		tankTopRightPanel.SetActive(true);
		RemoveButtons(airplaneButtons);
		RemoveButtons(parachuterButtons);
		RemoveButtons(paintingButtons);
		AddButtonsAt(insertionButton,tankButtons);
		SelectTank();
	}
	
	/// <summary>
	/// Same swap as ShowTanks, back to the airplane panel and buttons.
	/// </summary>
	public void ShowAirplanes() {
		GameManager.Instance().PlayClick();
		if(displayingType == DisplayType.Airplane)
			return;
		displayingType = DisplayType.Airplane;
		pilotTopRightPanel.SetActive(false);
		airplaneTopRightPaintPanel.SetActive(false);
		airplaneTopRightPanel.SetActive(true);
		tankTopRightPanel.SetActive(false);
		RemoveButtons(tankButtons);
		RemoveButtons(parachuterButtons);
		RemoveButtons(paintingButtons);
		AddButtonsAt(insertionButton, airplaneButtons);
		SelectPlane();
	}
	
	/// <summary>
	/// Same swap as ShowTanks, to the pilot panel and the parachuter buttons.
	/// </summary>
	public void ShowPilots() {
		GameManager.Instance().PlayClick();
		if(displayingType == DisplayType.Pilot) {
			return;
		}
		displayingType = DisplayType.Pilot;
		airplaneTopRightPanel.SetActive(false);
		airplaneTopRightPaintPanel.SetActive(false);
		tankTopRightPanel.SetActive(false);
		pilotTopRightPanel.SetActive(true);
		RemoveButtons(tankButtons);
		RemoveButtons(airplaneButtons);
		RemoveButtons(paintingButtons);
		AddButtonsAt(insertionButton, parachuterButtons);
		SelectPilot();
	}
	
	/// <summary>
	/// Quotes the upgrade cost that could not be paid: half the airplane or tank price rounded,
	/// e.g. 1500 gives 750, or the full pilot price.
	/// </summary>
	public void needPointsPopup() {
		if(displayingType == DisplayType.Airplane) {
			alert.ShowAlert(false, LanguageScript.Instance.getLanguage("NeedMorePoints") + "\n" + LanguageScript.Instance.getLanguage("ItWillCost") + " " + Mathf.RoundToInt(airplane.price / 2.0f));
		} else if(displayingType == DisplayType.Tank) {
			alert.ShowAlert(false, LanguageScript.Instance.getLanguage("NeedMorePoints") + "\n" + LanguageScript.Instance.getLanguage("ItWillCost") + " " + Mathf.RoundToInt(tank.price / 2.0f));
		} else if(displayingType == DisplayType.Pilot) {
			alert.ShowAlert(false, LanguageScript.Instance.getLanguage("NeedMorePoints") + "\n" + LanguageScript.Instance.getLanguage("ItWillCost") + " " + Mathf.RoundToInt(pilot.price));
		}
	}

	/// <summary>
	/// Switches to the pilot view first so confirmPurchasePopup takes the pilot branch; current 0
	/// and max 1 mean the parachute is not at its maximum, so accepting continues to the purchase.
	/// </summary>
	public void buyParachute() {
		ShowPilots();
		confirmPurchasePopup("parachute", 0, 1);
	}
	
	/// <summary>
	/// First step of an upgrade: shows the characteristic's description with the quoted cost. An
	/// item that is not owned leads to buying it first, a maxed value shows an information popup
	/// only, and otherwise accepting calls confirmPurchasePopupNow with the same arguments.
	/// </summary>
	public void confirmPurchasePopup(string characteristic, int current, int max) {
		if(displayingType == DisplayType.Airplane) {
			if(!airplane.bought) {
				// The buy button being active is used as the test for whether the airplane can be
				// bought now, as set by RepositionAll.
				if(buyAirplaneButton.gameObject.active) {
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("BuyAirplaneFirst"));
					alert.accepted += () => {
						BuyAirplane();
					};
				} else {
					alert.ShowAlert(false, LanguageScript.Instance.getLanguage("AirplaneNoAccess"));
				}
				return;
			}

			// Cost quoted for airplanes is half the price rounded, e.g. price 2000 quotes 1000.
			string message = " " + LanguageScript.Instance.getLanguage("UpgradeNowQ") + "\n" + LanguageScript.Instance.getLanguage("ItWillCost") + " " + Mathf.RoundToInt(airplane.price / 2.0f);
			bool okCancel = true;
			if(current == max) {
				message = "\n" + LanguageScript.Instance.getLanguage("UpgradedToMax");
				okCancel = false;
			}
			switch(characteristic) {
			case "speed":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("AirSpeedDesc") + message);
				break;
			case "arm":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("AirBulletsDesc") + message);
				break;
			case "man":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("AirManDesc") + message);
				break;
			case "bomb":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("AirBombsDesc") + message);
				break;
			case "fuel":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("AirFuelDesc") + message);
				break;
			}
			if(current != max) {
				alert.accepted += () => {
					confirmPurchasePopupNow(characteristic,current,max);
				};
			}
		} else if(displayingType == DisplayType.Tank) {
			if(!tank.bought) {
				// A tank cannot be bought before the pilot has a parachute; accepting jumps to the
				// parachute purchase.
				if(pilot.parachute == 0) {
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("BeforeTank"));
					alert.accepted += () => {
						buyParachute();
					};
				} else if(buyAirplaneButton.gameObject.active) {
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("TankFirst"));
					alert.accepted += () => {
						BuyAirplane();
					};
				} else {
					alert.ShowAlert(false, LanguageScript.Instance.getLanguage("TankNoAccess"));
				}
				return;
			}
			string message = " " + LanguageScript.Instance.getLanguage("UpgradeNowQ") + "\n" + LanguageScript.Instance.getLanguage("ItWillCost") + " " + Mathf.RoundToInt(tank.price / 2.0f);
			bool okCancel = true;
			if(current == max) {
				message = "\n" + LanguageScript.Instance.getLanguage("TankMax");
				okCancel = false;
			}
			switch(characteristic) {
			case "speed":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("TankSpeedDesc") + message);
				break;
			case "damage":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("TankDamageDesc") + message);
				break;
			case "man":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("TankManDesc") + message);
				break;
			case "distance":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("TankDistanceDesc") + message);
				break;
			case "reload":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("TankReloadDesc") + message);
				break;
			case "fuel":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("TankFuelDesc") + message);
				break;
			}
			if(current != max) {
				alert.accepted += () => {
					confirmPurchasePopupNow(characteristic, current, max);
				};
			}
		} else if(displayingType == DisplayType.Pilot) {
			// Pilot upgrades are quoted at the full pilot price, not at half.
			string message = " " + LanguageScript.Instance.getLanguage("GetNowQ") + "\n" + LanguageScript.Instance.getLanguage("ItWillCost") + " " + Mathf.RoundToInt(pilot.price);
			bool okCancel = true;
			if(current == max) {
				message = "\n" + LanguageScript.Instance.getLanguage("PilotMaxUpgraded");
				okCancel = false;
			}
			switch(characteristic) {
			case "parachute":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("PilotJumpDesc") + message);
				break;
			case "weapon":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("PilotWeaponDesc") + message);
				break;
			case "arm":
				alert.ShowAlert(okCancel, LanguageScript.Instance.getLanguage("PilotBulletsDesc") + message);
				break;
			}
			if(current != max) {
				alert.accepted += () => {
					confirmPurchasePopupNow(characteristic, current, max);
				};
			}
		}
	}
	
	/// <summary>
	/// Second step of an upgrade: repeats the ownership and maximum checks, then, when savings
	/// cover the cost, opens a final confirmation. Accepting marks the item pending and starts the
	/// server coroutine; when savings are short the points popup is shown.
	/// </summary>
	public void confirmPurchasePopupNow(string characteristic, int current, int max) {
		if(displayingType == DisplayType.Airplane) {
			if(!airplane.bought) {
				if(buyAirplaneButton.gameObject.active) {
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("BuyAirplaneFirst"));
					alert.accepted += () => {
						BuyAirplane();
					};
				} else {
					alert.ShowAlert(false, LanguageScript.Instance.getLanguage("AirplaneNoAccess"));
				}
				return;
			}
			if(current == max) {
				alert.ShowAlert(false, LanguageScript.Instance.getLanguage("UpgradedToMax"));
				return;
			}
			// Silently ignored while an upgrade request is already pending or a confirmation popup
			// is open, so one press cannot start two requests.
			if(current != max && airplane.bought && !airplane.pendingUpgrade && !confirmPurchase) {
				// Integer halving for the savings test: price 1500 needs 750 or more in savings.
				if(airplane.price / 2 <= SmartFoxManager.Instance.savings) {
					confirmCharacteristic = characteristic;
					confirmPurchase = true;
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("ItWillCost") + " " + Mathf.RoundToInt(airplane.price / 2.0f) + LanguageScript.Instance.getLanguage("Proceed"));
					// Cancelling clears both flags so the next request can open a confirmation.
					alert.canceled += () => {
						confirmPurchase = false;
						confirmCharacteristic = null;
					};
					alert.accepted += () => {
						// The pending flag is set before the request starts. UpdateCharacteristics
						// clears it when a successful response comes back, and a refusal clears
						// it too.
						airplane.pendingUpgrade = true;
						confirmPurchase = false;
						StartCoroutine(serverBuyAirplaneCharacteristic());
					};
				} else {
					needPointsPopup();
				}
			}
		} else if(displayingType == DisplayType.Tank) {
			if(!tank.bought) {
				if(buyAirplaneButton.gameObject.active) {
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("TankFirst"));
					alert.accepted += () => {
						BuyAirplane();
					};
				} else {
					alert.ShowAlert(false, LanguageScript.Instance.getLanguage("TankNoAccess"));
				}
				return;
			}
			if(current == max) {
				alert.ShowAlert(false, LanguageScript.Instance.getLanguage("TankMax"));
				return;
			}
			if(current != max && tank.bought && !tank.pendingUpgrade && !confirmPurchase) {
				if(tank.price / 2 <= SmartFoxManager.Instance.savings) {
					confirmCharacteristic = characteristic;
					confirmPurchase = true;
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("ItWillCost") + " " + Mathf.RoundToInt(tank.price / 2.0f) + LanguageScript.Instance.getLanguage("Proceed"));

					alert.canceled += () => {
						confirmPurchase = false;
						confirmCharacteristic = null;
					};
					alert.accepted += () => {
						tank.pendingUpgrade = true;
						confirmPurchase = false;
						StartCoroutine(serverBuyTankCharacteristic());
					};
				} else {
					needPointsPopup();
				}
			}
		} else if(displayingType == DisplayType.Pilot) {
			if(current == max) {
				alert.ShowAlert(false, LanguageScript.Instance.getLanguage("SpecToMax"));
				return;
			}
			if(current != max && !pilot.pendingUpgrade && !confirmPurchase) {
				if(pilot.price <= SmartFoxManager.Instance.savings) {
					confirmCharacteristic = characteristic;
					confirmPurchase = true;
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("ItWillCost") + " " + Mathf.RoundToInt(pilot.price) + LanguageScript.Instance.getLanguage("Proceed"));

					alert.canceled += () => {
						confirmPurchase = false;
						confirmCharacteristic = null;
					};
					alert.accepted += () => {
						pilot.pendingUpgrade = true;
						confirmPurchase = false;
						StartCoroutine(serverBuyPilotCharacteristic());
					};
				} else {
					needPointsPopup();
				}
			}
		}
	}
	
	/// <summary>
	/// Posts the version, the login fields, the airplane id and confirmCharacteristic. A reply
	/// whose first field is not "error" has five comma-separated fields: status, airplane id,
	/// characteristic, new value and savings; e.g. "x,7,speed,3,12000" stores savings 12000 and
	/// sets "speed" to 3 in the table row found by findAirplaneIndex(7).
	/// </summary>
	IEnumerator serverBuyAirplaneCharacteristic() {
		Debug.LogError("buying airplane characteristic:"+confirmCharacteristic);
		WWWForm form = new WWWForm();
		form.AddField("version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idaviones", airplane.idaviones);
		form.AddField("characteristic", confirmCharacteristic);

		// The using block disposes the WWW request once the coroutine ends, whichever branch it
		// takes.
		using(WWW serverWWW = new WWW(SmartFoxManager.parentUrl + "/server/buycharacteristic.php", form)) {
			yield return serverWWW;
			Debug.LogError("received from server");
			if(string.IsNullOrEmpty(serverWWW.error)) {
				string content = serverWWW.text.Trim();
				Debug.LogError("content:"+content);
				if(!string.IsNullOrEmpty(content)) {
					string[] stats = content.Split(new char[] { ',' });
					int i = 0;
					if(stats[i++] != "error") {
						int idaviones = int.Parse(stats[i++]);
						string charac = stats[i++];
						int newValue = int.Parse(stats[i++]);
						int savings = int.Parse(stats[i++]);
						SmartFoxManager.Instance.savings = savings;
						SmartFoxManager.airplaneCharacteristics.GetSFSObject(
							SmartFoxManager.findAirplaneIndex(idaviones)).PutInt(charac,newValue);
						// The airplane reloads its values from the updated table row before
						// RepositionAll redraws the bars.
						airplane.UpdateCharacteristics();
						RepositionAll();
					}
				}
			} else {
				Debug.LogError("Error purchasing characteristic:" + serverWWW.error);
			}
			// A refusal or a network error leaves the item ready for another try.
			if(airplane.pendingUpgrade) { airplane.pendingUpgrade = false; RepositionAll(); }
		}
	}
	
	/// <summary>
	/// Same request and reply layout as the airplane upgrade, posting the tank id, and updating the
	/// tank characteristic table instead.
	/// </summary>
	IEnumerator serverBuyTankCharacteristic() {
		WWWForm form = new WWWForm();
		form.AddField("version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idtanks", tank.idtanks);
		form.AddField("characteristic", confirmCharacteristic);
		using(WWW serverWWW = new WWW(SmartFoxManager.parentUrl+"/server/buytankcharacteristic.php", form)) {
			yield return serverWWW;
			if(string.IsNullOrEmpty(serverWWW.error)) {
				string content = serverWWW.text.Trim();
				if(!string.IsNullOrEmpty(content)) {
					string[] stats = content.Split(new char[] { ',' });
					int i = 0;
					if(stats[i++] != "error") {
						int idtanks = int.Parse(stats[i++]);
						string charac = stats[i++];
						int newValue = int.Parse(stats[i++]);
						int savings = int.Parse(stats[i++]);
						SmartFoxManager.Instance.savings = savings;
						SmartFoxManager.tankCharacteristics.GetSFSObject(SmartFoxManager.findTankIndex(idtanks)).PutInt(charac,newValue);
						tank.UpdateCharacteristics();
						RepositionAll();
					}
				}
			} else {
				Debug.LogError("Error purchasing characteristic:" + serverWWW.error);
			}
			// Clears a pending flag left by a refusal or an error so the tank can be upgraded
			// again.
			if(tank.pendingUpgrade) { tank.pendingUpgrade = false; RepositionAll(); }
		}
	}
	
	/// <summary>
	/// Same request and reply layout as the airplane upgrade, posting the pilot id, and updating
	/// the pilot characteristic table instead.
	/// </summary>
	IEnumerator serverBuyPilotCharacteristic() {
		Debug.LogError("buy pilot characteristic:"+confirmCharacteristic);
		WWWForm form = new WWWForm();
		form.AddField("version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idpilots", pilot.idpilots);
		form.AddField("characteristic", confirmCharacteristic);
		using(WWW serverWWW = new WWW(SmartFoxManager.parentUrl+"/server/buypilotcharacteristic.php", form)) {
			yield return serverWWW;
			Debug.LogError("serverBuyPilotCharacteristic");
			if(string.IsNullOrEmpty(serverWWW.error)) {
				string content = serverWWW.text.Trim();
				Debug.LogError("serverBuyPilotCharacteristic:"+content);
				if(!string.IsNullOrEmpty(content)) {
					string[] stats = content.Split(new char[] { ',' });
					int i = 0;
					if(stats[i++] != "error") {
						int idpilots = int.Parse(stats[i++]);
						string charac = stats[i++];
						int newValue = int.Parse(stats[i++]);
						int savings = int.Parse(stats[i++]);
						SmartFoxManager.Instance.savings = savings;
						SmartFoxManager.pilotCharacteristics.GetSFSObject(SmartFoxManager.findPilotIndex(idpilots)).PutInt(charac,newValue);
						pilot.UpdateCharacteristics();
						RepositionAll();
					}
				}
			} else {
				Debug.LogError("Error purchasing characteristic:" + serverWWW.error);
			}
			// Clears a pending flag left by a refusal or an error so the pilot can be upgraded
			// again.
			if(pilot.pendingUpgrade) { pilot.pendingUpgrade = false; RepositionAll(); }
		}
	}
	
	/// <summary>
	/// Buying is quoted at the full price. Accepting marks the item pendingPurchase before the
	/// request starts, so RepositionAll hides the buy and continue buttons until it ends. A tank
	/// purchase is first redirected to the parachute while the pilot has none; the pilot view has
	/// nothing to buy here.
	/// </summary>
	public void BuyAirplane() {
		Debug.LogError("buy airplane called");
		if(displayingType == DisplayType.Airplane) {
			alert.ShowAlert(true, LanguageScript.Instance.getLanguage("ItWillCost") + " " + airplane.price + LanguageScript.Instance.getLanguage("Proceed"));
			alert.accepted += () => {
				airplane.pendingPurchase = true;
				StartCoroutine(serverBuyAirplane());
			};
		} else if(displayingType == DisplayType.Tank) {
			if(pilot.parachute == 0) {
				alert.ShowAlert(true, LanguageScript.Instance.getLanguage("BeforeTank"));
				alert.accepted += () => {
					buyParachute();
				};
			} else {
				alert.ShowAlert(true, LanguageScript.Instance.getLanguage("ItWillCost") + " " + tank.price + LanguageScript.Instance.getLanguage("Proceed"));
				alert.accepted += () => {
					tank.pendingPurchase = true;
					StartCoroutine(serverBuyTank());
				};
			}
		} else if(displayingType == DisplayType.Pilot) {
		}
	}
	
	/// <summary>
	/// Posts the airplane id with the login fields. A reply whose first field is not "error"
	/// carries the airplane id and the new savings, e.g. "x,7,9000"; the airplane's slot in
	/// airplaneBought is set to 1 before the airplane reloads its values.
	/// </summary>
	IEnumerator serverBuyAirplane() {
		WWWForm form = new WWWForm();
		form.AddField("version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idaviones", airplane.idaviones);

		using(WWW serverWWW = new WWW(SmartFoxManager.parentUrl + "/server/buyairplane.php", form)) {
			yield return serverWWW;
			if(string.IsNullOrEmpty(serverWWW.error)) {
				string content = serverWWW.text.Trim();
				if(!string.IsNullOrEmpty(content)) {
					string[] stats = content.Split(new char[] { ',' });
					int i = 0;
					if(stats[i++] != "error") {
						int idaviones = int.Parse(stats[i++]);
						int savings = int.Parse(stats[i++]);
						SmartFoxManager.Instance.savings = savings;
						SmartFoxManager.airplaneBought[SmartFoxManager.findAirplaneIndex(idaviones)] = 1;
						airplane.UpdateCharacteristics();
						RepositionAll();
					}
				}
			}
			else {
				Debug.LogError("Error purchasing characteristic:" + serverWWW.error);
			}
			// Runs on success and on failure, so a refused or failed purchase leaves the buy
			// button available again after RepositionAll.
			if(airplane.pendingPurchase) { airplane.pendingPurchase = false; RepositionAll(); }
		}
	}
	
	/// <summary>
	/// Same as serverBuyAirplane with the tank id, the tank endpoint and tankBought.
	/// </summary>
	IEnumerator serverBuyTank() {
		WWWForm form = new WWWForm();
		form.AddField("version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idtanks", tank.idtanks);

		using(WWW serverWWW = new WWW(SmartFoxManager.parentUrl + "/server/buytank.php", form)) {
			yield return serverWWW;
			if(string.IsNullOrEmpty(serverWWW.error)) {
				string content = serverWWW.text.Trim();
				if(!string.IsNullOrEmpty(content)) {
					string[] stats = content.Split(new char[] { ',' });
					int i = 0;
					if(stats[i++] != "error") {
						int idtanks = int.Parse(stats[i++]);
						int savings = int.Parse(stats[i++]);
						SmartFoxManager.Instance.savings = savings;
						SmartFoxManager.tankBought[SmartFoxManager.findTankIndex(idtanks)] = 1;
						tank.UpdateCharacteristics();
						RepositionAll();
					}
				}
			} else {
				Debug.LogError("Error purchasing characteristic:" + serverWWW.error);
			}
			if(tank.pendingPurchase) { tank.pendingPurchase = false; RepositionAll(); }
		}
	}

	/// <summary>
	/// Redraws the bars for the current view, then decides which of the continue, buy, locked and
	/// purchase controls show. Online the airplane cases are: owned, so continue; pending, so wait
	/// until airplaneBought for its index is no longer -1; rank-locked, so the locked label plus a
	/// red price when unaffordable; affordable, so the buy button; otherwise only a red price.
	/// </summary>
	public void RepositionAll() {
		if(displayingType == DisplayType.Airplane) {
			speed.setBars(airplane.speed, airplane.maxSpeed);
			man.setBars(airplane.agilidad, airplane.maxAgilidad);
			arm.setBars(airplane.armament, airplane.maxArmament);
			bomb.setBars(airplane.bomb, airplane.maxBomb);
			fuel.setBars(airplane.fuel, airplane.maxFuel);
			unlockGameButton.gameObject.SetActive(false);
			buyAirplaneButton.gameObject.SetActive(false);
			if(!singlePlayer) {
				purchaseButton.gameObject.SetActive(SmartFoxManager.allowPurchases);
				if(airplane.bought) {
					if(lockedLabel.active){
						lockedLabel.SetActive(false);
					}
					continueButton.gameObject.SetActive(true);
				} else if(airplane.pendingPurchase) {
					continueButton.gameObject.SetActive(false);
					buyAirplaneButton.gameObject.SetActive(false);
					// -1 in airplaneBought means not owned, so any other value completes the
					// pending purchase here even when no server reply has come back through this
					// menu.
					if(SmartFoxManager.airplaneBought[airplane.index] != -1) {
						airplane.pendingPurchase = false;
						airplane.bought = true;
						pricelb.Text = LanguageScript.Instance.getLanguage("InHangar");
						youhavelb.Text = SmartFoxManager.Instance.savings.ToString("#,0");
						continueButton.gameObject.SetActive(true);
					}
				} else {
					if(airplane.minRank > SmartFoxManager.Instance.rankId) {
						if(!lockedLabel.active){
							lockedLabel.SetActive(true);
						}
						// The colour is assigned only when it differs, so repeated redraws leave
						// the label alone.
						if(airplane.price > SmartFoxManager.Instance.savings && pricelb.Color != requiredColor) {
							pricelb.Color = requiredColor;
						}
					} else {
						if(airplane.price <= SmartFoxManager.Instance.savings) {
							if(lockedLabel.active){
								lockedLabel.SetActive(false);
							}
							continueButton.gameObject.SetActive(false);
							buyAirplaneButton.gameObject.SetActive(true);
							buyAirplaneButton.Text = LanguageScript.Instance.getLanguage("BuyAirplane");
						} else {
							if(airplane.price > SmartFoxManager.Instance.savings && pricelb.Color != requiredColor) {
								pricelb.Color = requiredColor;
							}
						}
					}
				}
			} else {
				// Single player never offers buying: index 0 can continue, index 1 shows the
				// locked label and keeps continue hidden as SelectPlane left it.
				buyAirplaneButton.gameObject.SetActive(false);
				if(resourceIndex != 1) {
					if(lockedLabel.active){
						lockedLabel.SetActive(false);
					}
					continueButton.gameObject.SetActive(true);
					unlockGameButton.gameObject.SetActive(false);
				} else {
					if(!lockedLabel.active){
						lockedLabel.SetActive(true);
					}
				}
			}
		} else if(displayingType == DisplayType.Tank) {
			tankSpeed.setBars(tank.speed, tank.maxSpeed);
			tankMan.setBars(tank.agilidad, tank.maxAgilidad);
			tankDistance.setBars(tank.distance, tank.maxDistance);
			tankDamage.setBars(tank.damage, tank.maxDamage);
			tankReload.setBars(tank.reload, tank.maxReload);
			tankFuel.setBars(tank.fuel, tank.maxFuel);
			unlockGameButton.gameObject.SetActive(false);
			buyAirplaneButton.gameObject.SetActive(false);
			purchaseButton.gameObject.SetActive(SmartFoxManager.allowPurchases);
			if(tank.bought) {
				if(lockedLabel.active){
					lockedLabel.SetActive(false);
				}
				// Continuing from the tank view also requires an owned airplane, because
				// continuing sends the airplane choice.
				if(airplane.bought) {
					continueButton.gameObject.SetActive(true);
				} else {
					continueButton.gameObject.SetActive(false);
				}
			} else if(tank.pendingPurchase) {
				continueButton.gameObject.SetActive(false);
				buyAirplaneButton.gameObject.SetActive(false);
				if(SmartFoxManager.tankBought[tank.index] != -1) {
					tank.pendingPurchase = false;
					tank.bought = true;
					pricelb.Text = LanguageScript.Instance.getLanguage("InHangar");
					youhavelb.Text = SmartFoxManager.Instance.savings.ToString("#,0");
					if(airplane.bought) {
						continueButton.gameObject.SetActive(true);
					} else {
						continueButton.gameObject.SetActive(false);
					}
				}
			} else {
				if(tank.minRank > SmartFoxManager.Instance.rankId) {
					if(!lockedLabel.active){
						lockedLabel.SetActive(true);
					}
					if(tank.price > SmartFoxManager.Instance.savings && pricelb.Color != requiredColor) {
						pricelb.Color = requiredColor;
					}
				} else {
					if(tank.price <= SmartFoxManager.Instance.savings) {
						if(lockedLabel.active){
							lockedLabel.SetActive(false);
						}
						continueButton.gameObject.SetActive(false);
						buyAirplaneButton.gameObject.SetActive(true);
						buyAirplaneButton.Text = LanguageScript.Instance.getLanguage("BuyTank");
					} else {
						if(tank.price > SmartFoxManager.Instance.savings && pricelb.Color != requiredColor) {
							pricelb.Color = requiredColor;
						}
					}
				}
			}
		} else if(displayingType == DisplayType.Pilot) {
			// The pilot rows unlock in order: the weapon row appears only once parachute is above
			// 0, and the armament row only once weapon is above 0. For example parachute 1 and
			// weapon 0 shows the parachute and weapon rows and hides armament.
			pilotParachute.setBars(pilot.parachute, pilot.maxParachute);
			if(pilot.parachute == 0) {
				pilotWeapon.transform.parent.gameObject.SetActive(false);
				pilotArmament.transform.parent.gameObject.SetActive(false);
			} else {
				pilotWeapon.transform.parent.gameObject.SetActive(true);
				pilotWeapon.setBars(pilot.weapon, pilot.maxWeapon);
				if(pilot.weapon == 0) {
					pilotArmament.transform.parent.gameObject.SetActive(false);
				} else {
					pilotArmament.transform.parent.gameObject.SetActive(true);
					pilotArmament.setBars(pilot.armament, pilot.maxArmament);
				}
			}
			unlockGameButton.gameObject.SetActive(false);
			buyAirplaneButton.gameObject.SetActive(false);
			purchaseButton.gameObject.SetActive(SmartFoxManager.allowPurchases);
			if(lockedLabel.active){
				lockedLabel.SetActive(false);
			}
			if(airplane.bought) {
				continueButton.gameObject.SetActive(true);
			} else {
				continueButton.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// List.Remove drops the first match and ignores buttons that are not in the list, so removing
	/// a group that is not shown changes nothing.
	/// </summary>
	private void RemoveButtons(AutoSpriteControlBase[] buttons) {
		foreach (AutoSpriteControlBase button in buttons) {
			myButtons.Remove(button);
		}
	}
	
	private void AddButtonsAt(AutoSpriteControlBase insertionButton, AutoSpriteControlBase[] buttons) {
		RemoveButtons(buttons);
		myButtons.InsertRange(myButtons.IndexOf(insertionButton) + 1, buttons);
	}
	
	/// <summary>
	/// True when either the 2D selection camera is enabled or the headset camera object is active.
	/// </summary>
	public bool cameraActive(){
		return cameraSelectPlane.enabled || GameManager.Instance().ovrCamera.gameObject.activeSelf;
	}

	/// <summary>
	/// Reads menu input each GUI event and draws nothing. Reading alert here creates the alert on
	/// the first pass, and an open alert blocks all input. The back action leaves to the server
	/// list; left and right browse paints when the paint panel is open and items otherwise; up and
	/// down move the focus; select advances an open tutorial or taps the focused control.
	/// </summary>
	public void OnGUI() {
		if(terrain == null || airplane == null || !doneEnabled || !cameraActive() || alert.Visible) {
			return;
		}
		if(InputManager.IsOnGUIBackPressed()){
			GoBackToServerList();
			return;
		}
		if(InputManager.canHaveHardwareJoystick){//not mobile / oculus generic type
			if(InputManager.leftPressed()){
				if(airplaneTopRightPaintPanel.activeSelf){
					PrevPaintButton();
				}else if((displayingType == DisplayType.Tank ? resourceTankIndex : resourceIndex) >= 1){
					PrevButton();	
				}
				SelectButton();
			}else if(InputManager.rightPressed()){
				if(airplaneTopRightPaintPanel.activeSelf){
					NextPaintButton();
				}else if(right.gameObject.activeSelf){
					NextButton();
				}
				SelectButton();
			}else if(InputManager.upPressed() || InputManager.leftAirplaneMenuPressed()){
				// The wrapped tabIndex skips inactive controls: with 4 buttons at index 0, up
				// gives 3, and if button 3 is inactive it moves on to 2.
				tabIndex--;
				while(!myButtons[tabIndex].gameObject.activeSelf){
					tabIndex--;
				}
				SelectButton();
			}else if(InputManager.downPressed() || InputManager.rightAirplaneMenuPressed()){
				tabIndex++;
				while(!myButtons[tabIndex].gameObject.activeSelf){
					tabIndex++;
				}
				SelectButton();
			}else if(InputManager.selectOnGUIPressed()){
				if(tutorial1.gameObject.activeSelf) {
					tutorial1.NextPressed();
					return;
				}
				if(tutorial2.gameObject.activeSelf) {
					tutorial2.NextPressed();
					return;
				}
				if(tutorial3.gameObject.activeSelf) {
					tutorial3.NextPressed();
					return;
				}
				// A synthetic tap is sent to the focused control, so a joystick or keyboard select
				// runs the same handler as a touch.
				POINTER_INFO pInput = new POINTER_INFO();
				pInput.isTap = true;
				pInput.evt = POINTER_INFO.INPUT_EVENT.TAP;
				myButtons[tabIndex].OnInput(ref pInput);
			}
		}
	}

	/// <summary>
	/// Sends the "airplane" extension request with "o" set to the airplane id and "t" to the paint
	/// id, both as strings, after replacing a paint that is not owned with paint 0. The choice is
	/// also stored in SmartFoxManager's static fields. When not connected, it starts a connection
	/// instead.
	/// </summary>
	public void SendNetworkConnection() {
		if(SmartFoxManager.IsConnected()) {
			ISFSObject airplaneObject = new SFSObject();
			airplaneObject.PutUtfString("o", "" + airplane.idaviones);
			if(!paintInfo.bought){
				PlayerPrefs.SetInt("resourcePaintIndex"+airplane.idaviones, 0);
				PlayerPrefs.Save();
				resourcePaintIndex = 0;
				paintInfo = airplane.paints[resourcePaintIndex];
			}
			airplaneObject.PutUtfString("t", "" + paintInfo.idPaint);
			SmartFoxManager.airplaneIndex = (AirplaneType)airplane.idaviones;
			SmartFoxManager.paintId = paintInfo.idPaint;
			SmartFoxManager.Connection.Send(new ExtensionRequest("airplane", airplaneObject));
			SmartFoxManager.Log("sending network connection resource:" + resourceIndex + " id:" + airplane.idaviones + " texture:" + paintInfo.idPaint);
		} else {
			connectMe();
		}
	}
	
	/// <summary>
	/// On a null result from SmartFoxManager the listeners are attached again to the current
	/// connection object; the result is returned to the caller unchanged.
	/// </summary>
	public string connectMe() {
		SmartFoxManager.Log("AirplaneSelectionMenu.cs ConnectMe()");
		string result = SmartFoxManager.Instance.connectMe();
		if(result == null) {
			SmartFoxManager.Log("connectme result null");
			UnregisterSFSSceneCallbacks();
			RegisterSFSSceneCallbacks();
		}
		return result;
	}

	/// <summary>
	/// Resets the game-mode fields in SmartFoxManager to their defaults, then sends the "team"
	/// request with "a" for the friend side and "b" for the enemy side; the "team" reply in
	/// OnExtensionResponse then sends the airplane choice.
	/// </summary>
	public void RequestRoom() {
		SmartFoxManager.Log("AirplaneSelectionMenu Requesting to join room");
		UnregisterSFSSceneCallbacks();
		RegisterSFSSceneCallbacks();
		SmartFoxManager.zepBegins = -1;
		SmartFoxManager.carrierBegins = -1;
		SmartFoxManager.bombCarriers = false;
		SmartFoxManager.allVsAll = false;
		SmartFoxManager.flagBegins = -1;
		SmartFoxManager.hangarsEnabled = true;
		ISFSObject config = new SFSObject();
		config.PutUtfString("o", isFriend?"a":"b");
		SmartFoxManager.Connection.Send(new ExtensionRequest("team", config));
	}
	
	/// <summary>
	/// Set on entry and cleared before returning, so it only blocks a call made while this method
	/// is still running.
	/// </summary>
	bool pressedContinue = false;
	public void ContinueButtonPressed(){
		if(pressedContinue)
			return;
		pressedContinue=true;
		if(!singlePlayer){
			if(airplane.bought){
				hideMe();
				// The network send runs 0.1 seconds later through Invoke, after hideMe has already
				// torn down the scene.
				Invoke("SendNetworkConnection",0.1f);
			}else{
				alert.ShowAlert(false, LanguageScript.Instance.getLanguage("NotAllowedPlane"));
			}
		}else{
			hideMe();
			// Index 0 selects the player's own airplane and any other index the captured one.
			GameManager.Instance().mmanager.LoadSinglePlayerMissionWithSelectedPlane(resourceIndex==0);
		}
		pressedContinue=false;
		SmartFoxManager.Log("saliendo continuepress");
	}

	/// <summary>
	/// Same disconnect sequence as BuyPointsButton, leading to the invite or purchase panel.
	/// </summary>
	public void UnlockLevelOne() {
		SmartFoxManager.Log("unlock level pressed");
		if(SmartFoxManager.IsConnected()) {
			UnregisterSFSSceneCallbacks();
			SmartFoxManager.Instance.Disconnect();
		}
		GameManager.Instance().DisplayPanelInMenu("InviteOrPurchase");
	}

	/// <summary>
	/// Dispatches queued SmartFox events from this call, so the listeners below run on Unity's main
	/// thread during FixedUpdate.
	/// </summary>
	private void FixedUpdate() {
		CheckEveryplayButtons();
		if(SmartFoxManager.IsInitialized() && SmartFoxManager.Connection != null) {
			SmartFoxManager.Connection.ProcessEvents();
		}
	}
	
	/// <summary>
	/// Disconnects when connected, restores the cameras in headset mode, and returns to the main
	/// menu panel.
	/// </summary>
	public void GoBackToServerList() {
		SmartFoxManager.Log("gobacktoserverlist");
		if(SmartFoxManager.IsConnected()) {
			SmartFoxManager.Log("was connected");
			UnregisterSFSSceneCallbacks();
			SmartFoxManager.Instance.Disconnect();
		}
		if(InputManager.isOculus){
			GameManager.Instance().InitCameras();
		}
		GameManager.Instance().DisplayPanelInMenu("Menu");
	}
	
	/// <summary>
	/// Removes the listeners so the connection does not call back into a destroyed menu.
	/// </summary>
	public void OnDestroy() {
		UnregisterSFSSceneCallbacks();
	}

	/// <summary>
	/// Dispatches server extension replies by the "cmd" parameter: "team" stores the team data and
	/// sends the airplane choice, "bought" and "boughtCharacteristic" update savings and the
	/// SmartFoxManager tables, "boughtPoints" lowers boughtPoints, and "reg" stores registration
	/// values in PlayerPrefs.
	/// </summary>
	public void OnExtensionResponse(BaseEvent evt) {
		SmartFoxManager.Log("airplaneselectionmenu extension response:");
		string cmd = (string)evt.Params["cmd"];
		SmartFoxManager.Log("airplaneselectionmenu extension response cmd:"+cmd);
		ISFSObject dataObj = (SFSObject)evt.Params["params"];
		if(cmd == "team") {
			SmartFoxManager.Instance.ReadTeam(dataObj);
			SmartFoxManager.Log("activateteam");
			SendNetworkConnection();
			SmartFoxManager.Log("out activateteam");
		} else if(cmd == "bought") {
			if(dataObj.ContainsKey("idaviones")) {
				// The airplane id is mapped to its table slot, the full price is taken from
				// savings, and the slot is marked owned with 1.
				SmartFoxManager.Instance.savings = SmartFoxManager.Instance.savings - SmartFoxManager.airplanePrices[SmartFoxManager.findAirplaneIndex(dataObj.GetInt("idaviones"))];
				SmartFoxManager.airplaneBought[SmartFoxManager.findAirplaneIndex(dataObj.GetInt("idaviones"))] = 1;
			}
		} else if(cmd == "boughtCharacteristic") {
			if(dataObj.ContainsKey("idaviones")) {
				// The server upgrade message takes half the airplane price off savings, as the
				// screen quotes it.
				SmartFoxManager.Instance.savings = SmartFoxManager.Instance.savings - SmartFoxManager.airplanePrices[SmartFoxManager.findAirplaneIndex(dataObj.GetInt("idaviones"))]/2;
				SmartFoxManager.airplaneCharacteristics.GetSFSObject(
					SmartFoxManager.findAirplaneIndex(dataObj.GetInt("idaviones"))
				).PutInt(dataObj.GetUtfString("characteristic"),dataObj.GetInt("value"));
				airplane.UpdateCharacteristics();
			}
		} else if(cmd == "boughtPoints") {
			if(dataObj.ContainsKey("points")) {
				// boughtPoints is lowered by the points in the message, e.g. 500 bought points and
				// a message of 200 leave 300.
				SmartFoxManager.Instance.boughtPoints = SmartFoxManager.Instance.boughtPoints - dataObj.GetInt("points");
			}
		} else if(cmd == "reg") {
			Debug.Log("recibi reg");
			if(!SmartFoxManager.amazon) {
				PlayerPrefs.SetString("dogfightregistration", "yes");
			}
			// The subscription name from the message becomes a PlayerPrefs key holding the
			// message's value.
			if(dataObj.ContainsKey("subscription")) {
				PlayerPrefs.SetString(dataObj.GetUtfString("subscription"), dataObj.GetUtfString("value"));
			}
			PlayerPrefs.Save();
		}
		SmartFoxManager.Log("done with extension response");
	}

	/// <summary>
	/// Does nothing when there is no connection object; otherwise it detaches all five handlers
	/// this menu attaches.
	/// </summary>
	private void UnregisterSFSSceneCallbacks() {
		SmartFoxManager.Log("airplaneselectionmenu: unregistering");
		SmartFox smartFox = SmartFoxManager.Connection;
		if(smartFox != null) {
			smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
			smartFox.RemoveEventListener(SFSEvent.LOGOUT, OnLogout);
			smartFox.RemoveEventListener(SFSEvent.CONNECTION, OnConnection);
			smartFox.RemoveEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
			smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
		}
	}
	
	/// <summary>
	/// Detaching first means repeated calls leave each handler attached once.
	/// </summary>
	private void RegisterSFSSceneCallbacks() {
		UnregisterSFSSceneCallbacks();
		SmartFoxManager.Log("airplaneselectionmenu: registering");
		SmartFox smartFox = SmartFoxManager.Connection;
		if(smartFox != null) {
			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
			smartFox.AddEventListener(SFSEvent.LOGOUT, OnLogout);
			smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
			smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
			smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
		}
	}
	
	private void OnLogout(BaseEvent evt) {
		SmartFoxManager.Log("Log out");
		UnregisterSFSSceneCallbacks();
	}
	
	/// <summary>
	/// A successful connection only logs. A failure disconnects, deletes the saved "serverip"
	/// preference and returns to the main menu panel.
	/// </summary>
	public void OnConnection(BaseEvent evt) { 
		bool success = (bool)evt.Params["success"];
		string error = null;
		if(evt.Params.Contains("errorMessage")) {
			error = (string)evt.Params["errorMessage"];
		}
		SmartFoxManager.Log("airplaneselectionmenu.cs: On Connection callback got success: " + success +" (error : <" + error + ">)");
		if(success) {
			SmartFoxManager.Log("airplaneselectionmenu Connected");
			return;
		} else {
			SmartFoxManager.Log("airplaneselectionmenu error connecting:"+error);
			UnregisterSFSSceneCallbacks();
			SmartFoxManager.Connection.Disconnect();
			SmartFoxManager.Log("airplaneselectionmenu Connection Error: "+error);
			if(PlayerPrefs.HasKey("serverip")) {
				PlayerPrefs.DeleteKey("serverip");
			}
			PlayerPrefs.Save();
			GameManager.Instance().DisplayPanelInMenu("Menu");
		}
	}
	
	/// <summary>
	/// Returns to the main menu only while terrain is null, which is the case after hideMe.
	/// </summary>
	private void OnConnectionLost(BaseEvent evt) {
		UnregisterSFSSceneCallbacks();
		if(terrain == null) // checks if it is in the airplaneselectionmenu
			GameManager.Instance().DisplayPanelInMenu("Menu");
	}
	
	/// <summary>
	/// Joining a game room hands over to multiplayer. Joining any other room is treated as the
	/// lobby: the password preference is stored or blanked according to savePassword, and the team
	/// request is sent.
	/// </summary>
	public void OnJoinRoom(BaseEvent evt) {
		Room room = (Room)evt.Params["room"];
		if(room.IsGame) {
			SmartFoxManager.Log("Joining game room " + room.Name);
			UnregisterSFSSceneCallbacks();
			ActivateMultiplayer();
			return;
		}
		
		//Checa si es necesario salvar el password, o si no guardar un password en blanco
		if(SmartFoxManager.Instance.savePassword) {
			PlayerPrefs.SetString("password", SmartFoxManager.Instance.password);
		} else {
			PlayerPrefs.SetString("password", string.Empty);
			SmartFoxManager.Instance.password = string.Empty;
		}
		SmartFoxManager.SetBool("savePassword", SmartFoxManager.Instance.savePassword);
		SmartFoxManager.Log("AirplaneSelectionMenu Not game, Joining Lobby " + room.Name);
		RequestRoom();
		return;
	}
	
	/// <summary>
	/// Detaches the listeners, stops the menu music and starts the mission manager's multiplayer
	/// intro.
	/// </summary>
	private void ActivateMultiplayer() {
		SmartFoxManager.Log("activatemultiplayer");
		UnregisterSFSSceneCallbacks();
		GameManager.Instance().StopMusic();
		GameManager.Instance().mmanager.gameObject.SetActive(true);
		GameManager.Instance().mmanager.missionIntro.SetActive(true);
		GameManager.Instance().mmanager.Multiplayer();
	}

	/// <summary>
	/// Remembers the current paint in originalPaint for CancelPaint, hides the airplane arrows,
	/// replaces the category buttons in the focus list with the painting buttons and shows the
	/// selected paint.
	/// </summary>
	public void DisplayPaint() {
		originalPaint = resourcePaintIndex;
		GameManager.Instance().PlayClick();
		airplaneTopRightPanel.SetActive(false);
		airplaneTopRightPaintPanel.SetActive(true);
		left.gameObject.SetActive(false);
		right.gameObject.SetActive(false);
		RemoveButtons(tankButtons);
		RemoveButtons(parachuterButtons);
		RemoveButtons(airplaneButtons);
		AddButtonsAt(insertionButton,paintingButtons);
		SelectPaint();
	}
	private int originalPaint;
	/// <summary>
	/// Restores and saves the paint that was selected when the panel opened, reapplies its texture,
	/// closes the paint panel and restores the airplane arrows and continue button.
	/// </summary>
	public void CancelPaint() {
		GameManager.Instance().PlayClick();
		resourcePaintIndex = originalPaint;
		PlayerPrefs.SetInt("resourcePaintIndex"+airplane.idaviones, resourcePaintIndex);
		PlayerPrefs.Save();
		paintInfo = airplane.paints[resourcePaintIndex];
		ChangeTexture(paintInfo.idPaint);
		airplaneTopRightPanel.SetActive(true);
		airplaneTopRightPaintPanel.SetActive(false);
		leftPaint.gameObject.SetActive(false);
		rightPaint.gameObject.SetActive(false);
		ShowArrows();
		if(airplane.bought)
			continueButton.gameObject.SetActive(true);
		else
			continueButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// The button is hidden at once so a second press cannot start another request; an owned paint
	/// is saved and applied, and the panel closes.
	/// </summary>
	public void BuyPaint() {
		GameManager.Instance().PlayClick();
		buyPaintButton.gameObject.SetActive(false);
		if(!paintInfo.bought){
			StartCoroutine(serverBuyAirplanePaint());
		}else{
			PlayerPrefs.SetInt("resourcePaintIndex"+airplane.idaviones, resourcePaintIndex);
			PlayerPrefs.Save();
			paintInfo = airplane.paints[resourcePaintIndex];
			ChangeTexture(paintInfo.idPaint);
			airplaneTopRightPanel.SetActive(true);
			airplaneTopRightPaintPanel.SetActive(false);
			leftPaint.gameObject.SetActive(false);
			rightPaint.gameObject.SetActive(false);
			ShowArrows();
			if(airplane.bought)
				continueButton.gameObject.SetActive(true);
			else
				continueButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Posts the airplane id and paint id with the login fields. A reply whose first field is not
	/// "error" carries the paint id, the airplane id and the new savings; every catalogue entry
	/// with that paint id, on either side, is marked owned. The button comes back as "Select" only
	/// when the paint on screen is the one bought, and any failure shows it again for another try.
	/// </summary>
	IEnumerator serverBuyAirplanePaint() {
		Debug.LogError("buying airplane paint:"+paintInfo.idPaint);
		WWWForm form = new WWWForm();
		form.AddField("version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idaviones", airplane.idaviones);
		form.AddField("idpaint", paintInfo.idPaint);
		
		using(WWW serverWWW = new WWW(SmartFoxManager.parentUrl + "/server/buyplanepaint.php", form)) {
			yield return serverWWW;
			Debug.LogError("received from server");
			if(string.IsNullOrEmpty(serverWWW.error)) {
				string content = serverWWW.text.Trim();
				Debug.LogError("content:"+content);
				if(!string.IsNullOrEmpty(content)) {
					string[] stats = content.Split(new char[] { ',' });
					int i = 0;
					if(stats[i++] != "error") {
						int idpaint = int.Parse(stats[i++]);
						int idaviones = int.Parse(stats[i++]);
						int savings = int.Parse(stats[i++]);

						SmartFoxManager.Instance.savings = savings;
						foreach(AirplaneInfo air in airplaneFriends){
							foreach(PaintInfo p in air.paints){
								if(p.idPaint == idpaint){
									p.bought = true;
								}
							}
						}
						foreach(AirplaneInfo air in airplaneEnemies){
							foreach(PaintInfo p in air.paints){
								if(p.idPaint == idpaint){
									p.bought = true;
								}
							}
						}
						if(idpaint == paintInfo.idPaint){
							buyPaintButton.gameObject.SetActive(true);
							buyPaintButton.Text = LanguageScript.Instance.getLanguage("Select");
						}
					} else {
						buyPaintButton.gameObject.SetActive(true);
					}
				} else {
					buyPaintButton.gameObject.SetActive(true);
				}
			} else {
				buyPaintButton.gameObject.SetActive(true);
				Debug.LogError("Error purchasing characteristic:" + serverWWW.error);
			}
		}
	}

	/// <summary>
	/// Active only with projector shadows: points the CharacterShadow on lightSource at the current
	/// model and enables it.
	/// </summary>
	private void ActivateShadow(){
		if(QualityManager.Instance.qualityLevel.shadows == QualityManager.ShadowType.Projector) {
			if(displayingObject == null) {
				return;
			}
			if(lightSource != null) {
				CharacterShadow cShadow = lightSource.GetComponent<CharacterShadow>();
				if(cShadow != null) {
					cShadow.target = displayingObject;
					cShadow.enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Holds the pilot's parachute, weapon and armament levels copied from
	/// SmartFoxManager.pilotCharacteristics. In single player, or with id 0, nothing is read, so
	/// the levels stay 0, the name stays unset and the price stays at its default 1000.
	/// </summary>
	public class PilotInfo{
		private AirplaneSelectionMenu menu;
		public int indexArray;
		public ISFSObject characteristics;
		public string name;
		public int parachute, maxParachute;
		public int weapon, maxWeapon;
		public int armament, maxArmament;
		public int index;
		public bool pendingUpgrade;
		public int price = 1000;
		public int idpilots;
		public PilotInfo(AirplaneSelectionMenu menu, int indexArray, int idpilots, string name){
			this.menu = menu;
			this.indexArray = indexArray;
			this.idpilots = idpilots;
			if(!this.menu.singlePlayer && idpilots != 0) {
				int index = SmartFoxManager.findPilotIndex(idpilots);
				this.index = index;
				UpdateCharacteristics();
				// The id is replaced by the one stored in the server row found through
				// findPilotIndex.
				this.idpilots = characteristics.GetInt("idpilots");
				this.name = name;
			}
		}

		/// <summary>
		/// Rereads the row for this pilot, clears pendingUpgrade and refreshes the menu's savings
		/// label; it does nothing in single player or with id 0.
		/// </summary>
		public void UpdateCharacteristics() {
			if(!this.menu.singlePlayer && idpilots != 0) {
				pendingUpgrade = false;
				characteristics = SmartFoxManager.pilotCharacteristics.GetSFSObject(index);
				parachute = characteristics.GetInt("parachute");
				maxParachute = characteristics.GetInt("maxparachute");
				weapon = characteristics.GetInt("weapon");
				maxWeapon = characteristics.GetInt("maxweapon");
				armament = characteristics.GetInt("arm");
				maxArmament = characteristics.GetInt("maxarm");
				this.menu.youhavelb.Text = SmartFoxManager.Instance.savings.ToString("#,0");
			}
		}
	}
	
	/// <summary>
	/// Holds one tank's levels, price and minimum rank copied from
	/// SmartFoxManager.tankCharacteristics; in single player, or with id 0, nothing is read and
	/// every value stays at its default.
	/// </summary>
	public class TankInfo {
		private AirplaneSelectionMenu menu;
		public int indexArray;
		public ISFSObject characteristics;
		public int minRank;
		public string name;
		public int speed, maxSpeed;
		public int agilidad, maxAgilidad;
		public int damage, maxDamage;
		public int distance, maxDistance;
		public int reload, maxReload;
		public int fuel, maxFuel;
		public string type;
		public int price;
		public int index;
		public bool bought;
		public bool pendingPurchase;
		public bool pendingUpgrade;
		public int idtanks;

		public TankInfo(AirplaneSelectionMenu menu, int indexArray, int idtanks, string name, string type) {
			this.menu = menu;
			this.indexArray = indexArray;
			this.idtanks = idtanks;
			if(!this.menu.singlePlayer && idtanks != 0) {
				int index = SmartFoxManager.findTankIndex(idtanks);
				this.index = index;
				UpdateCharacteristics();
				SmartFoxManager.Log("idtanks");
				this.idtanks = characteristics.GetInt("idtanks");
				this.minRank = characteristics.GetInt("minRankId");
				this.price = characteristics.GetInt("price");
				SmartFoxManager.Log("listo");
				this.name = name;
				this.type = type;
			}
		}

		/// <summary>
		/// Rereads the row for this tank, clears pendingUpgrade, sets bought when tankBought for
		/// the row is not -1 and refreshes the menu's savings label.
		/// </summary>
		public void UpdateCharacteristics() {
			if(!this.menu.singlePlayer && idtanks != 0) {
				pendingUpgrade = false;
				characteristics = SmartFoxManager.tankCharacteristics.GetSFSObject(index);
				SmartFoxManager.Log("speed");
				speed = characteristics.GetInt("speed");
				maxSpeed = characteristics.GetInt("maxspeed");
				agilidad = characteristics.GetInt("man");
				maxAgilidad = characteristics.GetInt("maxman");
				damage = characteristics.GetInt("damage");
				maxDamage = characteristics.GetInt("maxdamage");
				distance = characteristics.GetInt("distance");
				maxDistance = characteristics.GetInt("maxdistance");
				reload = characteristics.GetInt("reload");
				maxReload = characteristics.GetInt("maxreload");
				fuel = characteristics.GetInt("fuel");
				maxFuel = characteristics.GetInt("maxfuel");
				bought = SmartFoxManager.tankBought[index] != -1;
				SmartFoxManager.Log("termine updatechacteristics");
				this.menu.youhavelb.Text = SmartFoxManager.Instance.savings.ToString("#,0");
			}
		}
	}
}
