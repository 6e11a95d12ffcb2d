/*
 * Keeps the player's single active MovingCharacter component (airplane, tank, parachuter or FPS)
 * on this object and passes most gameplay calls on to it. It also swaps that component when the
 * HUD type changes, handing the old vehicle's visual to a detached physics object. On each physics
 * step it draws enemy, carrier and friend icons on the minimap, places edge arrows for enemies
 * outside the camera view, and switches far objects off. In multiplayer, Start reads room
 * variables into SmartFoxManager mode flags, may begin a network mode, and then calls
 * DelayedStart. DelayedStart finds the ShowHideAirplane (sc) that every Init method relies on,
 * creates the airplane character and sets initialized, which FixedUpdate waits for.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Variables;

public class MovingAirplane : MonoBehaviour {
	public Transform enemyFlagPosition, friendFlagPosition;

	public SetScreen screenManager;
	public Underwater underWater;
	public CarrierCountDown countDown;
	public Transform takeoff;
	public Transform takeoffenemy;
	public LoadOnEnable[] carriersLoadOnEnable;
	
	/// <summary>
	/// Cache for the carriers property; stays null until that property is first read.
	/// </summary>
	CarrierMultiplayerMove[] privCarriers=null;
	/// <summary>
	/// Built on first read and reused afterwards. The getter needs at least two
	/// carriersLoadOnEnable entries, forces both to load and activate, then takes the first
	/// CarrierMultiplayerMove under each (inactive children included).
	/// </summary>
	public CarrierMultiplayerMove[] carriers {
		get {
			if(privCarriers!=null) {
				return privCarriers;
			}
			privCarriers=new CarrierMultiplayerMove[2];
			
			//loadonenable sorts itself by name/pos
			carriersLoadOnEnable[0].LoadImmediately();
			carriersLoadOnEnable[0].gameObject.SetActiveRecursively(true);
			carriersLoadOnEnable[1].LoadImmediately();
			carriersLoadOnEnable[1].gameObject.SetActiveRecursively(true);
			
			// Index 0 always holds the carrier under the object named "CarrierRight", whichever
			// inspector slot it sits in. For example, if slot 1 is CarrierRight, the two slots are
			// stored swapped.
			if(carriersLoadOnEnable[0].gameObject.name=="CarrierRight") {
				privCarriers[0]=carriersLoadOnEnable[0].GetComponentsInChildren<CarrierMultiplayerMove>(true)[0];
				privCarriers[1]=carriersLoadOnEnable[1].GetComponentsInChildren<CarrierMultiplayerMove>(true)[0];
			}
			else {
				privCarriers[1]=carriersLoadOnEnable[0].GetComponentsInChildren<CarrierMultiplayerMove>(true)[0];
				privCarriers[0]=carriersLoadOnEnable[1].GetComponentsInChildren<CarrierMultiplayerMove>(true)[0];
			}
			
			return privCarriers;
		}
	}
	
	Transform[] privSpawns=null;
	/// <summary>
	/// Built once from carriers, so spawns[i] is the spawnPosition of carriers[i] and follows the
	/// same CarrierRight-first order.
	/// </summary>
	public Transform[] spawns {
		get {
			if(privSpawns!=null) {
				return privSpawns;
			}
			privSpawns=new Transform[carriers.Length];
			for(int a=0; a<carriers.Length; a++) {
				privSpawns[a]=carriers[a].spawnPosition;
			}
			
			return privSpawns;
		}
	}
	
	MissionManager mmanager;
	public PopupMessage popup;
	
	[System.NonSerialized]
	public MovingCharacter movingCharacter;
	public BombCamera bombCamera;
	public Joystick leftJoystick, rightJoystick;

	public GameObject targetToFollow;
	
	Transform tr;
	Rigidbody rb;
	WarningMessages warnings;
	
	public AudioSource[] audioSource;
	public NetworkAirplane network;
	
	public Transform weatherFloor;
	public PackedSprite speedText, heightText, altimeterSmall, hud;
	public SpriteText bombText, fireText;
	public GameObject[] distanceObjects;

	Vector3 tankCenterOfMass=Vector3.zero, parachuteCenterOfMass=Vector3.zero;
	public Transform plane, dotInMap;
	public GameObject enemyInMap, friendInMap, targetArrow;
	[System.NonSerialized]
	public List<GameObject> enemies=new List<GameObject>();
	
	/// <summary>
	/// World positions only; each gets a minimap icon in friendsGO at the same index, drawn only
	/// while connected.
	/// </summary>
	public Vector3[] friends=new Vector3[0];
	
	public GameObject bomb;
	bool started=false;
	ShowHideAirplane sc;

	/// <summary>
	/// OnPickupFlag is raised by PickupFlag(int,bool), and OnDropFlag by DropFlagDelegate in
	/// multiplayer capture-the-flag.
	/// </summary>
	public event Action<int,bool> OnPickupFlag, OnDropFlag;
	
	/// <summary>
	/// This and the following pass-through properties read movingCharacter directly, so they throw
	/// if no character has been created yet.
	/// </summary>
	public bool bombWeights {
		set { movingCharacter.bombWeights=value; }
		get { return movingCharacter.bombWeights; }
	}

	public int initNumberOfBombs {
		set { movingCharacter.initNumberOfBombs=value; }
		get { return movingCharacter.initNumberOfBombs; }
	}

	public int numberOfBombs {
		set { movingCharacter.numberOfBombs=value; }
		get { return movingCharacter.numberOfBombs; }
	}

	public int initNumberOfFires {
		set { movingCharacter.initNumberOfFires=value; }
		get { return movingCharacter.initNumberOfFires; }
	}

	public int numberOfFires {
		set { movingCharacter.numberOfFires=value; }
		get { return movingCharacter.numberOfFires; }
	}

	public EngineManager rotor {
		get { return movingCharacter.rotor;}
	}
	bool initialized=false;

	protected PackedSprite map
	{
		get { return screenManager.hudManager.map; }
	}

	public Transform guiManager;
	/// <summary>
	/// Icon pools, grown and shrunk by resizeArray; slots stay null until an icon is first needed.
	/// </summary>
	GameObject[] enemiesGO=new GameObject[0];
	GameObject[] enemiesRadar=new GameObject[0];

	GameObject[] friendsGO=new GameObject[0];

	GameObject targetGO;

	/// <summary>
	/// Seeded from distanceObjects in DelayedStart and changed through Add/RemoveDistanceObject;
	/// FixedUpdate switches each entry on or off by its distance to this object.
	/// </summary>
	List<Transform> distanceTransforms=new List<Transform>();
	
	/// <summary>
	/// Returns a flag to its resting marker under this object's parent, at 0.7 scale, twice the
	/// 0.35 used while carried.
	/// </summary>
	public void ResetFriendFlag(Transform flag)
	{
		flag.parent=transform.parent;
		flag.position=friendFlagPosition.position;
		flag.rotation=friendFlagPosition.rotation;
		flag.localScale=new Vector3(0.7f,0.7f,0.7f);
	}
	
	public void ResetEnemyFlag(Transform flag)
	{
		flag.parent=transform.parent;
		flag.position=enemyFlagPosition.position;
		flag.rotation=enemyFlagPosition.rotation;
		flag.localScale=new Vector3(0.7f,0.7f,0.7f);
	}
	
	public void DropFlag()
	{
		movingCharacter.DropFlag();
	}

	/// <summary>
	/// Only raises OnPickupFlag; the flag itself is attached by the FlagController overload.
	/// </summary>
	public void PickupFlag(int id, bool friendly) {
		if(OnPickupFlag!=null) {
			OnPickupFlag(id, friendly);
		}
	}

	/// <summary>
	/// Attaches the flag to the part that matches the current character type; any other type leaves
	/// the flag where it is.
	/// </summary>
	public void PickupFlag(FlagController fc)
	{
		Transform flag=fc.transform;
		if (movingCharacter is MovingCharacterAirplane)
		{
			// For the airplane, the flag is first parented to the propeller to take its position
			// and face along the propeller's up axis. After local yaw is zeroed, it is moved up to
			// the propeller's parent, which keeps that world pose but no longer follows the
			// propeller's own transform.
			MonoBehaviour rotor=(MonoBehaviour)sc.propeller;
			flag.parent=rotor.transform;
			flag.localScale=new Vector3(0.35f,0.35f,0.35f);
			flag.localPosition=Vector3.zero;
			flag.LookAt(flag.position+rotor.transform.up*2);
			flag.localEulerAngles=new Vector3(flag.localEulerAngles.x,0,flag.localEulerAngles.z);
			flag.parent=rotor.transform.parent;
			fc.FastTrail();
		}
		else if(movingCharacter is MovingCharacterTank)
		{
			TankEngineManager rotor=(TankEngineManager)sc.propeller;
			flag.parent=rotor.torret;
			flag.localScale=new Vector3(0.35f,0.35f,0.35f);
			flag.localPosition=Vector3.zero;
			flag.localEulerAngles=new Vector3(-90,0,0);
			fc.SlowTrail();
		}
		else if (movingCharacter is MovingCharacterParachuter || movingCharacter is MovingCharacterFPS)
		{
			ParachuteMovement rotor=(ParachuteMovement)sc.propeller;
			flag.parent=rotor.transform;
			flag.localScale=new Vector3(0.3f,0.3f,0.3f);
			// A two-argument Vector3 has z = 0, so the flag sits in the ParachuteMovement
			// transform's local x/y plane.
			flag.localPosition=new Vector3(0.135f,0.631f);
			flag.localEulerAngles=new Vector3(-65.89368f,-90f,90f);
			fc.SlowTrail();
		}
	}
	
	public void ForceCrash()
	{
		movingCharacter.ForceCrash();
	}
	
	public bool isRealCrash()
	{
		return movingCharacter.isRealCrash();
	}
	
	/// <summary>
	/// Unlike most pass-throughs, this one is null-safe and reports false before any character
	/// exists.
	/// </summary>
	public bool isDead()
	{
		if (movingCharacter!=null)
			return movingCharacter.isDead();
		return false;
	}

	public float getSpeed()
	{
		return movingCharacter.getSpeed();
	}
	
	public bool isAtEnemyAirport()
	{
		return movingCharacter.isAtEnemyAirport();
	}
	
	public bool isAtFriendAirport()
	{
		return movingCharacter.isAtFriendAirport();
	}

	public void gotHit(float power, string id, string playerName, string where)
	{
		movingCharacter.gotHit(power,id,playerName,where);
	}

	public void gotBombed(Vector3 pos, string id)
	{
		movingCharacter.gotBombed(pos,id);
	}

	public bool setBrake()
	{
		return movingCharacter.setBrake();
	}
	
	public void setMaxSpeed(float sp)
	{
		if (movingCharacter!=null){
			movingCharacter.setMaxSpeed(sp);
		}
	}
	
	public float getMaxSpeed()
	{
		return movingCharacter.getMaxSpeed();
	}
	
	public void fireBullet()
	{
		movingCharacter.fireBullet();
	}
	
	public void dropBomb()
	{
		movingCharacter.dropBomb();
	}

	public void AddDistanceObject(GameObject o)
	{
		distanceTransforms.Add(o.transform);
	}

	public void RemoveDistanceObject(GameObject o)
	{
		distanceTransforms.Remove(o.transform);
	}

	/// <summary>
	/// Scales a value from a 480-wide reference screen; for example, 48 on a 960-pixel-wide screen
	/// gives 96. CalcHeight does the same against a 320-high reference.
	/// </summary>
	public int CalcWidth(float width)
	{
		return (int)(width*Screen.width/480);
	}

	public int CalcHeight(float height)
	{
		return (int) (height*Screen.height/320);
	}

	/// <summary>
	/// Rescales a GUIText pixel offset from the 480x320 reference to the current screen size.
	/// </summary>
	private void transposeTransform(GUIText change) {
		change.pixelOffset=new Vector2(CalcWidth(change.pixelOffset.x),CalcHeight(change.pixelOffset.y));
	}

	void Awake()
	{
		useGUILayout=false;
		// Cached here because DelayedStart reads mmanager.warnings, and Start may call
		// DelayedStart straight away.
		mmanager=screenManager.missionManager.mmanager;
	}

	/// <summary>
	/// The handler is removed before the Init call because Init may replace movingCharacter. When
	/// Init returns early for an unchanged type, the += that follows restores the single
	/// subscription on the same character. Removing a delegate that is not subscribed does nothing,
	/// so the second removal inside DestroyCurrentMovingCharacter is harmless. An unlisted hudType
	/// keeps the current character.
	/// </summary>
	public void ChangeMovingCharacter(CustomHudManager.HudTypeEnum hudType)
	{
			if (movingCharacter!=null){
				movingCharacter.OnDropFlag-=DropFlagDelegate;
			}
			if (hudType==CustomHudManager.HudTypeEnum.parachuterHud)
				InitMovingCharacterParachute();
			else if (hudType==CustomHudManager.HudTypeEnum.fpsHud)
				InitMovingCharacterFPS();
			else if (hudType==CustomHudManager.HudTypeEnum.airplaneHud)
				InitMovingCharacterAirplane();
			else if (hudType==CustomHudManager.HudTypeEnum.tankHud)
				InitMovingCharacterTank();
			movingCharacter.OnDropFlag+=DropFlagDelegate;

			// The gun mode is read from the new character's rotor, so this line must follow the
			// Init call.
			screenManager.dualGun=rotor.dualGun;
	}

	/// <summary>
	/// The parameterless form used as the character's OnDropFlag handler. It reports the local user
	/// as the one dropping the flag, marked friendly.
	/// </summary>
	public void DropFlagDelegate() {
		if(SmartFoxManager.IsMultiplayer && SmartFoxManager.flagBegins!=-1) {
			DropFlagDelegate(SmartFoxManager.Connection.MySelf.Id,true);
		}
	}

	public void DropFlagDelegate(int user, bool friendly) {
		// Drop events are forwarded only in a multiplayer room where capture-the-flag is running;
		// flagBegins is -1 in every other mode.
		if(SmartFoxManager.IsMultiplayer && SmartFoxManager.flagBegins!=-1) {
			Debug.LogError("dropflagdelegate user:"+user+" myuser:"+SmartFoxManager.Connection.MySelf.Id+" friendly:"+friendly);
			if (OnDropFlag!=null){
				OnDropFlag(user, friendly);
			}
		}
	}

	void InitMovingCharacterTank()
	{
		// initialize stays true only when there was no previous character, so tankCenterOfMass is
		// captured only when the tank is the first vehicle.
		bool initialize=true;
		if (movingCharacter!=null){
			// Re-entering tank mode only refreshes the speed display and keeps the existing tank.
			initialize=false;
			movingCharacter.speedText=speedText;
			if (movingCharacter is MovingCharacterTank)
				return;
			DestroyCurrentMovingCharacter();
		}
		sc.InitTank(0);
		// DestroyImmediate is needed because a deferred Destroy would leave the old Rigidbody
		// attached when AddComponent runs, and a GameObject holds one Rigidbody. The fresh body
		// clears the previous vehicle's mass and velocity settings.
		DestroyImmediate(this.GetComponent<Rigidbody>());
		Rigidbody r=this.gameObject.AddComponent<Rigidbody>();
		movingCharacter=this.gameObject.AddComponent<MovingCharacterTank>();
		movingCharacter.underwater=underWater;
		movingCharacter.hitNumber=40;
		movingCharacter.leftJoystick=leftJoystick;
		movingCharacter.rightJoystick=rightJoystick;
		movingCharacter.bombText=bombText;
		movingCharacter.fireText=fireText;
		movingCharacter.dotInMap=dotInMap;
		movingCharacter.weatherFloor=weatherFloor;
		movingCharacter.speedText=speedText;
		movingCharacter.heightText=heightText;
		movingCharacter.altimeterSmall=altimeterSmall;
		movingCharacter.bomb=bomb;
		movingCharacter.bombCamera=bombCamera;
		movingCharacter.network=network;
		((MovingCharacterTank)movingCharacter).engineBeginning=audioSource[0];
		((MovingCharacterTank)movingCharacter).engineRunning=audioSource[1];
		if (initialize)
			tankCenterOfMass=this.GetComponent<Rigidbody>().centerOfMass;
		movingCharacter.InitializeCharacter();
		// Points the network sync at the newly shown tank visual that sc.InitTank set up.
		movingCharacter.network.UpdateTransform(sc.currentPlane.transform);
	}

	void InitMovingCharacterAirplane()
	{
		Debug.Log("initcharacterairplane");
		// Returns early if the character is already an airplane, so repeated calls do not reset
		// it.
		if (movingCharacter!=null){
			if (movingCharacter is MovingCharacterAirplane)
				return;
			DestroyCurrentMovingCharacter();
		}
		// The airplane model and hit count come from SmartFoxManager, unlike the tank, which uses
		// model 0 and a fixed 40 hits.
		sc.InitAirplane(SmartFoxManager.airplaneIndex);
		DestroyImmediate(this.GetComponent<Rigidbody>());
		Rigidbody r=this.gameObject.AddComponent<Rigidbody>();
		movingCharacter=this.gameObject.AddComponent<MovingCharacterAirplane>();
		movingCharacter.hitNumber=SmartFoxManager.hitNumber;
		movingCharacter.leftJoystick=leftJoystick;
		movingCharacter.bombText=bombText;
		movingCharacter.fireText=fireText;
		movingCharacter.dotInMap=dotInMap;
		movingCharacter.weatherFloor=weatherFloor;
		movingCharacter.speedText=speedText;
		movingCharacter.heightText=heightText;
		movingCharacter.altimeterSmall=altimeterSmall;
		movingCharacter.bomb=bomb;
		movingCharacter.bombCamera=bombCamera;
		movingCharacter.network=network;
		movingCharacter.targetToFollow=targetToFollow;
		movingCharacter.underwater=underWater;
		((MovingCharacterAirplane)movingCharacter).engineBeginning=audioSource[0];
		((MovingCharacterAirplane)movingCharacter).engineRunning=audioSource[1];
		movingCharacter.InitializeCharacter();
		// The fire counter is shown only with a server connection; otherwise it keeps whatever
		// state it had.
		if (SmartFoxManager.IsConnected()){
			fireText.gameObject.SetActive(true);
			fireText.Text=""+numberOfFires;
		}
		Debug.Log("sc2:"+sc.transform.position+" airplane:"+sc.airplane.position+" us:"+transform.position+" usrot:"+transform.eulerAngles+" local:"+transform.localEulerAngles+" rigid:"+GetComponent<Rigidbody>().rotation.eulerAngles);
	}

	void InitMovingCharacterFPS()
	{
		// Records whether the player was a parachuter, so that PopUpTank runs once the new FPS
		// character is initialized.
		bool wassoldier=false;
		if (movingCharacter!=null){
			if (movingCharacter is MovingCharacterParachuter)
				wassoldier=true;
			DestroyCurrentMovingCharacter();
		}

		// No early return for an existing FPS character: it is destroyed and recreated. The 0.7
		// lift below and the 0.7 drop in DestroyCurrentMovingCharacter then cancel out.
		movingCharacter=this.gameObject.AddComponent<MovingCharacterFPS>();

		movingCharacter.leftJoystick=leftJoystick;
		movingCharacter.rightJoystick=rightJoystick;
		movingCharacter.bombText=bombText;
		movingCharacter.fireText=fireText;
		movingCharacter.dotInMap=dotInMap;
		movingCharacter.weatherFloor=weatherFloor;
		movingCharacter.speedText=speedText;
		movingCharacter.heightText=heightText;
		movingCharacter.altimeterSmall=altimeterSmall;
		movingCharacter.bomb=bomb;
		movingCharacter.bombCamera=bombCamera;
		movingCharacter.network=network;
		// Lifts the follow target 0.7 along its up axis for the on-foot view; the FPS branch of
		// DestroyCurrentMovingCharacter undoes this.
		targetToFollow.transform.localPosition+=targetToFollow.transform.up*0.7f;
		movingCharacter.targetToFollow=targetToFollow;
		movingCharacter.underwater=underWater;
		sc.InitFPS();
		ParachuteMovement parachute=sc.currentPlane.GetComponent(typeof(ParachuteMovement)) as ParachuteMovement;
		parachute.isFPS=true;
		((MovingCharacterFPS)movingCharacter).soldier=parachute.soldier;
		((MovingCharacterFPS)movingCharacter).headTarget=targetToFollow.transform;
		((MovingCharacterFPS)movingCharacter).aiming=parachute.aim;
		// The canopy object is removed because the FPS character reuses the parachuter's soldier,
		// aim and gun sound without the parachute.
		DestroyImmediate(parachute.parachute.gameObject);
		((MovingCharacterFPS)movingCharacter).gunSound=parachute.audioSource[0];
		((MovingCharacterFPS)movingCharacter).target=GetComponent<Rigidbody>();
		AnimationController anim=sc.currentPlane.GetComponent(typeof(AnimationController)) as AnimationController;
		anim.controller=(MovingCharacterFPS)movingCharacter;
		((MovingCharacterFPS)movingCharacter).toppart=anim.toppart;
		// The animation controller is driven by this object's existing Rigidbody; unlike the tank
		// and airplane paths, FPS keeps that body.
		anim.rigidbody=GetComponent<Rigidbody>();
		anim.enabled=true;
		movingCharacter.InitializeCharacter();
		if (wassoldier)
			((MovingCharacterFPS)movingCharacter).PopUpTank();
		if (SmartFoxManager.IsConnected()){
			fireText.gameObject.SetActive(true);
			fireText.Text=""+numberOfFires;
		}
		movingCharacter.network.UpdateTransform(sc.currentPlane.transform);
	}

	/// <summary>
	/// Ejecting from the airplane: the plane visual is handed to a separate physics object and a
	/// parachuter is created on this object. The cast to MovingCharacterAirplane means the current
	/// character must be an airplane.
	/// </summary>
	void InitMovingCharacterParachute()
	{
		if (movingCharacter!=null){
			movingCharacter.ReleaseControl();
		}
		GameObject parent=new GameObject("airplaneReleased");
		parent.transform.position=sc.currentPlane.transform.position;
		parent.transform.rotation=sc.currentPlane.transform.rotation;
		parent.transform.parent=GameObject.Find("BaseGame").transform;
		//take a copy of the old rigidbody to recreate the speed on the new release
		Rigidbody oldbody=GetComponent<Rigidbody>();
		sc.currentPlane.transform.parent=parent.transform;
		Rigidbody newbody=parent.AddComponent<Rigidbody>();
		newbody.drag=0.4f;
		newbody.mass=oldbody.mass;
		newbody.velocity=oldbody.velocity;
		newbody.angularVelocity=oldbody.angularVelocity;
		newbody.centerOfMass=oldbody.centerOfMass;
		newbody.inertiaTensor=oldbody.inertiaTensor;
		newbody.inertiaTensorRotation=oldbody.inertiaTensorRotation;
		// Continuous dynamic detection is used for the released plane here, whereas the airplane
		// branch of DestroyCurrentMovingCharacter uses Discrete.
		parent.GetComponent<Rigidbody>().collisionDetectionMode=CollisionDetectionMode.ContinuousDynamic;
		
		Debug.LogError("initing initmovingcharacterparachute");
		if(movingCharacter!=null) {
			Debug.LogError("movingcharacterwasnotnull");
			((MovingCharacterAirplane)movingCharacter).SetRigidbody(parent.GetComponent<Rigidbody>());
			((MovingCharacterAirplane)movingCharacter).SetTransform(parent.transform);

			if(InputManager.isOculus) {
				((PropellerManager)sc.propeller).resetToOrigin();
			}
		}
		// The released plane and its old character are both removed after 30 seconds. The lines
		// below dereference movingCharacter, so an existing character is required.
		Destroy(parent,30);
		movingCharacter.OnDropFlag-=DropFlagDelegate;
		Destroy(movingCharacter,30);

		movingCharacter=this.gameObject.AddComponent<MovingCharacterParachuter>();
		movingCharacter.leftJoystick=leftJoystick;
		movingCharacter.bombText=bombText;
		movingCharacter.fireText=fireText;
		movingCharacter.dotInMap=dotInMap;
		movingCharacter.weatherFloor=weatherFloor;
		movingCharacter.speedText=speedText;
		movingCharacter.heightText=heightText;
		movingCharacter.altimeterSmall=altimeterSmall;
		movingCharacter.bomb=bomb;
		movingCharacter.bombCamera=bombCamera;
		movingCharacter.network=network;
		movingCharacter.targetToFollow=targetToFollow;
		movingCharacter.underwater=underWater;
		
		// The parachuter visual is created after the old plane was moved away, and its parts are
		// read from sc.currentPlane afterwards.
		sc.InitParachuter();
		ParachuteMovement parachute=sc.currentPlane.GetComponent(typeof(ParachuteMovement)) as ParachuteMovement;
		((MovingCharacterParachuter)movingCharacter).soldier=parachute.soldier;
		((MovingCharacterParachuter)movingCharacter).headTarget=parachute.headTarget;
		((MovingCharacterParachuter)movingCharacter).parachute=parachute.parachute;
		((MovingCharacterParachuter)movingCharacter).gunSound=parachute.audioSource[0];
		movingCharacter.InitializeCharacter();
		if (SmartFoxManager.IsConnected()){
			fireText.gameObject.SetActive(true);
			fireText.Text=""+numberOfFires;
		}
		movingCharacter.network.UpdateTransform(sc.currentPlane.transform);
	}

	/// <summary>
	/// Each branch releases control and moves sc.currentPlane under a new object at the same pose,
	/// then points the old character at that object. For the first three types, DestroyImmediate on
	/// the object also destroys its child, the vehicle visual, together with the old component. The
	/// airplane branch instead lets the plane fly on for 30 seconds.
	/// </summary>
	void DestroyCurrentMovingCharacter()
	{
		if (movingCharacter==null)
			return;
		movingCharacter.OnDropFlag-=DropFlagDelegate;
		Transform bg=GameObject.Find("BaseGame").transform;
		// screenManager is moved under BaseGame before any vehicle object is removed.
		screenManager.transform.parent=bg;
		if (movingCharacter is MovingCharacterParachuter)
		{
			movingCharacter.ReleaseControl();
			GameObject dummy=new GameObject("parachuteReleased");
			dummy.transform.position=sc.currentPlane.transform.position;
			dummy.transform.rotation=sc.currentPlane.transform.rotation;
			dummy.transform.parent=bg;
			sc.currentPlane.transform.parent=dummy.transform;	//this object manages collisions again
			dummy.AddComponent<Rigidbody>();
			((MovingCharacterParachuter)movingCharacter).SetRigidbody(dummy.GetComponent<Rigidbody>());
			((MovingCharacterParachuter)movingCharacter).SetTransform(dummy.transform);
			DestroyImmediate(dummy);
			DestroyImmediate(GetComponent<MovingCharacterParachuter>());
		}
		else if (movingCharacter is MovingCharacterFPS)
		{
			movingCharacter.ReleaseControl();
			GameObject dummy=new GameObject("fpsReleased");
			dummy.transform.position=sc.currentPlane.transform.position;
			dummy.transform.rotation=sc.currentPlane.transform.rotation;
			dummy.transform.parent=bg;
			sc.currentPlane.transform.parent=dummy.transform;	//this object manages collisions again
			dummy.AddComponent<Rigidbody>();
			MovingCharacterFPS fps=(MovingCharacterFPS)movingCharacter;
			fps.SetRigidbody(dummy.GetComponent<Rigidbody>());
			fps.SetTransform(dummy.transform);
			// A tank spawned by the FPS character is removed together with it.
			if(fps.tank!=null) {
				DestroyImmediate(fps.tank);
			}
			DestroyImmediate(dummy);
			DestroyImmediate(GetComponent<MovingCharacterFPS>());
			// Resets the follow target's rotation and undoes the 0.7 lift from
			// InitMovingCharacterFPS.
			targetToFollow.transform.localRotation=Quaternion.identity;
			targetToFollow.transform.localPosition-=targetToFollow.transform.up*0.7f;
		}
		else if (movingCharacter is MovingCharacterTank)
		{
			movingCharacter.ReleaseControl();
			GameObject dummy=new GameObject("tankReleased");
			dummy.transform.position=sc.currentPlane.transform.position;
			dummy.transform.rotation=sc.currentPlane.transform.rotation;
			dummy.transform.parent=bg;
			sc.currentPlane.transform.parent=dummy.transform;	//this object manages collisions again
			dummy.AddComponent<Rigidbody>();
			((MovingCharacterTank)movingCharacter).SetRigidbody(dummy.GetComponent<Rigidbody>());
			((MovingCharacterTank)movingCharacter).SetTransform(dummy.transform);
			DestroyImmediate(dummy);
			DestroyImmediate(GetComponent<MovingCharacterTank>());
		}
		else if (movingCharacter is MovingCharacterAirplane)
		{
			movingCharacter.ReleaseControl();
			GameObject parent=new GameObject("airplaneReleased");
			parent.transform.position=sc.currentPlane.transform.position;
			parent.transform.rotation=sc.currentPlane.transform.rotation;
			parent.transform.parent=bg;
			Rigidbody oldbody=GetComponent<Rigidbody>();
			sc.currentPlane.transform.parent=parent.transform;
			Rigidbody newbody=parent.AddComponent<Rigidbody>();
			newbody.drag=0.4f;
			newbody.mass=oldbody.mass;
			newbody.velocity=oldbody.velocity;
			newbody.angularVelocity=oldbody.angularVelocity;
			newbody.centerOfMass=oldbody.centerOfMass;
			newbody.inertiaTensor=oldbody.inertiaTensor;
			newbody.inertiaTensorRotation=oldbody.inertiaTensorRotation;
			newbody.collisionDetectionMode=CollisionDetectionMode.Discrete;

			((MovingCharacterAirplane)movingCharacter).SetRigidbody(newbody);
			((MovingCharacterAirplane)movingCharacter).SetTransform(parent.transform);

			if(InputManager.isOculus) {
				((PropellerManager)sc.propeller).resetToOrigin();
			}
			Destroy(parent,30);
			// At this point the old airplane is still the only MovingCharacter on this object,
			// because the replacement is added only after this method returns.
			MovingCharacter movingcharacter=GetComponent<MovingCharacter>();
			Destroy(movingcharacter,30);
		}
	}

	/// <summary>
	/// Must run before FixedUpdate does anything or any character switch happens, because it
	/// assigns sc and sets initialized last.
	/// </summary>
	public void DelayedStart()
	{
		SmartFoxManager.Log("MovingAirplane started");
	
		// sc is first set here; every Init method and PickupFlag dereference it.
		sc=(ShowHideAirplane)GameObject.Find("planeHolder").GetComponent(typeof(ShowHideAirplane));
		ChangeMovingCharacter(CustomHudManager.HudTypeEnum.airplaneHud);
		
		useGUILayout=false;
		warnings=mmanager.warnings;
		if (SmartFoxManager.IsConnected()){
			fireText.text=""+numberOfFires;
			fireText.gameObject.SetActive(true);
		}
			// Bombs are always shown, while fires are shown only with a connection.
			bombText.Text=""+numberOfBombs;
		tr = transform;
		rb = GetComponent<Rigidbody>();
		// Inspector-assigned distanceObjects join the list that FixedUpdate scans.
		for(int a=0; a<distanceObjects.Length; a++) {
			distanceTransforms.Add(distanceObjects[a].transform);
		}
		
		initialized=true;
	}

	/// <summary>
	/// In multiplayer, room variables choose the mode. A "Begins" value of -1 (or a missing
	/// variable) means that mode is off, and dogfight or bomb-carrier mode counts as on when its
	/// value is above -1. Carrier-based modes take priority over zeppelin missions, then
	/// capture-the-flag, then the single mission. For example, carrierBegins 3 with dogfight on
	/// calls BeginDogfight(spawns). With dogfight on and carrierBegins -1, no network mode begins
	/// and only DelayedStart runs.
	/// </summary>
	void Start()
	{
		if(SmartFoxManager.IsMultiplayer) {
			if(SmartFoxManager.room.ContainsVariable("dogfightBegins") && SmartFoxManager.room.GetVariable("dogfightBegins").GetIntValue()>-1) {
				SmartFoxManager.allVsAll=true;
			}
			else {
				SmartFoxManager.allVsAll=false;
			}
			if(SmartFoxManager.room.ContainsVariable("bombCarriersBegins") && SmartFoxManager.room.GetVariable("bombCarriersBegins").GetIntValue()>-1) {
				SmartFoxManager.bombCarriers=true;
			}
			else {
				SmartFoxManager.bombCarriers=false;
			}
			if(SmartFoxManager.room.ContainsVariable("carrierBegins")) {
				SmartFoxManager.carrierBegins = SmartFoxManager.room.GetVariable("carrierBegins").GetIntValue();
			}
			else {
				SmartFoxManager.carrierBegins = -1;
			}
			if(SmartFoxManager.room.ContainsVariable("zepBegins")) {
				SmartFoxManager.zepBegins = SmartFoxManager.room.GetVariable("zepBegins").GetIntValue();
			}
			else {
				SmartFoxManager.zepBegins = -1;
			}
			if(SmartFoxManager.room.ContainsVariable("flagBegins")) {
				SmartFoxManager.flagBegins = SmartFoxManager.room.GetVariable("flagBegins").GetIntValue();
			}
			else {
				SmartFoxManager.flagBegins = -1;
			}
			if(SmartFoxManager.allVsAll || SmartFoxManager.bombCarriers || SmartFoxManager.carrierBegins!=-1) {
				// Reading carriers here triggers their lazy load and activation before any mode
				// begins.
				network.carriers=carriers;
			}
			if(SmartFoxManager.allVsAll || SmartFoxManager.bombCarriers || SmartFoxManager.carrierBegins != -1) {
				if(SmartFoxManager.carrierBegins != -1) {
					if(SmartFoxManager.allVsAll) {
						network.BeginDogfight(spawns);
					}
					else if(SmartFoxManager.bombCarriers) {
						network.BeginBombCarriers(spawns);
					}
					else {
						network.BeginCarriers();
					}
				}
				DelayedStart();
			}
			//zep missions
			else if(SmartFoxManager.zepBegins != -1) {
				DelayedStart();
			}
			else if(SmartFoxManager.flagBegins != -1) {
				network.BeginCaptureFlag();
				DelayedStart();
			}
			//single missions
			else
			{
				DelayedStart ();
				mmanager.centeredText.SetTextAndBegin(LanguageScript.Instance.getLanguage("FirstToDestroy"));
			}
			// The tank and walk flags are set after DelayedStart has already run.
			if(SmartFoxManager.room.ContainsVariable("tankEnabled") && SmartFoxManager.room.GetVariable("tankEnabled").GetIntValue() == 1) {
				SmartFoxManager.tanksEnabled = true;
			}
			else {
				SmartFoxManager.tanksEnabled = false;
			}
			if(SmartFoxManager.room.ContainsVariable("walkEnabled") && SmartFoxManager.room.GetVariable("walkEnabled").GetIntValue() == 1) {
				SmartFoxManager.walkEnabled = true;
			}
			else {
				SmartFoxManager.walkEnabled = false;
			}
		}
		else {
			DelayedStart();
		}
	}

	//additional methods for avoiding unnecessary vector3 constructions

	static float sqrDis(Vector3 a, Vector3 b) {
		// Squared distance, so callers compare it against a squared threshold.
		float x=a.x-b.x;
		float y=a.y-b.y;
		float z=a.z-b.z;
		
		return x*x+y*y+z*z;
	}

	public bool isAirplaneGrounded()
	{
		return movingCharacter.isAirplaneGrounded();
	}

	/// <summary>
	/// Safe before any character exists; FixedUpdate calls it once on the first step after
	/// initialization.
	/// </summary>
	public void StartEngine() {
		SmartFoxManager.Log("Startengine");
		if(movingCharacter!=null) {
			movingCharacter.StartEngine();
		}
	}

	/// <summary>
	/// Returns text that already contains line breaks unchanged, turns literal backslash-n pairs
	/// into real breaks, and otherwise inserts a break every 29 positions. Later insert indexes
	/// count earlier breaks, so a 60-character message splits into lines of 29, 28 and 3
	/// characters. A message of exactly 29 characters gets a trailing break.
	/// </summary>
	string CreateMultilineMessage(string message)
	{
		if (message.Contains("\n"))
			return message;
		if (message.Contains("\\n")){
			message=message.Replace("\\n","\n");
			return message;
		}
		int iter=message.Length/29;
		for(int a=0;a<iter;a++) {
			message=message.Insert((a+1)*29,"\n");
		}
		return message;
	}

	/// <summary>
	/// Suppressed while the centered mission text is showing; this overload uses white for 2 units
	/// of time.
	/// </summary>
	public void DisplayNotification(string message)
	{
		if(!mmanager.centeredText.gameObject.activeSelf)
		warnings.setText(CreateMultilineMessage(message),Color.white,2);
	}

	public void DisplayNotification(string message, Color color, int time)
	{
		if(!mmanager.centeredText.gameObject.activeSelf)
		warnings.setText(CreateMultilineMessage(message),color,time);
	}

	public void RepairAirplane(string message)
	{
		movingCharacter.RepairAirplane(message);
	}

	public void Reload()
	{
		movingCharacter.Reload();
	}

	void FixedUpdate() {
		if(!initialized)
			return;
		// The engine is started once, on the first physics step after DelayedStart.
		if(!started) {
			started=true;
			StartEngine();
		}

		// Icons for enemies are created lazily and then re-placed on each step. When
		// FindPositionInMap returns zero, that enemy's icon is left as it was.
		resizeArray(enemies,ref enemiesGO);
		for(int a=0; a<enemies.Count; a++) {
			Vector3 loc=FindPositionInMap(enemies[a].transform.position);
			if (loc!=Vector3.zero){
				if(enemiesGO[a]==null) {
					enemiesGO[a]=(GameObject)Instantiate(enemyInMap,Vector3.zero,Quaternion.identity);
					enemiesGO[a].transform.parent=map.transform.parent;
				}
				else if(enemiesGO[a].transform.parent!=map.transform.parent) {
					enemiesGO[a].transform.parent=map.transform.parent;
				}
				enemiesGO[a].transform.localPosition=loc;
				enemiesGO[a].transform.localRotation=Quaternion.identity;
				enemiesGO[a].transform.localScale=Vector3.one;
			}
		}

		if(!InputManager.isOculus) {
			CheckTargets();
		}
		
		if(SmartFoxManager.IsConnected()) {
			//carriers
			if(SmartFoxManager.carrierBegins != -1) {
				if(carriers != null) {
					for(int a=0; a<carriers.Length; a++) {
						if(carriers[a].icon!=null) {
							Vector3 loc=FindPositionInMap(carriers[a].transform.position);
							if (loc!=Vector3.zero){
								// Carrier icons are parented only when they have no parent, unlike
								// enemy and friend icons.
								if(carriers[a].icon.transform.parent==null)
									carriers[a].icon.transform.parent=map.transform.parent;
								carriers[a].icon.transform.localPosition=loc;
								carriers[a].icon.transform.localRotation=Quaternion.identity;
								carriers[a].icon.transform.localScale=Vector3.one;
							}
						}
					}
				}
			}
			
			//friends
			resizeArray(friends,ref friendsGO);
			for(int a=0; a<friends.Length; a++) {
				Vector3 loc=FindPositionInMap(friends[a]);
				if (loc!=Vector3.zero){
					if(friendsGO[a]==null) {
						friendsGO[a]=(GameObject)Instantiate(friendInMap,Vector3.zero,Quaternion.identity);
						friendsGO[a].transform.parent=map.transform.parent;
					}
					else if(friendsGO[a].transform.parent!=map.transform.parent) {
						friendsGO[a].transform.parent=map.transform.parent;
					}
					friendsGO[a].transform.localPosition=loc;
					friendsGO[a].transform.localRotation=Quaternion.identity;
					friendsGO[a].transform.localScale=Vector3.one;
				}
			}
		}
		
		//activate/deactivate distance objects based on the distance from the player
		foreach(Transform tr in distanceTransforms) {
			// 6000*1000 is a squared distance, so objects farther than about 2449 units are
			// switched off.
			if(sqrDis(tr.position,this.tr.position)>6000*1000) {
				if(tr.gameObject.activeSelf) {
					tr.gameObject.SetActive(false);
				}
			}
			else {
				if(!tr.gameObject.activeSelf) {
					tr.gameObject.SetActiveRecursively(true);
				}
			}
		}
	}

	public bool isFireAllowed()
	{
		if (movingCharacter!=null)
			return movingCharacter.isFireAllowed();
		return false;
	}

	public bool closeUp {
		set { if (movingCharacter!=null) movingCharacter.closeUp=value;}
		get { return movingCharacter.closeUp; }
	}

	public void setReverse(bool reverse)
	{
		movingCharacter.setReverse(reverse);
	}

	/// <summary>
	/// Enemies outside the view get an arrow clamped 10 pixels inside the screen edge. The segment
	/// from a point 1 unit in front of the camera to the enemy is clipped against all frustum
	/// planes except the last two, near and far.
	/// </summary>
	void CheckTargets()
	{
		if(Camera.main==null)
			return;

		resizeArray(enemies,ref enemiesRadar);
		
		Plane[] planes=GeometryUtility.CalculateFrustumPlanes(Camera.main);
		Vector3 mypos=Camera.main.transform.position+1*Camera.main.transform.forward;

		for(int c=0; c<enemiesRadar.Length; c++) {
			Vector3 npos=enemies[c].transform.position;
			for(int a=0; a<planes.Length-2; a++) {
				Vector3 lc=LineClip(mypos,npos,planes[a]);
				if(lc!=Vector3.zero) {
					npos=lc;
				}
			}
			// If any clip moved the end point, the enemy is outside the view and the arrow goes at
			// the clipped point.
			if(npos!=enemies[c].transform.position) {	//out of sight
				if(enemiesRadar[c]==null) {
					enemiesRadar[c]=(GameObject)ObjectInstantiator.Instantiate(targetArrow,Vector3.zero,Quaternion.identity);
					enemiesRadar[c].transform.parent=guiManager;
				}
				npos=Camera.main.WorldToScreenPoint(npos);
				if(npos.x<10) {
					npos.x=10;
					enemiesRadar[c].transform.rotation = Quaternion.AngleAxis(90, Vector3.forward);
				}
				else if(npos.x>Screen.width-10) {
					npos.x=Screen.width-10;
					enemiesRadar[c].transform.rotation = Quaternion.AngleAxis(-90, Vector3.forward);
				}
				// The vertical checks run after the horizontal ones, so in a corner the up or down
				// rotation wins.
				if(npos.y<10) {
					npos.y=10;
					enemiesRadar[c].transform.rotation = Quaternion.AngleAxis(180, Vector3.forward);
				}
				else if(npos.y>Screen.height-10) {
					npos.y=Screen.height-10;
					enemiesRadar[c].transform.rotation = Quaternion.identity;
				}
				// Converts screen pixels to HUD-local units centred on the screen. For example, on
				// a 960-wide screen with hud.width 480, x 950 maps to (950-480)*480/960 = 235.
				enemiesRadar[c].transform.localPosition=new Vector3((npos.x-Screen.width/2f)*hud.width/Screen.width, (npos.y-Screen.height/2f)*hud.height/Screen.height, -1);
				enemiesRadar[c].active=true;
			}
			else if(enemiesRadar[c]!=null) {	//in sight
				enemiesRadar[c].active=false;
			}
		}
	}

	/// <summary>
	/// Finds where the segment P0 to P1 crosses the plane at parameter sI and returns Vector3.zero
	/// when that point lies outside the segment. For example, with normal (1,0,0) and distance -5
	/// (the plane x = 5), P0.x 0 and P1.x 10 give sI 0.5 and a crossing at x 5.
	/// </summary>
	Vector3 LineClip(Vector3 P0, Vector3 P1, Plane Pn) {
		Vector3 u=P1-P0;
		Vector3 w=P0-(-Pn.normal*Pn.distance);	//get a point in the plane
		float D=Vector3.Dot(-Pn.normal,u);		//should be always nonzero
		float N=-Vector3.Dot(-Pn.normal,w);		//should be nonzero
		float sI = N / D;
		if(sI<0 || sI>1) {
			return Vector3.zero;
		}
		
		return P0 + sI * u;                  // compute segment intersect point
	}

	/// <summary>
	/// Maps world x/z to map-local coordinates. The terrain origin corner is (2220.2, 848.9) and it
	/// spans 7433.2 units on both axes; e.g. position.x 0 gives x 2220.2, about 0.299 of map.width.
	/// Returns Vector3.zero when outside, which every caller uses as "don't draw".
	/// </summary>
	Vector3 FindPositionInMap(Vector3 position)
	{
		Vector3 loc=Vector3.zero;
		float totalSize=7433.2f;
		float x=2220.2f-position.x;
		float y=848.9f-position.z;
		if (x<0||y<0||x>totalSize||y>totalSize)//situations like carriers outside of the terrain can happen, so instead of faking just place them outside the map
			return loc;
		// World x and z are mirrored (a larger world x gives a smaller map x) and then offset by
		// the map's own local position. For example, position.z 0 gives y 848.9, about 0.114 of
		// map.height.
		loc.x=(x*map.width)/totalSize+map.transform.localPosition.x;
		loc.y=(y*map.height)/totalSize+map.transform.localPosition.y;
		loc.z=-2;
		return loc;
	}

	/// <summary>
	/// Keeps the icon array the same length as the list. When it shrinks, surplus icons are
	/// destroyed first; when it grows, new slots are null and are filled lazily by the callers.
	/// </summary>
	private void resizeArray(List<GameObject> array, ref GameObject[] go)
	{
		if(go.Length==array.Count)
			return;
		if(array.Count<go.Length) {
			for(int a=array.Count; a<go.Length; a++) {
				Destroy(go[a]);
				go[a]=null;
			}
		}
		Array.Resize<GameObject>(ref go,array.Count);
	}

	/// <summary>
	/// Same as above, for the friends position array.
	/// </summary>
	private void resizeArray(Vector3[] array, ref GameObject[] go)
	{
		if(go.Length==array.Length)
			return;
		if(array.Length<go.Length) {
			for(int a=array.Length; a<go.Length; a++) {
				Destroy(go[a]);
				go[a]=null;
			}
		}
		Array.Resize<GameObject>(ref go,array.Length);
	}
}
