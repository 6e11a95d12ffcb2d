/*
 * Abstract base for a player aircraft in a Unity scene. It holds HUD references, ammunition counts
 * and flight state, and leaves flight, damage and weapon behavior to subclasses. The ammo setters
 * write each new count into its HUD text, so Reload both refills and redraws the counts. The
 * airport checks combine the subclass's grounded test with whichever object currentlyObjectHit
 * holds, and map placement scales world coordinates onto the HUD map sprite reached through
 * screen.
 */
using System;
using UnityEngine;

public abstract class MovingCharacter : MonoBehaviour {		
		//SCREEN TO SELECT
		protected SetScreen screen;		
		
		public bool closeUp = false;
		
		public Joystick leftJoystick;
		
		public Joystick rightJoystick;
		
		protected WarningMessages warnings;
		
		//throttle vs brake
		protected bool brake = false;
		
		public Transform dotInMap;
		
		public Transform weatherFloor;
		
		public PackedSprite speedText;		
		
		public PackedSprite heightText;
		
		public PackedSprite altimeterSmall;
		
		public   SpriteText bombText;
		
		public SpriteText fireText;
		
		//map sprite of the HUD
		protected PackedSprite map {
			get {
				return  screen.hudManager.map;
			}
		}
		
		
		
		//PACKED SPRITES TO UPDATE
						
		//map dot
		protected Vector3 dotPosition;
				

			
		//height
		public float height;
		
		//if there are bomb weights attached == heavier plane
		public  bool bombWeights;
		
		public GameObject bomb;
		
		public BombCamera bombCamera;
		
		public NetworkAirplane network;
		
		public ShowHideAirplane sc;
		
		public GameObject targetToFollow;
		
		//check underwater
		public Underwater underwater;
		
		/***GUNS**/
		public Weapon bullet;
		public int initNumberOfBombs = 2;		
		public int initNumberOfFires = 450;		
		/// <summary>
		/// Starts from SmartFoxManager.hitNumber when the object is created. isDead reports true
		/// once it drops to zero or below.
		/// </summary>
		public float hitNumber = SmartFoxManager.hitNumber;
		/// <summary>
		/// Static, so one counter is shared by every instance. addInternalId increments it before
		/// sending it, so the first value sent is 1.
		/// </summary>
		public static int internalId = 0;




		// rotor object
		public EngineManager rotor;
		
		// flag
		public event Action OnDropFlag;
		

		
		//GENERAL TO UPDATE
		
		protected GameObject currentlyObjectHit;
		
		protected float maxspeed;
		protected float speed;
		
		protected bool controlReleased;
		
		//BEGIN ABSTRACTS
		
		public abstract void InitializeCharacter();
		
		public abstract int dropBomb();
		
		public abstract int fireBullet();		
		
		public abstract void ForceCrash();
		
		public abstract float getMaxSpeed();
		
		public abstract void gotBombed(Vector3 pos, string id);
		
		public abstract void gotHit(float power, string id, string playerName, string where);
		
		public abstract bool isAirplaneGrounded();
		
		public abstract bool isRealCrash();
		
		public abstract void RepairAirplane(string message);
		
		public abstract void setReverse(bool reverse);
		
		public abstract void StartEngine();
		
		//END ABSTRACTS

		private int bombs = 2;
		private int fires = 450;

	public virtual void addInternalId(){	
			internalId++;
			network.SendInternalId(internalId);
	}
		
	public virtual Vector3 FindPositionInMap(Vector3 position) {
			//position - position of object
		Vector3 m = Vector3.zero;

			float mapsize = 7433.2f;
			float x_ini = 2220.2f;
			float z_ini = 848.9f;
			// Both offsets are measured from the fixed origin (2220.2, 848.9). A larger world x or
			// z gives a smaller offset.
			float x = x_ini-position.x;
			float z = z_ini-position.z;
		//should not appear
		if (x<0 || z<0){
			// A negative offset on either axis returns Vector3.zero instead of a map point.
			return m;
		}
		// Example: position.x = -1496.4 gives x = 3716.6, which is half of 7433.2. m.x then
		// becomes map.width/2 plus the map's local x.
		m.x = ((x*map.width)/mapsize) + map.transform.localPosition.x;
		m.y = ((z*map.height)/mapsize) + map.transform.localPosition.y;
		m.z = -2;
		
		return m;
	}
		
	public virtual  void DropFlag(){
			// With no subscribers the event is null, so invoking it without this check would
			// throw.
			if (OnDropFlag != null) {
					OnDropFlag();
			}
	}

	public virtual void ReleaseControl() {
			controlReleased = true;
	}
		
	public virtual float getSpeed(){
			return speed;
	}
		
	public virtual bool isAtEnemyAirport(){
			if (isAirplaneGrounded() && currentlyObjectHit!=null && currentlyObjectHit.name=="takeoffenemy"){
					return true;
			}
			return false;
	}
		
	public virtual bool isFireAllowed(){
			return numberOfFires > 0;
	}
		
	public virtual bool isAtFriendAirport(){
			if (isAirplaneGrounded() && currentlyObjectHit!=null){
					// "takeoff" counts as home for team 0 and "takeoffenemy" for team 1. In
					// all-vs-all mode either strip counts.
					if ((currentlyObjectHit.name=="takeoff" && 
						(SmartFoxManager.allVsAll || SmartFoxManager.getAirplaneTeam()==0))
						 || 
							(currentlyObjectHit.name=="takeoffenemy" && 
								(SmartFoxManager.allVsAll || SmartFoxManager.getAirplaneTeam()==1))){
							  						return true;
					}
			}
			return false;
	}
		
	public virtual bool isDead(){
			return hitNumber<=0;
	}
		
	public virtual bool isWater() {
			return underwater.underwater;	
	}
		
	public virtual int numberOfBombs{
			get {return bombs;}
			// Also sets bombText, so bombText must be assigned before anything writes this
			// property.
			set{bombs = value;  bombText.Text = "" + value ;}
	}
		
	public virtual int numberOfFires{
			get{return fires;}
			set{fires = value; fireText.Text = "" + value;}
	}
		
	public virtual void Reload(){
			numberOfBombs = initNumberOfBombs;
			numberOfFires = initNumberOfFires;		
	}
		
	public virtual bool setBrake() {
			// Each call flips between brake and throttle and returns the new state.
			brake= !brake;	
			return brake;
	}
		
	public virtual void setMaxSpeed(float sp){
			maxspeed = sp;
	}

}
