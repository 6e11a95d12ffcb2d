/*
 * Drives the hangar screen where the player browses planes, their paints, tanks and the pilot,
 * sees each item's stats and price, and buys items or upgrades. The Select methods fill the labels
 * and put the chosen model on a shared platform, and RepositionAll decides the stat bars and which
 * buy, lock or continue control shows. Purchases and upgrades post forms over HTTP and write the
 * comma-separated reply into the SmartFoxManager caches that the nested info classes read. In
 * multiplayer, SmartFox events steer the flow: a lobby join sends a team request, and its reply
 * fills the caches and activates the screen. A later game-room join starts the match.
 */
using System;
using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Invitation;
using UnityEngine;
using System.Collections;

/// <summary>
/// Holds one selection session. isFriend picks the friend or enemy tables, singlePlayer limits
/// browsing to two planes, and displayingType chooses which tables, panels and bars the other
/// methods touch.
/// </summary>
public class TextureUploaderMenu : MonoBehaviour, IAirplaneSelection {
    
	public GameObject recordBt;
	public GameObject pauseBt;
	public GameObject friendBuildings;
	public GameObject enemyBuildings;
	public GameObject alertPrefab;

    /// <summary>
    /// Static, so every menu instance reuses the one alert that the alert getter builds.
    /// </summary>
    public static AlertScript alertScript = null;

    public SpriteText YouHaveLb{
    	get{
    		return youhavelb;
    	}
    }

    public bool IsSinglePlayer{
        get{
            return singlePlayer;
        }
    }

    /// <summary>
    /// Builds the popup lazily from alertPrefab under rotationCamera, seven units in front of it
    /// with unit scale, and leaves it inactive after creation. rotationCamera must be assigned
    /// before the first access.
    /// </summary>
    public AlertScript alert {
    	get{
    		if(alertScript == null){
    			GameObject go = GameObject.Instantiate(alertPrefab) as GameObject;
    			go.transform.parent = rotationCamera.transform;
    			go.transform.localPosition = new Vector3(0f,0f,7f);
    			go.transform.localScale = Vector3.one;
    			alertScript = go.GetComponent<AlertScript>();
    			go.SetActive(false);
    		}
    		return alertScript;
    	}
    }

	public void recordVideo(){
	}
	
	public void pauseVideo(){
	}

	/// <summary>
	/// Raw focus position behind tabIndex; it is always stored already reduced modulo the button
	/// count.
	/// </summary>
	int tabIndexValue;

	/// <summary>
	/// Selects the friend tables, friendPosition and airportFriend when true, and the enemy ones
	/// when false. The team reply sets it in multiplayer, and single player forces it to true.
	/// </summary>
	public bool isFriend = true;
	/// <summary>
	/// Focus ring for joystick navigation. It must hold at least one entry, because its length is
	/// the divisor in mod.
	/// </summary>
	public  AutoSpriteControlBase[] buttons;

	/// <summary>
	/// Wraps in both directions. With four buttons, setting -1 stores 3 and setting 4 stores 0, so
	/// tabIndex-- and tabIndex++ in OnGUI cycle through the ring.
	/// </summary>
	private int tabIndex{
		get{
			return mod(tabIndexValue, buttons.Length);
		}
		set{
			tabIndexValue = mod(value, buttons.Length);
		}
	}

	/// <summary>
	/// C# % keeps the sign of x, so -1 % 4 is -1. Adding m once brings a negative remainder into
	/// 0..m-1, which gives 3 here. m must be greater than zero.
	/// </summary>
	private int mod(int x, int m) {
	    int r = x % m;
	    return r < 0 ? r + m : r;
	}

	/// <summary>
	/// Names the category on screen. Every navigation, popup and RepositionAll branch switches on
	/// it.
	/// </summary>
	private enum DisplayType{
		Airplane, Tank, Pilot
	};

	/// <summary>
	/// Scales a width by 1024/480, so 240 becomes 512.
	/// </summary>
	float CalcWidth(float width)
	{
		return width * 1024f / 480.0f;
	}
	
	/// <summary>
	/// Scales a height by 768/320, so 160 becomes 384.
	/// </summary>
	float CalcHeight(float height)
	{
		return height * 768f / 320.0f;
	}

	/// <summary>
	/// Starts as Airplane, the enum's first member. Only ShowTanks, ShowAirplanes and ShowPilots
	/// change it.
	/// </summary>
	DisplayType displayingType;
		
	public Transform lightSource;
	public GUISkin myskin;
	/// <summary>
	/// Price label colour used when savings fall short. The Select methods set okColor again before
	/// RepositionAll may switch the label to this colour.
	/// </summary>
	public Color requiredColor;
	public Color okColor;
	public GameObject rotationCamera;
	public GameObject lockedLabel;
	public GameObject airplaneTopRightPanel;
	public GameObject airplaneTopRightPaintPanel;
	public GameObject tankTopRightPanel;
	public GameObject pilotTopRightPanel;
	public TutorialScript tutorial1;
	public TutorialScript tutorial2;
	public TutorialScript tutorial3;
	/// <summary>
	/// Parent of the shown model. The Load methods move it under friendPosition or enemyPosition
	/// and reset its local pose before spawning a model.
	/// </summary>
	public Transform platform;
	public Transform friendPosition;
	public Transform enemyPosition;
	public SpriteText lbName;
	public SpriteText lbRank;
	public SpriteText lbSquadronName;
	public SpriteText title;
	public SpriteText type;
	public SpriteText price;
	public SpriteText youhavelb;
	public SpriteText pricelb;
	public SpriteText requires;
	public SpriteText requireslb;
	public SpriteText requireslbbg;
	public SpriteText painttitle;
	public SpriteText painttype;
	public SpriteText paintprice;
	public SpriteText paintyouhavelb;
	public SpriteText paintpricelb;
	public SpriteText paintrequires;
	public SpriteText paintrequireslb;
	public SpriteText paintrequireslbbg;
	public CharacteristicsBars speed;
	public CharacteristicsBars arm;
	public CharacteristicsBars man;
	public CharacteristicsBars bomb;
	public CharacteristicsBars fuel;
	public CharacteristicsBars tankSpeed;
	public CharacteristicsBars tankDamage;
	public CharacteristicsBars tankMan;
	public CharacteristicsBars tankDistance;
	public CharacteristicsBars tankReload;
	public CharacteristicsBars tankFuel;
	public CharacteristicsBars pilotParachute;
	public CharacteristicsBars pilotWeapon;
	public CharacteristicsBars pilotArmament;
	public UIButton buyAirplaneButton;
	public UIButton unlockGameButton;
	public UIButton buyPaintButton;
	public GameObject airportFriend;
	public GameObject airportEnemy;
	public GameObject terrain;		
	public Camera cameraSelectPlane;
	public UIButton left;
	public UIButton right;
	public UIButton leftPaint;
	public UIButton rightPaint;
	public UIButton continueButton;
	public UIButton purchaseButton;

	
	/// <summary>
	/// The single model on the platform. Each Load method destroys the previous one first, and
	/// OnDisable and hideMe clear it.
	/// </summary>
	public GameObject displayingObject;
	public int displayingIndex;
	
	/// <summary>
	/// Built once per mode in DoEnable. resourceIndex indexes whichever array isFriend picks.
	/// </summary>
	public AirplaneInfo[] airplaneFriends;
	public AirplaneInfo[] airplaneEnemies;
	public TankInfo[] tankFriends;
	public TankInfo[] tankEnemies;

	void Awake(){
		// With useGUILayout false, Unity skips the layout pass for OnGUI, which only reads input
		// here and draws nothing with GUILayout.
		useGUILayout = false;
	}



	/// <summary>
	/// Position in the plane array for the current side. SelectPlane saves it to PlayerPrefs,
	/// DoEnable reads it back in multiplayer, and single player always starts at 0.
	/// </summary>
	public int resourceIndex;
	public int resourceTankIndex;
	/// <summary>
	/// Position in airplane.paints. It is saved per plane under a key built from the plane's
	/// idaviones.
	/// </summary>
	public int resourcePaintIndex;
	/// <summary>
	/// The paint currently applied to the model. SendNetworkConnection sends its idPaint together
	/// with the plane.
	/// </summary>
	private PaintInfo paintInfo;
		
	public AirplaneInfo airplane;
	public TankInfo tank;
	public PilotInfo pilot;
	/// <summary>
	/// Mirrors one pilot's entry in SmartFoxManager.pilotCharacteristics. Only multiplayer with a
	/// nonzero id fills it; otherwise every value keeps its default, so parachute is 0 and name
	/// stays null. price is a fixed 1000 charged for each pilot upgrade.
	/// </summary>
	public class PilotInfo {
		private TextureUploaderMenu menu;
		public int indexArray;
		public ISFSObject characteristics;
		public string name;
		public int parachute;
		public int maxParachute;
		public int weapon;
		public int maxWeapon;
		public int armament;
		public int maxArmament;
		public int price = 1000;
		public int index;
		public bool pendingUpgrade;
		public int idpilots;

		public PilotInfo(TextureUploaderMenu menu, int indexArray, int idpilots, string name){
			this.menu = menu;
			this.indexArray = indexArray;
			this.idpilots = idpilots;
			// Looks up the cache slot first, because UpdateCharacteristics reads the cache by
			// index. idpilots is then replaced by the id stored in that slot.
			if(menu.singlePlayer == false && idpilots != 0){
				int ind = SmartFoxManager.findPilotIndex(idpilots);
				index = ind;
				Debug.LogError("pilotid:"+idpilots+" index:"+index);
				UpdateCharacteristics();
				this.idpilots = characteristics.GetInt("idpilots");
				this.name = name;
			}
		}

		/// <summary>
		/// Re-reads every value from the shared cache, so it must run after a reply has written the
		/// new value there. It also clears pendingUpgrade and refreshes the savings label.
		/// </summary>
		public void UpdateCharacteristics(){
			if(menu.singlePlayer == false && idpilots != 0){
				pendingUpgrade = false;
				characteristics = SmartFoxManager.pilotCharacteristics.GetSFSObject(index);
				Debug.LogError("speed");				
				parachute = characteristics.GetInt("parachute");
				maxParachute = characteristics.GetInt("maxparachute");
				weapon = characteristics.GetInt("weapon");
				maxWeapon = characteristics.GetInt("maxweapon");
				armament = characteristics.GetInt("arm");
				maxArmament = characteristics.GetInt("maxarm");
				SmartFoxManager.Log("termine updatechacteristics");
				// "#,0" adds thousand separators; zero savings shows "0".
				menu.youhavelb.Text = SmartFoxManager.Instance.savings.ToString("#,0");
			}
		}
	};
	/// <summary>
	/// Mirrors one tank's entry in SmartFoxManager.tankCharacteristics, plus its bought flag.
	/// minRank and price come from the cache only at construction, while UpdateCharacteristics
	/// refreshes the stats and bought. In single player nothing is loaded and every number stays 0.
	/// </summary>
	public class TankInfo {
		private TextureUploaderMenu menu;
		public int indexArray;
		public ISFSObject characteristics;
		public int minRank;
		public string name;
		public int speed;
		public int maxSpeed;
		public int agilidad;
		public int maxAgilidad;
		public int damage;
		public int maxDamage;
		public int distance;
		public int maxDistance;
		public int reload;
		public int maxReload;
		public int fuel;
		public int maxFuel;
		public string type;
		public int price;
		public int index;
		public bool bought;
		public bool pendingPurchase;
		public bool pendingUpgrade;
		public int idtanks;
		
		public TankInfo(TextureUploaderMenu menu, int indexArray, int idtanks, string name, string type){
			this.menu = menu;
			this.indexArray = indexArray;
			this.idtanks = idtanks;
			if(menu.singlePlayer == false && idtanks != 0){
				// index is the tank's position in the server caches. Both tankCharacteristics and
				// tankBought are read at that position.
				int ind = SmartFoxManager.findTankIndex(idtanks);
				index = ind;
				UpdateCharacteristics();
				SmartFoxManager.Log("idtanks");
				this.idtanks = characteristics.GetInt("idtanks");
				minRank = characteristics.GetInt("minRankId");
				price = characteristics.GetInt("price");
				SmartFoxManager.Log("listo");
				this.name = name;
				this.type = type;
			}
		}
		
		public void UpdateCharacteristics(){
			if(menu.singlePlayer == false && idtanks != 0){
				pendingUpgrade = false;
				characteristics = SmartFoxManager.tankCharacteristics.GetSFSObject(index);
				SmartFoxManager.Log("speed");				
				speed = characteristics.GetInt("speed");
				maxSpeed = characteristics.GetInt("maxspeed");
				// Agility is stored under the key man, which matches the "man" case in the tank
				// upgrade popups.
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
				// A value of -1 in tankBought means the tank is not owned, and any other value
				// counts as bought. serverBuyTank writes 1 there.
				bought = SmartFoxManager.tankBought[index] != -1;
				SmartFoxManager.Log("termine updatechacteristics");
				menu.youhavelb.Text = SmartFoxManager.Instance.savings.ToString("#,0");
			}
		}
	};

	/// <summary>
	/// The paint index saved when the paint panel opens. CancelPaint restores it after browsing has
	/// already written other indices to PlayerPrefs.
	/// </summary>
	private int originalPaint;

	/// <summary>
	/// Shows the paint at resourcePaintIndex for the current plane and previews it on the model.
	/// The index is saved at once, even before the paint is bought. CancelPaint, or the ownership
	/// check in SelectPlane, rolls it back later.
	/// </summary>
	void SelectPaint(){
		continueButton.gameObject.SetActive (false);
		PlayerPrefs.SetInt ("resourcePaintIndex"+airplane.idaviones, resourcePaintIndex);
		PlayerPrefs.Save ();
		ShowPaintArrows ();
		paintpricelb.Color = okColor;
		paintInfo = airplane.paints [resourcePaintIndex];
		painttitle.Text = paintInfo.paintName;
		// With '#,#', a price of 1500 formats as 1,500 (the separator depends on culture), and a
		// zero price formats as an empty label.
		paintpricelb.Text = paintInfo.bought?LanguageScript.Instance.getLanguage("InHangar",pricelb):paintInfo.price.ToString ("#,#");
		// The buy button needs the plane to be owned and the paint's rank to be met. A paint whose
		// rank is too high shows its requirement instead.
		buyPaintButton.gameObject.SetActive (airplane.bought && paintInfo.requiredRank <= SmartFoxManager.Instance.rankId);
		if(paintInfo.bought){
			buyPaintButton.Text = LanguageScript.Instance.getLanguage("Select");
			buyPaintButton.text = LanguageScript.Instance.getLanguage("Select");
		}
		else{
			buyPaintButton.Text = LanguageScript.Instance.getLanguage("Buy");
			buyPaintButton.text = LanguageScript.Instance.getLanguage("Buy");
		}
		// Example: requiredRank 12 with rankId 9 shows the rank name followed by " (12)". Any
		// value of 32 or more shows the AvailableSoon text instead.
		if(paintInfo.requiredRank > SmartFoxManager.Instance.rankId){
			if(paintInfo.requiredRank >= 32)
				paintrequireslb.Text = LanguageScript.Instance.getLanguage("AvailableSoon");
			else
				paintrequireslb.Text = Ranks.getRankName(paintInfo.requiredRank)+" ("+paintInfo.requiredRank+")";
			paintrequireslbbg.Text = paintrequireslb.Text;
			// The three requirement labels are toggled together, and only when their state must
			// change.
			if(!paintrequires.gameObject.activeSelf){
				paintrequires.gameObject.SetActive(true);
				paintrequireslb.gameObject.SetActive(true);
				paintrequireslbbg.gameObject.SetActive(true);
			}
		}
		else if(paintrequires.gameObject.activeSelf){
			paintrequires.gameObject.SetActive(false);
			paintrequireslb.gameObject.SetActive(false);
			paintrequireslbbg.gameObject.SetActive(false);
		}
		// Runs last, so the model on the platform shows the paint that was just chosen.
		ChangeTexture(paintInfo.idPaint);
	}

	/// <summary>
	/// Makes the plane at resourceIndex current, rebuilds its model with the saved paint, and
	/// refreshes labels and buttons. Single player offers just two choices: index 0 shows the first
	/// friend plane. Any other index takes airplaneEnemies at that index as the data, but always
	/// loads entry 1's model and adds a Captured suffix to the title.
	/// </summary>
	void SelectPlane(){
		// Continue stays hidden until RepositionAll decides that the plane may be flown.
		continueButton.gameObject.SetActive (false);
		PlayerPrefs.SetInt ("resourceIndex", resourceIndex);
		PlayerPrefs.Save ();
		ShowArrows ();
		if(singlePlayer){
			airportFriend.SetActive(true);
			requires.gameObject.SetActive(false);
			requireslb.gameObject.SetActive(false);
			requireslbbg.gameObject.SetActive(false);
			if(resourceIndex == 0){
				airplane = airplaneFriends[resourceIndex];
				resourcePaintIndex = 0;
				title.Text = airplane.name;
				pricelb.Text = airplane.price.ToString("#,#");
				LoadAirplaneFromCache(0, true);
			}
			else{
				airplane = airplaneEnemies[resourceIndex];
				resourcePaintIndex = 0;
				title.Text = airplane.name + LanguageScript.Instance.getLanguage("Captured",title);					
				pricelb.Text = airplane.price.ToString("#,#");
				LoadAirplaneFromCache(1, false);
			}
			paintInfo = airplane.paints [resourcePaintIndex];
			ChangeTexture(paintInfo.idPaint);
     		RepositionAll();
		}
		else{
			pricelb.Color = okColor;
			if(isFriend){
				airplane = airplaneFriends[resourceIndex];
				// Restores this plane's saved paint, clamped to the last paint: a saved 5 with
				// three paints gives 2. A paint that is not owned is replaced by paint 0, and the
				// stored index is reset to match.
				resourcePaintIndex = Mathf.Min(PlayerPrefs.GetInt ("resourcePaintIndex"+airplane.idaviones, 0),airplane.paints.Count-1);
				paintInfo = airplane.paints [resourcePaintIndex];
				if(paintInfo.bought == false){
					PlayerPrefs.SetInt ("resourcePaintIndex"+airplane.idaviones, 0);
					PlayerPrefs.Save ();
					resourcePaintIndex = 0;
					paintInfo = airplane.paints [resourcePaintIndex];
				}
				airportFriend.SetActive(true);
			}
			else{
				airplane = airplaneEnemies[resourceIndex];
				resourcePaintIndex = Mathf.Min(PlayerPrefs.GetInt ("resourcePaintIndex"+airplane.idaviones, 0),airplane.paints.Count-1);
				paintInfo = airplane.paints [resourcePaintIndex];
				if(paintInfo.bought == false){
					PlayerPrefs.SetInt ("resourcePaintIndex"+airplane.idaviones, 0);
					PlayerPrefs.Save ();
					resourcePaintIndex = 0;
					paintInfo = airplane.paints [resourcePaintIndex];
				}
				airportEnemy.SetActive(true);
			}
			title.Text = airplane.name;
			pricelb.Text = airplane.bought?LanguageScript.Instance.getLanguage("InHangar",pricelb):airplane.price.ToString ("#,#");
			// The same rank gate as for paints, comparing airplane.minRank with the player's
			// rankId and using the same 32 threshold for the AvailableSoon text.
			if(airplane.minRank > SmartFoxManager.Instance.rankId){
				if(airplane.minRank >= 32)
					requireslb.Text = LanguageScript.Instance.getLanguage("AvailableSoon");
				else
					requireslb.Text = Ranks.getRankName(airplane.minRank)+" ("+airplane.minRank+")";
				requireslbbg.Text = requireslb.Text;
				if(!requires.gameObject.activeSelf){
					requires.gameObject.SetActive(true);
					requireslb.gameObject.SetActive(true);
					requireslbbg.gameObject.SetActive(true);
				}
			}
			else if(requires.gameObject.activeSelf){
				requires.gameObject.SetActive(false);
				requireslb.gameObject.SetActive(false);
				requireslbbg.gameObject.SetActive(false);
			}
			// The model must be rebuilt before ChangeTexture, which paints whatever
			// displayingObject holds at that moment.
			LoadAirplaneFromCache(resourceIndex, isFriend);
			ChangeTexture(paintInfo.idPaint);
			RepositionAll();
		}
	}
	
	/// <summary>
	/// The tank counterpart of SelectPlane's multiplayer branch. It has no paints, and it drives
	/// the same price, rank and requirement labels from the TankInfo fields.
	/// </summary>
	void SelectTank(){
		continueButton.gameObject.SetActive (false);
		PlayerPrefs.SetInt ("resourceTankIndex", resourceTankIndex);
		PlayerPrefs.Save ();
		ShowArrows ();
		pricelb.Color = okColor;
		if(isFriend){

			tank = tankFriends[resourceTankIndex];
			airportFriend.SetActive(true);
		}
		else{
			tank = tankEnemies[resourceTankIndex];
			airportEnemy.SetActive(true);
		}
		title.Text = tank.name;
		pricelb.Text = tank.bought?LanguageScript.Instance.getLanguage("InHangar",pricelb):tank.price.ToString ("#,#");
		// Tanks use >= 32 for "AvailableSoon", as planes and paints do.
		if(tank.minRank > SmartFoxManager.Instance.rankId){
			if(tank.minRank >= 32)
				requireslb.Text = LanguageScript.Instance.getLanguage("AvailableSoon");
			else
				requireslb.Text = Ranks.getRankName(tank.minRank)+" ("+tank.minRank+")";
			requireslbbg.Text = requireslb.Text;
			if(!requires.gameObject.activeSelf){
				requires.gameObject.SetActive(true);
				requireslb.gameObject.SetActive(true);
				requireslbbg.gameObject.SetActive(true);
			}
		}
		else if(requires.gameObject.activeSelf){
			requires.gameObject.SetActive(false);
			requireslb.gameObject.SetActive(false);
			requireslbbg.gameObject.SetActive(false);
		}
		LoadTankFromCache(resourceTankIndex, isFriend);
		RepositionAll();
	}
	
	/// <summary>
	/// There is a single pilot, always shown as in the hangar. It changes no index and writes
	/// nothing to PlayerPrefs, and it clears any rank requirement left by another category.
	/// </summary>
	void SelectPilot(){
		continueButton.gameObject.SetActive (false);
		ShowArrows ();
		pricelb.Color = okColor;
		if(isFriend){
			airportFriend.SetActive(true);
		}
		else{
			airportEnemy.SetActive(true);
		}
		title.Text = pilot.name;
		pricelb.Text = LanguageScript.Instance.getLanguage("InHangar",pricelb);
		if(requires.gameObject.activeSelf){
			requires.gameObject.SetActive(false);
			requireslb.gameObject.SetActive(false);
			requireslbbg.gameObject.SetActive(false);
		}
		LoadPilotFromCache(isFriend);
		RepositionAll();
	}

	/// <summary>
	/// Set at the end of DoEnable and cleared in OnDisable. OnGUI ignores input while it is false.
	/// </summary>
	private bool doneEnabled = false;

	/// <summary>
	/// Switches the data source. In single player the info classes load nothing from the server
	/// caches, and browsing is capped at two planes.
	/// </summary>
	public bool singlePlayer;

	/// <summary>
	/// Entry point for offline play. It enables the screen, hides every price and requirement
	/// label, and shows the first plane; only the title and model carry data, since there are no
	/// server values to show.
	/// </summary>
	public void ActivateSinglePlayer(){
		// Tables built for the other mode are built again: only multiplayer reads the server's data.
		if(!singlePlayer){ airplaneFriends = null; tankFriends = null; }
		singlePlayer = true;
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
	/// Entry point for multiplayer, run from the team reply. DoEnable builds the info arrays before
	/// SelectPlane reads them, and the listeners are registered before any later server event
	/// arrives.
	/// </summary>
	public void ActivateWithTeam(bool team){
		if(singlePlayer){ airplaneFriends = null; tankFriends = null; }
		singlePlayer = false;
		Debug.LogError("activate team:"+team);
		DoEnable ();
		// Without both airport objects the method stops here, before callbacks are registered or
		// labels filled.
		if(airportEnemy == null || airportFriend == null)
			return;
		RegisterSFSSceneCallbacks ();
		isFriend = team;
        rotationCamera.SetActive(true);
		if(lockedLabel.active){
			lockedLabel.SetActive(false);
		}
		lbName.Text = SmartFoxManager.Instance.gamePlayer;
		lbRank.Text = SmartFoxManager.Instance.rankName+" ("+SmartFoxManager.Instance.rankId+")";
		// Example: savings of 12500 show as $12,500. DoEnable has just written the same amount
		// without the dollar sign.
		youhavelb.Text = "$" + SmartFoxManager.Instance.savings.ToString ("#,#");
		if(SmartFoxManager.Instance.myClanId != -1){
			lbSquadronName.Text = SmartFoxManager.Instance.myClanName;
		}
		SelectPlane();
		// The three hints chain: accepting the first shows the second, and accepting that shows
		// the third. This check reads the tutorial1 preference but does not write it.
		if(PlayerPrefs.GetInt("tutorial1", 0)== 0){
			tutorial1.ShowTutorial(LanguageScript.Instance.getLanguage("TutorialH1"));
			tutorial1.accepted += delegate() {
				tutorial2.ShowTutorial(LanguageScript.Instance.getLanguage("TutorialH2"));
				tutorial2.accepted += delegate() {
					tutorial3.ShowTutorial(LanguageScript.Instance.getLanguage("TutorialH3"));					
				};
			};
		}
	}


	
	/// <summary>
	/// Drops the server connection and its listeners before switching to the purchase panel, so
	/// later events no longer reach this menu.
	/// </summary>
	public void BuyPointsButton(){
		SmartFoxManager.Log("buy points pressed");
		if(SmartFoxManager.IsConnected()){
			UnregisterSFSSceneCallbacks();
			SmartFoxManager.Instance.Disconnect();
		}
		GameManager.Instance().DisplayPanelInMenu("PurchasePoints");
	}

	/// <summary>
	/// Acts only when the shown model has a PropellerManager in its hierarchy; otherwise the id is
	/// ignored. After swapping the texture it also rebuilds the pilot figure and shows the wings.
	/// </summary>
	public void ChangeTexture(int textureId){
		if(displayingObject!=null){
			PropellerManager pm = displayingObject.GetComponentInChildren<PropellerManager>();
			if(pm!=null){
				pm.SetTexture(textureId);
				pm.CreatePilot();
				pm.ShowOffWings(true);
			}
		}
	}
	
	/// <summary>
	/// Spawns the shared pilot prefab at half scale, lowered by 0.37 on the platform.
	/// DestroyImmediate removes the previous model before the new one is created in the same frame.
	/// </summary>
	private void LoadPilotFromCache(bool friend){
		if(displayingObject!=null){
			DestroyImmediate (displayingObject);
		}
		if(friend){
			platform.parent = friendPosition;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			displayingObject = ObjectInstantiator.Instantiate(LoadPilot(), platform.position, Quaternion.Euler (0, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
			displayingObject.transform.localScale = Vector3.one / 2;
			displayingObject.transform.localPosition = new Vector3(0, -0.37f, 0);
			displayingObject.transform.localRotation = Quaternion.Euler (0, 0, 0);
			// Removing the Rigidbody keeps physics from moving the model while it is on display.
			Destroy(displayingObject.GetComponent<Rigidbody>());
			ActivateShadow();
		}
		else{
			platform.parent = enemyPosition;
			// Only the enemy side reparents the light. After that, lightSource follows the
			// platform even when the friend side is shown later.
			lightSource.parent = platform;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			displayingObject = ObjectInstantiator.Instantiate(LoadPilot(), platform.position, Quaternion.Euler (0, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
			displayingObject.transform.localScale = Vector3.one / 2;
			displayingObject.transform.localPosition = new Vector3(0, -0.37f, 0);
			displayingObject.transform.localRotation = Quaternion.Euler (0, 0, 0);
			Destroy(displayingObject.GetComponent<Rigidbody>());
			ActivateShadow();
		}
	}

	/// <summary>
	/// index selects the tank in the friend or enemy array, and that entry's indexArray selects the
	/// prefab in GameManager.tanks. Friend tanks sit 0.25 above the platform and enemy tanks 0.1.
	/// </summary>
	private void LoadTankFromCache(int index, bool friend){
		if(displayingObject!=null){
			DestroyImmediate (displayingObject);
		}
		if(friend){
			platform.parent = friendPosition;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			displayingObject = ObjectInstantiator.Instantiate(LoadTank(tankFriends[index].indexArray), platform.position, Quaternion.Euler (0, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
			displayingObject.transform.localPosition = new Vector3(0, 0.25f, 0);
			displayingObject.transform.localRotation = Quaternion.Euler (0, 0, 0);
			Destroy(displayingObject.GetComponent<Rigidbody>());
			ActivateShadow();
		}
		else{
			platform.parent = enemyPosition;
			lightSource.parent = platform;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			displayingObject = ObjectInstantiator.Instantiate(LoadTank(tankEnemies[index].indexArray), platform.position, Quaternion.Euler (0, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
			displayingObject.transform.localPosition = new Vector3(0, 0.1f, 0);
			displayingObject.transform.localRotation = Quaternion.Euler (0, 0, 0);
			Destroy(displayingObject.GetComponent<Rigidbody>());
			ActivateShadow();
		}
	}

	/// <summary>
	/// index selects the info entry, and the prefab is looked up by its idaviones. The model ends
	/// up pitched 344.2439 degrees about X relative to the platform on both sides. In single player
	/// the enemy branch still uses the friend platform and buildings, so the captured plane stands
	/// on the same spot as the first one.
	/// </summary>
	private void LoadAirplaneFromCache(int index, bool friend){
		if(displayingObject!=null){
			DestroyImmediate (displayingObject);
		}
		if(friend){
			friendBuildings.SetActive(true);
			platform.parent = friendPosition;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			displayingObject = ObjectInstantiator.Instantiate(LoadPlane(airplaneFriends[index].idaviones), platform.position, Quaternion.Euler (344.2439f, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
			displayingObject.transform.localRotation = Quaternion.Euler (344.2439f, 0, 0);
			Destroy(displayingObject.GetComponent<Rigidbody>());
			ActivateShadow();
		}
		else{
			if(singlePlayer){
				friendBuildings.SetActive(true);
				platform.parent = friendPosition;
			}
			else{
				enemyBuildings.SetActive(true);
				platform.parent = enemyPosition;
			}
			lightSource.parent = platform;
			platform.localPosition = Vector3.zero;
			platform.localRotation = Quaternion.identity;
			displayingObject = ObjectInstantiator.Instantiate(LoadPlane(airplaneEnemies[index].idaviones), platform.position, Quaternion.Euler (0, platform.rotation.eulerAngles.y, 0)) as GameObject;
			displayingObject.transform.parent = platform;
			displayingObject.transform.localRotation = Quaternion.Euler (344.2439f, 0, 0);
			Destroy(displayingObject.GetComponent<Rigidbody>());
			ActivateShadow();
		}
	}
	
	/// <summary>
	/// Maps a plane id, not an array index, to its prefab through GameManager.
	/// </summary>
	private GameObject LoadPlane(int idavion){
		return GameManager.Instance().fromAvionIdToGameObject(idavion);
	}
	
	/// <summary>
	/// The int argument is an index into GameManager.tanks.
	/// </summary>
	private GameObject LoadTank(int name){
		return GameManager.Instance().tanks[name];
	}
	
	private GameObject LoadPilot(){
		return GameManager.Instance().pilot;
	}
	
	
	
	/// <summary>
	/// Tears the scene down before the match loads. The terrain is destroyed, not just hidden, and
	/// set to null; OnConnectionLost relies on that null to tell that the player has already left
	/// this screen.
	/// </summary>
	void hideMe(){
		cameraSelectPlane.enabled = false;
		platform.gameObject.SetActive(false);
		gameObject.GetComponent<GUIBackground>().enabled = false;
		cameraSelectPlane.gameObject.SetActive(false);
		terrain.SetActive(false);
		DestroyImmediate(terrain);
		terrain = null;
		DestroyImmediate (displayingObject);				
		displayingObject = null;
	}
	
	/// <summary>
	/// Resets the screen for a new session. It hides the tank and pilot panels, restores the plane
	/// index, recreates the pilot, builds the info arrays if needed, and focuses the first button.
	/// </summary>
	public void DoEnable(){		
		tankTopRightPanel.SetActive(false);
		pilotTopRightPanel.SetActive(false);
		resourceIndex = singlePlayer ? 0 : PlayerPrefs.GetInt ("resourceIndex", 0);
		if(lockedLabel.active){
			lockedLabel.SetActive(false);
		}
		// A new PilotInfo with id 1 is made on every call, so the pilot cache is re-read each time
		// the screen opens.
		pilot = new PilotInfo(this, 0, 1, "Pilot");
		// The plane and tank arrays are built only once per mode and reused on later enables.
		// Their constructors read the server caches, so those caches must be filled first in
		// multiplayer.
		if(airplaneFriends == null){

			airplaneFriends = new AirplaneInfo[]{
				new AirplaneInfo(this, 0, 0, "Airco DH2", "Fighter", 2, 3, 2, 1, 1),
				new AirplaneInfo(this, 7, 7, "Nieport XI", "Fighter", 2, 2, 3, 1, 1),
				new AirplaneInfo(this, 3, 3, "SPAD XIII", "Fighter", 3, 2, 3, 1, 1),
				new AirplaneInfo(this, 4, 4, "Nieport XVII", "Fighter", 2, 3, 4, 1, 1),
				new AirplaneInfo(this, 8, 8, "SE5a", "Fighter", 2, 3, 4, 1, 1),
				new AirplaneInfo(this, 10, 10, "Sopwith Tripehound", "Fighter", 2, 3, 4, 1, 1),
				new AirplaneInfo(this, 13, 41, "Sopwith Camel F.1", "Fighter", 2, 3, 4, 1, 1)
			};

			airplaneEnemies = new AirplaneInfo[]{
				new AirplaneInfo(this, 1, 2, "Fokker E.III", "Fighter", 2, 3, 2, 1, 1),
				new AirplaneInfo(this, 2, 1, "Albatros D.III", "Fighter", 3, 2, 3, 1, 1),
				new AirplaneInfo(this, 5, 6, "Pfalz D.III", "Fighter", 2, 3, 4, 1, 1),
				new AirplaneInfo(this, 6, 5, "Albatros D.V", "Fighter", 2, 3, 4, 1, 1),
				new AirplaneInfo(this, 9, 9, "Fokker Dr.I", "Fighter", 2, 3, 4, 1, 1),
				new AirplaneInfo(this, 11, 11, "Fokker D.VII", "Fighter", 2, 3, 4, 1, 1),
				new AirplaneInfo(this, 12, 46, "Siemens Schuckert IV", "Fighter", 2, 3, 4, 1, 1)
			};

		}
		if(tankFriends == null){
			tankFriends = new TankInfo[]{
				new TankInfo(this, 0, 1, "Renault FT 17", "Tank"),
			};
			tankEnemies = new TankInfo[]{
				new TankInfo(this, 1, 2, "Renault FT 17", "Tank"),
			};
		}

		
		type.Text = LanguageScript.Instance.getLanguage("Fighter",type);
		price.Text = LanguageScript.Instance.getLanguage("Price",price);
		if(!singlePlayer){
			youhavelb.Text = SmartFoxManager.Instance.savings.ToString("#,0");
		}
		Invoke("hideBanner", 2.0f);
		// Focus returns to the first button each time the screen is enabled.
		tabIndex = 0;
		SelectButton();
		doneEnabled = true;
	}

 	/// <summary>
 	/// Marks the focused entry as OVER and every other UIButton as NORMAL, then hands focus to the
 	/// focused entry. Controls that are not UIButton only receive focus.
 	/// </summary>
 	private void SelectButton(){
		foreach(AutoSpriteControlBase button in buttons){
			if(button is UIButton) {
				((UIButton)button).SetControlState(buttons[tabIndex] == button ? UIButton.CONTROL_STATE.OVER : UIButton.CONTROL_STATE.NORMAL);
			}
			if(buttons[tabIndex] == button)
				UIManager.instance.FocusObject = buttons[tabIndex];
		}
	}

	/// <summary>
	/// Leaving the screen removes the model at once and blocks OnGUI until DoEnable runs again.
	/// </summary>
	void OnDisable(){
		if(displayingObject!=null){
			DestroyImmediate (displayingObject);
			displayingObject = null;
		}
		doneEnabled = false;
	}

	/// <summary>
	/// Left hides on the first paint and right on the last. With three paints, index 0 shows only
	/// right and index 2 shows only left.
	/// </summary>
	private void ShowPaintArrows(){
		if(resourcePaintIndex>0){
			leftPaint.gameObject.SetActive(true);
		}
		else{
			leftPaint.gameObject.SetActive(false);
		}
		if(resourcePaintIndex >= airplane.paints.Count-1){
			rightPaint.gameObject.SetActive(false);
		}
		else{
			rightPaint.gameObject.SetActive(true);
		}
	}	

	/// <summary>
	/// Clamped rather than wrapped, so pressing next on the last paint selects it again.
	/// </summary>
	public void NextPaintButton(){
		GameManager.Instance ().PlayClick ();
		resourcePaintIndex = Mathf.Min(resourcePaintIndex+1, airplane.paints.Count-1);
		SelectPaint ();
	}
	public void PrevPaintButton(){
		GameManager.Instance ().PlayClick ();
		resourcePaintIndex = Mathf.Max(0,resourcePaintIndex-1);
		SelectPaint ();
	}

	/// <summary>
	/// Mirrors the clamps in NextButton and PrevButton: each arrow hides when pressing it would not
	/// move. In single player the right arrow hides at index 1, the last of the two planes offered.
	/// The pilot view hides both arrows.
	/// </summary>
	private void ShowArrows(){
		if(displayingType == DisplayType.Airplane){
			if(resourceIndex>0){
				left.gameObject.SetActive(true);
			}
			else{
				left.gameObject.SetActive(false);
			}
			if(singlePlayer){
				if(resourceIndex == 1){
					right.gameObject.SetActive(false);
				}
				else{
					right.gameObject.SetActive(true);
				}
			}
			else if(isFriend){
				if(resourceIndex == airplaneFriends.Length-1){
					right.gameObject.SetActive(false);
				}
				else{
					right.gameObject.SetActive(true);
				}
			}
			else{
				if(resourceIndex == airplaneEnemies.Length-1){
					right.gameObject.SetActive(false);
				}
				else{
					right.gameObject.SetActive(true);
				}
			}
		}
		else if(displayingType == DisplayType.Tank){
			if(resourceTankIndex>0){
				left.gameObject.SetActive(true);
			}
			else{
				left.gameObject.SetActive(false);
			}
			if(isFriend){
				if(resourceTankIndex == tankFriends.Length-1){
					right.gameObject.SetActive(false);
				}
				else{
					right.gameObject.SetActive(true);
				}
			}
			else{
				if(resourceTankIndex == tankEnemies.Length-1){
					right.gameObject.SetActive(false);
				}
				else{
					right.gameObject.SetActive(true);
				}
			}
		}
		else if(displayingType == DisplayType.Pilot){
			left.gameObject.SetActive(false);
			right.gameObject.SetActive(false);
		}
		
	}

	/// <summary>
	/// Steps forward and stops at the last entry for the current side; in single player the cap is
	/// 1. The pilot view has nothing to step through and only refreshes.
	/// </summary>
	public void NextButton(){
		GameManager.Instance().PlayClick();
		if(displayingType == DisplayType.Airplane){
			if(singlePlayer){
				resourceIndex = Mathf.Min(resourceIndex+1, 1);
			}
			else if(isFriend){
				resourceIndex = Mathf.Min(resourceIndex+1, airplaneFriends.Length-1);
			}
			else{
				resourceIndex = Mathf.Min(resourceIndex+1, airplaneEnemies.Length-1);
			}
			SelectPlane ();
		}
		else if(displayingType == DisplayType.Tank){
			if(isFriend){
				resourceTankIndex = Mathf.Min(resourceTankIndex+1, tankFriends.Length-1);
			}
			else{
				resourceTankIndex = Mathf.Min(resourceTankIndex+1, tankEnemies.Length-1);
			}
			SelectTank();
		}
		else if(displayingType == DisplayType.Pilot){
			SelectPilot();
		}

	}
	
	/// <summary>
	/// Steps back with a floor of 0. The Select call then handles saving and rebuilding for the new
	/// index.
	/// </summary>
	public void PrevButton(){
		GameManager.Instance().PlayClick();
		if(displayingType == DisplayType.Airplane){
			resourceIndex = Mathf.Max(0,resourceIndex-1);
			SelectPlane();
		}
		else if(displayingType == DisplayType.Tank){
			resourceTankIndex = Mathf.Max(0,resourceTankIndex-1);
			SelectTank();
		}
		else if(displayingType == DisplayType.Pilot){
			SelectPilot();
		}
	}

	/// <summary>
	/// Returns early when tanks are already shown, so a repeated tap neither rebuilds the model nor
	/// switches the panels again.
	/// </summary>
	public void ShowTanks(){
		GameManager.Instance().PlayClick();
		if(displayingType == DisplayType.Tank){
			return;
		}
		displayingType = DisplayType.Tank;
		pilotTopRightPanel.SetActive(false);
		airplaneTopRightPanel.SetActive(false);
		airplaneTopRightPaintPanel.SetActive(false);
		tankTopRightPanel.SetActive(true);
		SelectTank();
	}

	public void ShowAirplanes(){
		GameManager.Instance().PlayClick();
		if(displayingType == DisplayType.Airplane){
			return;
		}
		displayingType = DisplayType.Airplane;
		pilotTopRightPanel.SetActive(false);
		airplaneTopRightPaintPanel.SetActive(false);
		airplaneTopRightPanel.SetActive(true);
		tankTopRightPanel.SetActive(false);
		SelectPlane();
	}

	public void ShowPilots(){
		GameManager.Instance().PlayClick();
		if(displayingType == DisplayType.Pilot){
			return;
		}
		displayingType = DisplayType.Pilot;
		airplaneTopRightPanel.SetActive(false);
		airplaneTopRightPaintPanel.SetActive(false);
		tankTopRightPanel.SetActive(false);
		pilotTopRightPanel.SetActive(true);
		SelectPilot();
	}

	/// <summary>
	/// Quotes the same upgrade cost the confirm popups use: half the price, rounded, for planes and
	/// tanks, and the fixed pilot price. Example: a price of 1500 quotes 750.
	/// </summary>
	public void needPointsPopup(){
		if(displayingType == DisplayType.Airplane){
			alert.ShowAlert(false, LanguageScript.Instance.getLanguage("NeedMorePoints")+"\n"+
			                       LanguageScript.Instance.getLanguage("ItWillCost")+" "+Mathf.RoundToInt(airplane.price / 2.0f));
		}
		else if(displayingType == DisplayType.Tank){
			alert.ShowAlert(false, LanguageScript.Instance.getLanguage("NeedMorePoints")+"\n"+
			                       LanguageScript.Instance.getLanguage("ItWillCost")+" "+Mathf.RoundToInt(tank.price / 2.0f));
		}
		else if(displayingType == DisplayType.Pilot){
			alert.ShowAlert(false, LanguageScript.Instance.getLanguage("NeedMorePoints")+"\n"+
			                       LanguageScript.Instance.getLanguage("ItWillCost")+" "+Mathf.RoundToInt(pilot.price));
		}
	}

	/// <summary>
	/// Switches to the pilot view first, because confirmPurchasePopup branches on displayingType.
	/// current 0 and max 1 make it offer the purchase.
	/// </summary>
	public void buyParachute(){
		ShowPilots ();
		confirmPurchasePopup ("parachute", 0, 1);
	}

	/// <summary>
	/// First of two steps for an upgrade. It explains the characteristic and quotes the cost, and
	/// accepting calls confirmPurchasePopupNow with the same values, which checks savings and asks
	/// again. When current equals max the popup only reports the maximum, and no accept handler is
	/// added.
	/// </summary>
	public void confirmPurchasePopup(string characteristic, int current, int max){
		if(displayingType == DisplayType.Airplane){
			// An unowned plane is sent to the purchase flow instead when the buy button is
			// showing. Otherwise the plane is out of reach, and only a notice appears.
			if(airplane.bought==false){
				if(buyAirplaneButton.gameObject.active){
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("BuyAirplaneFirst"));
					alert.accepted +=  delegate()
						{
							BuyAirplane();	
						};
				}
				else{
					alert.ShowAlert(false, LanguageScript.Instance.getLanguage("AirplaneNoAccess"));
				}
				return;
			}
			string restText = " "+LanguageScript.Instance.getLanguage("UpgradeNowQ")+"\n"+
				LanguageScript.Instance.getLanguage("ItWillCost")+" "+Mathf.RoundToInt(airplane.price / 2.0f);
			bool show = true;
			if(current == max){
				restText = "\n"+LanguageScript.Instance.getLanguage("UpgradedToMax");
				show = false;
			}
			// An unknown characteristic shows no popup, but the accept handler below is still
			// added when current differs from max.
			switch(characteristic){
			case "speed":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("AirSpeedDesc")+restText);
				break;
			case "arm":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("AirBulletsDesc")+restText);
				break;
			case "man":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("AirManDesc")+restText);
				break;
			case "bomb":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("AirBombsDesc")+restText);
				break;
			case "fuel":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("AirFuelDesc")+restText);
				break;
			}
			if(current !=max){
				alert.accepted +=  delegate()
					{
						confirmPurchasePopupNow(characteristic, current, max);
					};
			}
		}
		else if(displayingType == DisplayType.Tank){
			// A tank needs a pilot with a parachute first. With parachute 0, the popup leads to
			// buyParachute instead of the tank purchase.
			if(tank.bought==false){
				if(pilot.parachute == 0){
					alert.ShowAlert(true,
					                    LanguageScript.Instance.getLanguage("BeforeTank"));
					alert.accepted +=  delegate()
					{
						buyParachute();
					};
				}
				else if(buyAirplaneButton.gameObject.active){
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("TankFirst"));
					alert.accepted +=  delegate()
						{
							BuyAirplane();
						};
				}
				else{
					alert.ShowAlert(false, LanguageScript.Instance.getLanguage("TankNoAccess"));
				}
				return;
			}
			string restText = " "+LanguageScript.Instance.getLanguage("UpgradeNowQ")+"\n"+
				LanguageScript.Instance.getLanguage("ItWillCost")+" "+Mathf.RoundToInt(tank.price / 2.0f);
			bool show = true;
			if(current == max){
				restText = "\n"+LanguageScript.Instance.getLanguage("TankMax");
				show = false;
			}
			switch(characteristic){
			case "speed":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("TankSpeedDesc")+restText);
				break;
			case "damage":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("TankDamageDesc")+restText);
				break;
			case "man":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("TankManDesc")+restText);
				break;
			case "distance":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("TankDistanceDesc")+restText);
				break;
			case "reload":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("TankReloadDesc")+restText);
				break;
			case "fuel":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("TankFuelDesc")+restText);
				break;
			}
			if(current !=max){
				alert.accepted +=  delegate()
					{
						confirmPurchasePopupNow(characteristic, current, max);
					};
			}
		}
		else if(displayingType == DisplayType.Pilot){
			// Pilot upgrades cost the full pilot price and need no ownership check.
			string restText = " "+LanguageScript.Instance.getLanguage("GetNowQ")+"\n"+
				LanguageScript.Instance.getLanguage("ItWillCost")+" "+Mathf.RoundToInt(pilot.price);
			bool show = true;
			if(current == max){
				restText = "\n"+LanguageScript.Instance.getLanguage("PilotMaxUpgraded");
				show = false;
			}
			switch(characteristic){
			case "parachute":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("PilotJumpDesc")+restText);
				break;
			case "weapon":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("PilotWeaponDesc")+restText);
				break;
			case "arm":
				alert.ShowAlert(show, LanguageScript.Instance.getLanguage("PilotBulletsDesc")+restText);
				break;
			}
			if(current !=max){
				alert.accepted +=  delegate()
					{
						confirmPurchasePopupNow(characteristic, current, max);
					};
			}
		}
	}

	/// <summary>
	/// Second step of an upgrade. It repeats the ownership and maximum checks, then asks for a
	/// final confirmation only when no upgrade or confirmation is already in progress and savings
	/// cover the cost. Short savings lead to needPointsPopup.
	/// </summary>
	public void confirmPurchasePopupNow(string characteristic, int current, int max){
		if(displayingType == DisplayType.Airplane){
			if(airplane.bought==false){
				if(buyAirplaneButton.gameObject.active){
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("BuyAirplaneFirst"));
					alert.accepted +=  delegate()
						{
							BuyAirplane();
						};
				}
				else{
					alert.ShowAlert(false, LanguageScript.Instance.getLanguage("AirplaneNoAccess"));
				}
				return;
			}
			if(current == max){
				alert.ShowAlert(false, LanguageScript.Instance.getLanguage("UpgradedToMax"));
				return;
			}
			// confirmPurchase blocks a second confirmation while this one is open.
			// confirmCharacteristic is kept in a field because the coroutine reads it when it
			// starts.
			if(current != max && airplane.bought && !airplane.pendingUpgrade && !confirmPurchase){
				// Example: a price of 1500 needs savings of at least 750; with 749 the player is
				// told to get more points.
				if(airplane.price / 2 <= SmartFoxManager.Instance.savings){
					confirmCharacteristic = characteristic;
					confirmPurchase = true;
					alert.ShowAlert(true,LanguageScript.Instance.getLanguage("ItWillCost")+" "+
					                     Mathf.RoundToInt(airplane.price / 2.0f)+LanguageScript.Instance.getLanguage("Proceed"));
					// Cancelling clears both guards so that another upgrade can be started.
					alert.canceled +=  delegate()
						{
							confirmPurchase = false;
							confirmCharacteristic = null;
						};
					alert.accepted +=  delegate()
						{
							// The flag is set before the request starts. The confirm guard is
							// dropped at once; the upgrade guard stays set until the reply
							// comes back.
							airplane.pendingUpgrade = true;
							confirmPurchase = false;
							StartCoroutine(serverBuyAirplaneCharacteristic());
						};
				}
				else{
					needPointsPopup();
				}
			}
		}
		else if(displayingType == DisplayType.Tank){
			if(tank.bought==false){
				if(buyAirplaneButton.gameObject.active){
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("TankFirst"));
					alert.accepted +=  delegate()
						{
							BuyAirplane();
						};
				}
				else{
					alert.ShowAlert(false, LanguageScript.Instance.getLanguage("TankNoAccess"));
				}
				return;
			}
			if(current == max){
				alert.ShowAlert(false, LanguageScript.Instance.getLanguage("TankMax"));
				return;
			}
			if(current != max && tank.bought && !tank.pendingUpgrade && !confirmPurchase){
				if(tank.price / 2 <= SmartFoxManager.Instance.savings){
					confirmCharacteristic = characteristic;
					confirmPurchase = true;
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("ItWillCost")+" "+
					                              Mathf.RoundToInt(tank.price / 2.0f)+LanguageScript.Instance.getLanguage("Proceed"));
					alert.canceled +=  delegate()
						{
							confirmPurchase = false;
							confirmCharacteristic = null;
						};
					alert.accepted +=  delegate()
						{
							tank.pendingUpgrade = true;
							confirmPurchase = false;
							StartCoroutine(serverBuyTankCharacteristic());
						};
				}
				else{
					needPointsPopup();
				}
			}
		}
		else if(displayingType == DisplayType.Pilot){
			if(current == max){
				alert.ShowAlert(false, LanguageScript.Instance.getLanguage("SpecToMax"));
				return;
			}
			if(current != max && !pilot.pendingUpgrade && !confirmPurchase){
				if(pilot.price <= SmartFoxManager.Instance.savings){
					confirmCharacteristic = characteristic;
					confirmPurchase = true;
					alert.ShowAlert(true, LanguageScript.Instance.getLanguage("ItWillCost")+" "+
					                              Mathf.RoundToInt(pilot.price)+LanguageScript.Instance.getLanguage("Proceed"));
					alert.canceled +=  delegate()
						{
							confirmPurchase = false;
							confirmCharacteristic = null;
						};
					alert.accepted +=  delegate()
						{
							pilot.pendingUpgrade = true;
							confirmPurchase = false;
							StartCoroutine(serverBuyPilotCharacteristic());
						};
				}
				else{
					needPointsPopup();
				}
			}
		}

	}


	/// <summary>
	/// Posts the plane id and characteristic with the login fields, then applies the reply. A reply
	/// such as ok,3,speed,4,1200 (any first field but error) sets savings to 1200, writes 4 under
	/// speed in plane 3's cache entry, and reloads the shown plane from the cache. A reply starting
	/// with error changes nothing.
	/// </summary>
	IEnumerator serverBuyAirplaneCharacteristic()
	{
		Debug.LogError("buying airplane characteristic:"+confirmCharacteristic);
        WWWForm form = new WWWForm();
		form.AddField( "version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idaviones", airplane.idaviones);
        // The characteristic is copied into the form before the yield, so a later change to
        // confirmCharacteristic does not alter this request.
        form.AddField("characteristic", confirmCharacteristic);
		// The using block disposes the request after the reply has been handled.
		using(WWW serverWWW = new WWW (SmartFoxManager.parentUrl+"/server/buycharacteristic.php", form)){
			yield return serverWWW;
			Debug.LogError("received from server");
			if (string.IsNullOrEmpty (serverWWW.error)) {
				string content = serverWWW.text.Trim ();
				Debug.LogError("content:"+content);
				if(!string.IsNullOrEmpty(content)){
					string[] list = content.Split(',');
					int i=0;
					if(list[i++]!="error"){
						int idaviones = int.Parse(list[i++]);
						string charac = list[i++];
						int newValue = int.Parse(list[i++]);
						int savings = int.Parse(list[i++]);
						SmartFoxManager.Instance.savings = savings;
						SmartFoxManager.airplaneCharacteristics.GetSFSObject(SmartFoxManager.findAirplaneIndex(idaviones)).PutInt(charac, newValue);
						airplane.UpdateCharacteristics();
						RepositionAll();
					}
				}
			} else {
				Debug.LogError ("Error purchasing characteristic:" + serverWWW.error);
			}
			// A refusal or a network error leaves the item ready for another try.
			if(airplane.pendingUpgrade) { airplane.pendingUpgrade = false; RepositionAll(); }
		}
	}

	/// <summary>
	/// The same exchange as the plane upgrade, for the shown tank. The tank id in the reply picks
	/// the entry in tankCharacteristics.
	/// </summary>
	IEnumerator serverBuyTankCharacteristic()
	{
        WWWForm form = new WWWForm();
		form.AddField( "version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idtanks", tank.idtanks);
        form.AddField("characteristic", confirmCharacteristic);
		using(WWW serverWWW = new WWW (SmartFoxManager.parentUrl+"/server/buytankcharacteristic.php", form)){
			yield return serverWWW;
			if (string.IsNullOrEmpty (serverWWW.error)) {
				string content = serverWWW.text.Trim ();
				if(!string.IsNullOrEmpty(content)){
					string[] list = content.Split(',');
					int i=0;
					if(list[i++]!="error"){
						int idtanks = int.Parse(list[i++]);
						string charac = list[i++];
						int newValue = int.Parse(list[i++]);
						int savings = int.Parse(list[i++]);
						SmartFoxManager.Instance.savings = savings;
						SmartFoxManager.tankCharacteristics.GetSFSObject(SmartFoxManager.findTankIndex(idtanks)).PutInt(charac, newValue);
						tank.UpdateCharacteristics();
						RepositionAll();
					}
				}
			} else {
				Debug.LogError ("Error purchasing characteristic:" + serverWWW.error);
			}
			if(tank.pendingUpgrade) { tank.pendingUpgrade = false; RepositionAll(); }
		}
	}

	/// <summary>
	/// The same exchange for the pilot, keyed by idpilots in pilotCharacteristics.
	/// </summary>
	IEnumerator serverBuyPilotCharacteristic()
	{
		Debug.LogError("buy pilot characteristic:"+confirmCharacteristic);
        WWWForm form = new WWWForm();
		form.AddField( "version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idpilots", pilot.idpilots);
        form.AddField("characteristic", confirmCharacteristic);
		using(WWW serverWWW = new WWW (SmartFoxManager.parentUrl+"/server/buypilotcharacteristic.php", form)){
			yield return serverWWW;
			Debug.LogError("serverBuyPilotCharacteristic");
			if (string.IsNullOrEmpty (serverWWW.error)) {
				string content = serverWWW.text.Trim ();
				Debug.LogError("serverBuyPilotCharacteristic:"+content);
				if(!string.IsNullOrEmpty(content)){
					string[] list = content.Split(',');
					int i=0;
					if(list[i++]!="error"){
						int idpilots = int.Parse(list[i++]);
						string charac = list[i++];
						int newValue = int.Parse(list[i++]);
						int savings = int.Parse(list[i++]);
						SmartFoxManager.Instance.savings = savings;
						SmartFoxManager.pilotCharacteristics.GetSFSObject(SmartFoxManager.findPilotIndex(idpilots)).PutInt(charac, newValue);
						pilot.UpdateCharacteristics();
						RepositionAll();
					}
				}
			} else {
				Debug.LogError ("Error purchasing characteristic:" + serverWWW.error);
			}
			if(pilot.pendingUpgrade) { pilot.pendingUpgrade = false; RepositionAll(); }
		}
	}

	/// <summary>
	/// Asks for confirmation at the full price and starts the purchase on accept. A tank first
	/// requires a parachute, as in confirmPurchasePopup; the pilot view offers nothing to buy.
	/// </summary>
	public void BuyAirplane(){
		Debug.LogError("buy airplane called");
		if(displayingType == DisplayType.Airplane){
			alert.ShowAlert(true, LanguageScript.Instance.getLanguage("ItWillCost")+" "+airplane.price+LanguageScript.Instance.getLanguage("Proceed"));
			alert.accepted +=  delegate()
			{
				// pendingPurchase makes RepositionAll hide the buy and continue buttons until the
				// reply arrives.
				airplane.pendingPurchase = true;
				StartCoroutine(serverBuyAirplane());
			};
		}
		else if(displayingType == DisplayType.Tank){
			if(pilot.parachute == 0){
				alert.ShowAlert(true,LanguageScript.Instance.getLanguage("BeforeTank"));
				alert.accepted +=  delegate()
				{
					buyParachute();
				};
			}
			else{
				alert.ShowAlert(true, LanguageScript.Instance.getLanguage("ItWillCost")+" "+tank.price+LanguageScript.Instance.getLanguage("Proceed"));
				alert.accepted +=  delegate()
				{
					tank.pendingPurchase = true;
					StartCoroutine(serverBuyTank());
				};
			}
		}
		else if(displayingType == DisplayType.Pilot){

		}
	}
	
	/// <summary>
	/// Posts the plane id. A reply of the form status,id,savings, with any status but error,
	/// updates savings and sets that plane's slot in airplaneBought to 1 before the shown plane
	/// reloads. The pending flag is cleared afterwards in every outcome.
	/// </summary>
	IEnumerator serverBuyAirplane()
	{
        WWWForm form = new WWWForm();
		form.AddField( "version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idaviones", airplane.idaviones);
		using(WWW serverWWW = new WWW (SmartFoxManager.parentUrl+"/server/buyairplane.php", form)){
			yield return serverWWW;
			if (string.IsNullOrEmpty (serverWWW.error)) {
				string content = serverWWW.text.Trim ();
				if(!string.IsNullOrEmpty(content)){
					string[] list = content.Split(',');
					int i=0;
					if(list[i++]!="error"){
						int idaviones = int.Parse(list[i++]);
						int savings = int.Parse(list[i++]);
						SmartFoxManager.Instance.savings = savings;
						SmartFoxManager.airplaneBought[SmartFoxManager.findAirplaneIndex(idaviones)] = 1;
						airplane.UpdateCharacteristics();
						RepositionAll();
					}
				}
			} else {
				Debug.LogError ("Error purchasing characteristic:" + serverWWW.error);
			}
			if(airplane.pendingPurchase) { airplane.pendingPurchase = false; RepositionAll(); }
		}
	}

	/// <summary>
	/// The tank version of serverBuyAirplane. Setting tankBought to 1 lets
	/// TankInfo.UpdateCharacteristics read the tank as bought, so RepositionAll then shows
	/// continue.
	/// </summary>
	IEnumerator serverBuyTank()
	{
        WWWForm form = new WWWForm();
		form.AddField( "version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idtanks", tank.idtanks);
		using(WWW serverWWW = new WWW (SmartFoxManager.parentUrl+"/server/buytank.php", form)){
			yield return serverWWW;
			if (string.IsNullOrEmpty (serverWWW.error)) {
				string content = serverWWW.text.Trim ();
				if(!string.IsNullOrEmpty(content)){
					string[] list = content.Split(',');
					int i=0;
					if(list[i++]!="error"){
						int idtanks = int.Parse(list[i++]);
						int savings = int.Parse(list[i++]);
						SmartFoxManager.Instance.savings = savings;
						SmartFoxManager.tankBought[SmartFoxManager.findTankIndex(idtanks)] = 1;
						tank.UpdateCharacteristics();
						RepositionAll();
					}
				}
			} else {
				Debug.LogError ("Error purchasing characteristic:" + serverWWW.error);
			}
			if(tank.pendingPurchase) { tank.pendingPurchase = false; RepositionAll(); }
		}
	}
	
	/// <summary>
	/// Refreshes the stat bars for the shown category, then decides which action control appears.
	/// In multiplayer the first matching case wins: owned shows continue, a pending purchase waits,
	/// a rank too low shows the lock, an affordable item shows the buy button, and otherwise the
	/// price takes requiredColor. Single player only checks which of its two planes is shown.
	/// </summary>
	public void RepositionAll(){
		if(displayingType == DisplayType.Airplane){
			speed.setBars(airplane.speed, airplane.maxSpeed);
			man.setBars(airplane.agilidad, airplane.maxAgilidad);
			arm.setBars(airplane.armament, airplane.maxArmament);
			bomb.setBars(airplane.bomb, airplane.maxBomb);
			fuel.setBars(airplane.fuel, airplane.maxFuel);
			unlockGameButton.gameObject.SetActive(false);
			buyAirplaneButton.gameObject.SetActive(false);
			if(!singlePlayer){
				if(SmartFoxManager.allowPurchases){
					purchaseButton.gameObject.SetActive(true);
				}
				if(airplane.bought){
					if(lockedLabel.active){
						lockedLabel.SetActive(false);
					}
					continueButton.gameObject.SetActive(true);
				}
				else if(airplane.pendingPurchase){
					continueButton.gameObject.SetActive(false);
					buyAirplaneButton.gameObject.SetActive(false);
					// The purchase counts as done as soon as airplaneBought at the plane's index
					// holds anything but -1.
					if(SmartFoxManager.airplaneBought[airplane.index] != -1){
						airplane.pendingPurchase = false;
						airplane.bought = true;
						pricelb.Text = LanguageScript.Instance.getLanguage("InHangar");
						youhavelb.Text = SmartFoxManager.Instance.savings.ToString("#,0");
						continueButton.gameObject.SetActive(true);
					}
				}
				else if(airplane.minRank > SmartFoxManager.Instance.rankId){
					if(!lockedLabel.active){
						lockedLabel.SetActive(true);
					}
					// A locked plane also takes requiredColor when it is too expensive, but it
					// never offers the buy button.
					if(airplane.price > SmartFoxManager.Instance.savings && pricelb.Color != requiredColor){
						pricelb.Color = requiredColor;
					}
				}
				else if(airplane.price <= SmartFoxManager.Instance.savings){
					if(lockedLabel.active){
						lockedLabel.SetActive(false);
					}
					continueButton.gameObject.SetActive(false);
					buyAirplaneButton.gameObject.SetActive(true);
					buyAirplaneButton.Text = LanguageScript.Instance.getLanguage("BuyAirplane");
				}
				else if(airplane.price > SmartFoxManager.Instance.savings && pricelb.Color != requiredColor){
					pricelb.Color = requiredColor;
				}
			}
			else{
				buyAirplaneButton.gameObject.SetActive(false);
				// Only the second single-player plane is locked. On it, continue stays hidden, as
				// SelectPlane left it.
				if(resourceIndex != 1){
					if(lockedLabel.active){
						lockedLabel.SetActive(false);
					}
					continueButton.gameObject.SetActive(true);
					unlockGameButton.gameObject.SetActive(false);
				}
				else if(!lockedLabel.active){
					lockedLabel.SetActive(true);
				}
			}
		}

		else if(displayingType == DisplayType.Tank){
			tankSpeed.setBars(tank.speed, tank.maxSpeed);
			tankMan.setBars(tank.agilidad, tank.maxAgilidad);
			tankDistance.setBars(tank.distance, tank.maxDistance);
			tankDamage.setBars(tank.damage, tank.maxDamage);
			tankReload.setBars(tank.reload, tank.maxReload);
			tankFuel.setBars(tank.fuel, tank.maxFuel);
			unlockGameButton.gameObject.SetActive(false);
			buyAirplaneButton.gameObject.SetActive(false);
			// Tanks follow the same order of cases as planes, but have no single-player branch.
			if(SmartFoxManager.allowPurchases){
				purchaseButton.gameObject.SetActive(true);
			}
			if(tank.bought){
				if(lockedLabel.active){
					lockedLabel.SetActive(false);
				}
				continueButton.gameObject.SetActive(true);
			}
			else if(tank.pendingPurchase){
				continueButton.gameObject.SetActive(false);
				buyAirplaneButton.gameObject.SetActive(false);
				if(SmartFoxManager.tankBought[tank.index] != -1){
					tank.pendingPurchase = false;
					tank.bought = true;
					pricelb.Text = LanguageScript.Instance.getLanguage("InHangar");
					youhavelb.Text = SmartFoxManager.Instance.savings.ToString("#,0");
					continueButton.gameObject.SetActive(true);
				}
			}
			else if(tank.minRank > SmartFoxManager.Instance.rankId){
				if(!lockedLabel.active){
					lockedLabel.SetActive(true);
				}
				if(tank.price > SmartFoxManager.Instance.savings && pricelb.Color != requiredColor){
					pricelb.Color = requiredColor;
				}
			}
			else if(tank.price <= SmartFoxManager.Instance.savings){
				if(lockedLabel.active){
					lockedLabel.SetActive(false);
				}
				continueButton.gameObject.SetActive(false);
				buyAirplaneButton.gameObject.SetActive(true);
				buyAirplaneButton.Text = LanguageScript.Instance.getLanguage("BuyTank");
			}
			else if(tank.price > SmartFoxManager.Instance.savings && pricelb.Color != requiredColor){
				pricelb.Color = requiredColor;
			}
		}
		else if(displayingType == DisplayType.Pilot){
			pilotParachute.setBars(pilot.parachute, pilot.maxParachute);
			// Pilot rows unlock in sequence: weapon shows only after a parachute, and armament
			// only after a weapon. Example: parachute 1 with weapon 0 shows the parachute and
			// weapon rows but hides armament.
			if(pilot.parachute == 0){
				pilotWeapon.transform.parent.gameObject.SetActive(false);
				pilotArmament.transform.parent.gameObject.SetActive(false);
			}
			else{
				pilotWeapon.transform.parent.gameObject.SetActive(true);
				pilotWeapon.setBars(pilot.weapon, pilot.maxWeapon);
				if(pilot.weapon == 0){
					pilotArmament.transform.parent.gameObject.SetActive(false);
				}
				else{
					pilotArmament.transform.parent.gameObject.SetActive(true);
					pilotArmament.setBars(pilot.armament, pilot.maxArmament);
				}
			}
			unlockGameButton.gameObject.SetActive(false);
			buyAirplaneButton.gameObject.SetActive(false);
			if(SmartFoxManager.allowPurchases){
				purchaseButton.gameObject.SetActive(true);
			}
			if(lockedLabel.active){
				lockedLabel.SetActive(false);
			}
			continueButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Handles only joystick and back input. It does nothing until the screen is enabled, the
	/// camera is on and no alert is open, so open popups keep the input to themselves.
	/// </summary>
	public void OnGUI(){
		if(airplane == null || !doneEnabled){
			return;
		}
		if(!cameraSelectPlane.enabled){
			return;
		}
		if(alert.Visible){
			return;
		}
		if(InputManager.IsOnGUIBackPressed()){
			GoBackToServerList();
			return;
		}
		if(InputManager.canHaveHardwareJoystick){
			if(InputManager.leftPressed()){
				// At plane index 0, left moves focus back one button instead of paging; otherwise
				// it pages back. Right pages while the right arrow is visible, and moves focus on
				// after that.
				if(resourceIndex <1){
					tabIndex--;
					SelectButton();
				}
				else{
					PrevButton();
				}
			}
			else if(InputManager.rightPressed()){
				if(right.gameObject.activeSelf){
					NextButton();
				}
				else{
					tabIndex++;
					SelectButton();
				}
			}
			else if(InputManager.upPressed()){
				tabIndex--;
				SelectButton();
			}
			else if(InputManager.downPressed()){
				tabIndex++;
				SelectButton();
			}
			else if(InputManager.selectOnGUIPressed()){
				// Select fakes a tap on the focused control, so the control reacts as it would to
				// a touch.
				POINTER_INFO pi = new POINTER_INFO();
				pi.isTap = true;
				pi.evt = POINTER_INFO.INPUT_EVENT.TAP;
				UIManager.instance.FocusObject = buttons[tabIndex];
				buttons[tabIndex].OnInput(ref pi);
			}
		}
	}

	/// <summary>
	/// Guards against two confirmations at once. It is set when the cost dialog opens and cleared
	/// on cancel or accept.
	/// </summary>
	public bool confirmPurchase = false;
	public string confirmCharacteristic = null;
	/// <summary>
	/// Re-entry flag for ContinueButtonPressed; it is set on entry and cleared before the method
	/// returns.
	/// </summary>
	private bool pressedContinue;
	/// <summary>
	/// The mission manager's loading text. It is shown when leaving this screen and hidden again if
	/// the connection drops afterwards.
	/// </summary>
	GUIText loading{
		get{
			return GameManager.Instance().mmanager.loadingText;
		}
	}


	/// <summary>
	/// Sends the chosen plane and paint ids as strings under the keys o and t in an airplane
	/// extension request. Without a connection it starts one instead, and nothing is sent in that
	/// call.
	/// </summary>
	public void SendNetworkConnection(){
		if(SmartFoxManager.IsConnected()){
			ISFSObject gameParameters = new SFSObject();
			gameParameters.PutUtfString("o", ""+airplane.idaviones);
			gameParameters.PutUtfString("t", ""+paintInfo.idPaint);
			SmartFoxManager.Connection.Send(new ExtensionRequest("airplane", gameParameters));
			SmartFoxManager.Log("sending network connection resource:"+resourceIndex+" id:"+airplane.idaviones+" texture:"+paintInfo.idPaint);
		}
		else{
			connectMe();
		}
	}

	/// <summary>
	/// Delegates to the manager. A null result makes it refresh this menu's listeners so the coming
	/// connection events reach it, and the result is returned unchanged.
	/// </summary>
	public string connectMe(){
		SmartFoxManager.Log("TextureUploaderMenu.cs ConnectMe()");
		string result = SmartFoxManager.Instance.connectMe();
		if(result == null){
			SmartFoxManager.Log("connectme result null");
			UnregisterSFSSceneCallbacks();
			RegisterSFSSceneCallbacks();
		}
		return result;
	}

	/// <summary>
	/// Resets the match options kept in SmartFoxManager to their defaults, then asks for side a or
	/// b according to isFriend. The answer arrives as the team command in OnExtensionResponse.
	/// </summary>
	public void RequestRoom(){
		SmartFoxManager.Log("TextureUploaderMenu Requesting to join room");
		UnregisterSFSSceneCallbacks();
		RegisterSFSSceneCallbacks();
		SmartFoxManager.zepBegins = -1;
		SmartFoxManager.carrierBegins = -1;
		SmartFoxManager.bombCarriers = false;
		SmartFoxManager.allVsAll = false;
		SmartFoxManager.hangarsEnabled = true;
		ISFSObject gameParameters = new SFSObject();
		gameParameters.PutUtfString("o", isFriend?"a":"b");
		SmartFoxManager.Connection.Send(new ExtensionRequest("team", gameParameters));
	}
	
	/// <summary>
	/// Multiplayer needs an owned plane: it shows the loading text, tears the scene down, and sends
	/// the selection 0.1 s later through Invoke, on a later frame. Single player loads the mission
	/// at once, passing true when the first plane is chosen.
	/// </summary>
	public void ContinueButtonPressed(){
		if(pressedContinue){
			return;
		}
		pressedContinue = true;
		if(!singlePlayer){
			if(airplane.bought){
				loading.enabled = true;

				hideMe();
				Invoke("SendNetworkConnection", 0.1f);
			}
			else{
				alert.ShowAlert(false, LanguageScript.Instance.getLanguage("NotAllowedPlane"));
			}
		}
		else{
			loading.enabled = true;
			hideMe();
			GameManager.Instance().mmanager.LoadSinglePlayerMissionWithSelectedPlane(resourceIndex == 0);
		}
		pressedContinue = false;
		SmartFoxManager.Log("saliendo continuepress");
	}

	public void UnlockLevelOne(){
		SmartFoxManager.Log("unlock level pressed");
		if(SmartFoxManager.IsConnected()){
			UnregisterSFSSceneCallbacks();
			SmartFoxManager.Instance.Disconnect();
		}
		GameManager.Instance().DisplayPanelInMenu("InviteOrPurchase");
	}

	/// <summary>
	/// SmartFox queues its events until ProcessEvents is called, so every listener in this class
	/// runs from here, on the main thread, at the physics step rate.
	/// </summary>
	void FixedUpdate()
	{
		if (SmartFoxManager.IsInitialized() && SmartFoxManager.Connection != null)
		{
			SmartFoxManager.Connection.ProcessEvents();
		}
	}

	/// <summary>
	/// Uses the same disconnect-first order as the purchase buttons, then returns to the main menu
	/// panel.
	/// </summary>
	public void GoBackToServerList(){
		SmartFoxManager.Log("gobacktoserverlist");
		if(SmartFoxManager.IsConnected()){
			SmartFoxManager.Log("was connected");
			UnregisterSFSSceneCallbacks();
			SmartFoxManager.Instance.Disconnect();
		}
		GameManager.Instance().DisplayPanelInMenu("Menu");
	}
	
	/// <summary>
	/// Removes the listeners, so a destroyed menu no longer receives connection events.
	/// </summary>
	public void OnDestroy() {
		UnregisterSFSSceneCallbacks();
	}	

	#region Simple Fox Unity extension

 	/// <summary>
 	/// Dispatches server commands by the cmd string. team fills the caches and activates the
 	/// screen; bought and boughtCharacteristic update savings and caches locally; boughtPoints
 	/// lowers boughtPoints; reg stores registration preferences. Any other command is ignored.
 	/// </summary>
 	public void OnExtensionResponse(BaseEvent evt) {
        SmartFoxManager.Log("airplaneselectionmenu extension response:");
        string cmd = (string)evt.Params["cmd"];
        SmartFoxManager.Log("airplaneselectionmenu extension response cmd:"+cmd);
        ISFSObject response = (SFSObject)evt.Params["params"];
        if(cmd == "team"){
            string team = response.GetUtfString("type");
            Debug.Log("team:"+team);
            SmartFoxManager.Log("I'll be team:"+team);
            // A true freepass stores registration preferences. Under one platform flag it stores a
            // date one day ahead in yyyy-MM-dd form plus a Lifetime entry; otherwise it stores the
            // plain yes marker.
            if(response.ContainsKey("freepass")){
            	if(response.GetBool("freepass")){
            		SmartFoxManager.Log("freepass");
            		if(SmartFoxManager.amazon){
		            	PlayerPrefs.SetString("dogfightregistration", System.DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
		            	PlayerPrefs.SetString("Lifetime", "yes");
		            }
		            else{
		            	PlayerPrefs.SetString("dogfightregistration", "yes");
		            }
		            PlayerPrefs.Save();
            	}
            }
            if(response.ContainsKey("savings")){
            	SmartFoxManager.Log("savings");
	            SmartFoxManager.Instance.savings = response.GetInt("savings");
            }
            // Only the planes key is tested. The tank, pilot and paint arrays are read along with
            // it, and the earlier caches stay in use when it is missing.
            if(response.ContainsKey("planes")){
            	SmartFoxManager.Log("planes");
	            SmartFoxManager.pilots = response.GetIntArray("pilots");
	            SmartFoxManager.pilotCharacteristics = response.GetSFSArray("pilotcharacteristic");

	            SmartFoxManager.tanks = response.GetIntArray("tanks");
	            SmartFoxManager.tankPrices = response.GetIntArray("tankprices");
	            SmartFoxManager.tankBought = response.GetIntArray("tankbought");
	            SmartFoxManager.tankMinrank = response.GetIntArray("tankminrank");
	            SmartFoxManager.tankCharacteristics = response.GetSFSArray("tankcharacteristic");

	            SmartFoxManager.planes = response.GetIntArray("planes");
	            SmartFoxManager.airplanePrices = response.GetIntArray("prices");
	            SmartFoxManager.airplaneBought = response.GetIntArray("bought");
	            SmartFoxManager.airplaneMinrank = response.GetIntArray("minrank");
	            SmartFoxManager.airplaneCharacteristics = response.GetSFSArray("characteristic");
	            SmartFoxManager.airplanePaints = response.GetSFSArray("airplanepaints");
            }
            else{
            	SmartFoxManager.Log("no planes");
            }
            SmartFoxManager.Instance.boughtMonthly = null;
            SmartFoxManager.Log("activateteam");
            // Team a is the friend side. SendNetworkConnection follows at once and sends the plane
            // that SelectPlane has just chosen.
            ActivateWithTeam(team == "a");
            SendNetworkConnection();
            SmartFoxManager.Log("out activateteam");
        }
        else if(cmd=="bought"){
        	if(response.ContainsKey("idaviones")){
	            // Charges the full price from the plane price cache, unlike the half price used
	            // for boughtCharacteristic.
	            SmartFoxManager.Instance.savings =  SmartFoxManager.Instance.savings-SmartFoxManager.airplanePrices[SmartFoxManager.findAirplaneIndex(response.GetInt("idaviones"))];
	            SmartFoxManager.airplaneBought[SmartFoxManager.findAirplaneIndex(response.GetInt("idaviones"))] = 1;
            }
        }
        else if(cmd=="boughtCharacteristic"){
        	if(response.ContainsKey("idaviones")){
	            // This path charges half the price, as quoted, while the HTTP upgrade path relies
	            // on the savings returned by the server.
	            SmartFoxManager.Instance.savings =  SmartFoxManager.Instance.savings-SmartFoxManager.airplanePrices[SmartFoxManager.findAirplaneIndex(response.GetInt("idaviones"))]/2;
	            SmartFoxManager.airplaneCharacteristics.GetSFSObject(SmartFoxManager.findAirplaneIndex(response.GetInt("idaviones"))).PutInt(response.GetUtfString("characteristic"), response.GetInt("value"));
	            airplane.UpdateCharacteristics();
	        }
        }
        else if(cmd=="boughtPoints"){
        	if(response.ContainsKey("points")){
	            // The points arrive as an amount to subtract from the stored boughtPoints.
	            SmartFoxManager.Instance.boughtPoints =  SmartFoxManager.Instance.boughtPoints - response.GetInt("points");
	        }
        }
        else if(cmd == "reg"){
            Debug.Log("recibi reg");
            if(!SmartFoxManager.amazon){
            	PlayerPrefs.SetString("dogfightregistration", "yes");
            }
            if(response.ContainsKey("subscription")){
	            // The reply names both the preference key and its value.
	            PlayerPrefs.SetString(response.GetUtfString("subscription"), response.GetUtfString("value"));
        	}
            PlayerPrefs.Save();

        }
        SmartFoxManager.Log("done with extension response");
    }

	/// <summary>
	/// Does nothing when there is no connection. RegisterSFSSceneCallbacks runs it before adding,
	/// so removing handlers that are not attached is part of its normal use.
	/// </summary>
	private void UnregisterSFSSceneCallbacks()
	{
		SmartFoxManager.Log("airplaneselectionmenu: unregistering");
		SmartFox sfs = SmartFoxManager.Connection;
		if(sfs!=null){
			sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
	        sfs.RemoveEventListener(SFSEvent.LOGOUT, OnLogout);
			sfs.RemoveEventListener(SFSEvent.CONNECTION, OnConnection);
			sfs.RemoveEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
			sfs.RemoveEventListener(SFSEvent.ROOM_JOIN , OnJoinRoom);
        }
	}
	
	/// <summary>
	/// Starts by removing the handlers, so calling it twice does not register each handler twice.
	/// </summary>
	private void RegisterSFSSceneCallbacks()
	{
		UnregisterSFSSceneCallbacks();
		SmartFoxManager.Log("airplaneselectionmenu: registering");
		SmartFox sfs = SmartFoxManager.Connection;
		if(sfs!=null){
			sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
			sfs.AddEventListener(SFSEvent.LOGOUT, OnLogout);
			sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
			sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
			sfs.AddEventListener(SFSEvent.ROOM_JOIN , OnJoinRoom);
        }
	}

	private void OnLogout(BaseEvent evt)
	{
		SmartFoxManager.Log("Log out");
		UnregisterSFSSceneCallbacks();
	}
	
	/// <summary>
	/// On failure it drops the listeners and the connection, deletes the stored serverip
	/// preference, and returns to the main menu.
	/// </summary>
	public void OnConnection(BaseEvent evt)
	{
		bool success = (bool)evt.Params["success"];
        string error = null;
        if(evt.Params.Contains("errorMessage")){
        	error = (string)evt.Params["errorMessage"];
        }
		SmartFoxManager.Log("airplaneselectionmenu.cs: On Connection callback got success: " + success + " (error : <" + error + ">)");
		
		if(success){
			SmartFoxManager.Log("airplaneselectionmenu Connected");
		}
		else{
	        SmartFoxManager.Log("airplaneselectionmenu error connecting:"+error);
			UnregisterSFSSceneCallbacks();
			SmartFoxManager.Connection.Disconnect();
			SmartFoxManager.Log("airplaneselectionmenu Connection Error: " + error);
			if(PlayerPrefs.HasKey("serverip")){
				PlayerPrefs.DeleteKey("serverip");
			}
			PlayerPrefs.Save();
			GameManager.Instance().DisplayPanelInMenu("Menu");
		}
	}
	
	/// <summary>
	/// Returns to the menu only after hideMe has nulled the terrain, that is once continue was
	/// pressed. Before that, the selection screen stays up.
	/// </summary>
	private void OnConnectionLost(BaseEvent evt)
	{
		UnregisterSFSSceneCallbacks();
		if(terrain==null){
			loading.enabled = false;
			GameManager.Instance().DisplayPanelInMenu("Menu");
		}
	}

	/// <summary>
	/// A game room starts the match. Any other room is treated as the lobby: the password
	/// preference is saved or cleared as savePassword says, and the team request is sent.
	/// </summary>
	public void OnJoinRoom(BaseEvent evt) {
		Sfs2X.Entities.Room newRoom = (Sfs2X.Entities.Room)evt.Params["room"];
	    if(newRoom.IsGame) {
			SmartFoxManager.Log("Joining game room " + newRoom.Name);
			UnregisterSFSSceneCallbacks();
			ActivateMultiplayer();
		}
		else{
			if(SmartFoxManager.Instance.savePassword){
				PlayerPrefs.SetString("password", SmartFoxManager.Instance.password);
			}
			else{
				PlayerPrefs.SetString("password", string.Empty);
				SmartFoxManager.Instance.password = string.Empty;
			}
			SmartFoxManager.SetBool("savePassword", SmartFoxManager.Instance.savePassword);
			SmartFoxManager.Log("TextureUploaderMenu Not game, Joining Lobby " + newRoom.Name);
			RequestRoom();
		}
	}
	
	/// <summary>
	/// Hands control to the mission manager. The listeners go first so this menu gets no further
	/// events, then the music stops and the manager starts multiplayer.
	/// </summary>
	private void ActivateMultiplayer(){
		SmartFoxManager.Log("activatemultiplayer");
		UnregisterSFSSceneCallbacks();
		GameManager.Instance().StopMusic();
		GameManager.Instance().mmanager.gameObject.SetActive(true);
		GameManager.Instance().mmanager.missionIntro.SetActiveRecursively(true);
		GameManager.Instance().mmanager.Multiplayer();
	}
	#endregion
	/// <summary>
	/// Opens the paint panel over the plane panel and hides the plane arrows, so planes cannot be
	/// paged while paints are browsed.
	/// </summary>
	public void DisplayPaint(){
		originalPaint = resourcePaintIndex;
		GameManager.Instance().PlayClick ();
		airplaneTopRightPanel.SetActive (false);
		airplaneTopRightPaintPanel.SetActive (true);
		left.gameObject.SetActive(false);
		right.gameObject.SetActive(false);
		SelectPaint ();
	}

	/// <summary>
	/// Restores and saves again the paint that was active when the panel opened, repaints the
	/// model, and returns to the plane panel. Continue reappears only for an owned plane.
	/// </summary>
	public void CancelPaint(){
		GameManager.Instance().PlayClick ();
		resourcePaintIndex = originalPaint;
		PlayerPrefs.SetInt ("resourcePaintIndex"+airplane.idaviones, resourcePaintIndex);
		PlayerPrefs.Save ();
		paintInfo = airplane.paints [resourcePaintIndex];
		ChangeTexture(paintInfo.idPaint);
		airplaneTopRightPanel.SetActive (true);
		airplaneTopRightPaintPanel.SetActive (false);
		leftPaint.gameObject.SetActive(false);
		rightPaint.gameObject.SetActive(false);
		ShowArrows ();
		if(airplane.bought){
			continueButton.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Hides its own button at once so a second tap cannot start another request; the purchase
	/// coroutine shows it again in every outcome. A paint already owned is confirmed as the
	/// selection instead, and the panel closes.
	/// </summary>
	public void BuyPaint(){
		GameManager.Instance ().PlayClick ();
		buyPaintButton.gameObject.SetActive (false);
		if(!paintInfo.bought){
			StartCoroutine (serverBuyAirplanePaint ());
		}
		else{
			PlayerPrefs.SetInt ("resourcePaintIndex"+airplane.idaviones, resourcePaintIndex);
			PlayerPrefs.Save ();
			paintInfo = airplane.paints [resourcePaintIndex];
			ChangeTexture(paintInfo.idPaint);
			airplaneTopRightPanel.SetActive (true);
			airplaneTopRightPaintPanel.SetActive (false);
			leftPaint.gameObject.SetActive(false);
			rightPaint.gameObject.SetActive(false);
			ShowArrows ();
			if(airplane.bought){
				continueButton.gameObject.SetActive (true);
			}
		}
	}

	/// <summary>
	/// A reply of the form status,idpaint,idaviones,savings marks every paint with that id as
	/// bought in both plane arrays, not only on the shown plane. The button switches to Select only
	/// if the bought paint is still the one shown.
	/// </summary>
	IEnumerator serverBuyAirplanePaint()
	{
		Debug.LogError("buying airplane paint:"+paintInfo.idPaint);
        WWWForm form = new WWWForm();
		form.AddField( "version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("idaviones", airplane.idaviones);
		form.AddField("idpaint", paintInfo.idPaint);
		using(WWW serverWWW = new WWW (SmartFoxManager.parentUrl+"/server/buyplanepaint.php", form)){
			yield return serverWWW;
			Debug.LogError("received from server");
			if (string.IsNullOrEmpty (serverWWW.error)) {
				string content = serverWWW.text.Trim ();
				Debug.LogError("content:"+content);
				if(!string.IsNullOrEmpty(content)){
					string[] list = content.Split(',');
					int i=0;
					if(list[i++]!="error"){
						int idpaint = int.Parse(list[i++]);
						int idaviones = int.Parse(list[i++]);
						int savings = int.Parse(list[i++]);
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
					}
					else{
						buyPaintButton.gameObject.SetActive (true);
					}
				}
				else{
					buyPaintButton.gameObject.SetActive (true);
				}
			} else {
				buyPaintButton.gameObject.SetActive (true);
				Debug.LogError ("Error purchasing characteristic:" + serverWWW.error);
			}
		}
	}

	/// <summary>
	/// Used only with projector shadows: the CharacterShadow on lightSource is pointed at the new
	/// model and enabled. Other shadow modes leave it untouched.
	/// </summary>
	private void ActivateShadow(){
		if(QualityManager.Instance.qualityLevel.shadows == QualityManager.ShadowType.Projector){
			if(displayingObject == null)
				return;
			if (lightSource != null) {
				CharacterShadow shadow = lightSource.GetComponent<CharacterShadow>();
				if(shadow != null){
					shadow.target = displayingObject;
					shadow.enabled= true;
				}
			}
		}
	}
}
