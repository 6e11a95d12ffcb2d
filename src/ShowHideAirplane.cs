using System;
using UnityEngine;

/**
    Controls the airplanes loaded in the game.
*/
public class ShowHideAirplane : MonoBehaviour {
	/// <summary>
	/// Fields below are wired in the inspector; fire, bomb, map and the gauge transforms are only
	/// passed on to the engine when running under Oculus.
	/// </summary>
	public Transform	fire;
	public Transform	bomb;
	public Transform 	altimeter;
	public Transform 	speedometer;
	public Transform	map;
	public Transform 	altimeterArrow;
	public Transform 	speedometerArrow;
	public GameObject 	mist;
	public GameObject 	parachuterPre;
	public GameObject[] tankplayer;
	public GameObject 	currentPlane;
	public GameObject 	bigBombPrefab;
	/// <summary>
	/// Holds at most one bomb at a time; set to null once it is dropped, destroyed or a
	/// non-airplane body is loaded, so CreateBomb can build a new one.
	/// </summary>
	private GameObject 	bigBomb = null;
	public EngineManager propeller;
	public Transform 	lightSource; //light for personal shadow
	public Transform 	myCamera; //camera with shadow
	public Transform 	airplane;
	public Transform 	targetTransform;
	private NetworkAirplane network;
	private CustomHudManager.HudTypeEnum hudType;
	public Transform[] 	spawns;
	public bool 		display = true;
	public bool 		bombEnabled = true;
	public AirplaneType indexPlane = AirplaneType.Unknown;
	public int 			indexTank = -1;
	/// <summary>
	/// Vector3.zero marks that the light's original pose has not been captured yet; the first Init
	/// call records it and later calls restore it.
	/// </summary>
	private Vector3 	lightPositionOrig = Vector3.zero;
	private Quaternion	lightRotationOrig = Quaternion.identity;
	public float 		farViewAirplaneDistance = 12.5f; //default"12.5F"
	public float 		farViewTankDistance = 14f; //default "14F"
	
	/// <summary>
	/// Indexes into spawns: 0 and 1 are the airports, 2 and 3 the carriers, so carrier modes need
	/// at least four spawns.
	/// </summary>
	private int 		SpawnFriendAirport = 0;
	private int			SpawnEnemyAirport = 1;
	/// <summary>
	/// Stays -1 in the shown code, so in all-vs-all mode the random generator is reseeded on every
	/// spawn request.
	/// </summary>
	private int spawnNext = -1;
	private int currentSpawnPoint = -1;
	public bool			immuneToCrash = false;
	/// <summary>
	/// The carrier indexes are compared against currentSpawnPoint to decide wheel height and
	/// whether OnNonCarrierSpawn fires.
	/// </summary>
	private static int	CARRIERLEFT = 3;
	private static int 	CARRIERRIGHT = 2;
	/// <summary>
	/// Raised after an airplane spawn or relocation that is not on either carrier.
	/// </summary>
	public event Action OnNonCarrierSpawn;
	
	/// <summary>
	/// Only multiplayer gets a bomb; network is looked up once from the object named "airplane" so
	/// DropBomb can broadcast the drop.
	/// </summary>
	public void InitBomb() {
		if (SmartFoxManager.IsInitialized() && SmartFoxManager.Connection.IsConnected) {
			if ( network == null) {
				network = (NetworkAirplane)GameObject.Find("airplane").GetComponent(typeof(NetworkAirplane));
			}
			CreateBomb();
		}
	}

	/// <summary>
	/// Does nothing if a bomb is already attached or bombs are disabled, so repeated calls never
	/// stack bombs.
	/// </summary>
	private void CreateBomb() {
		if ( bigBomb == null && bombEnabled) {
			Quaternion rot = transform.rotation;
			float bombLift = 0;
			// The FokkerE3 model sits higher, so its bomb is lifted 0.3 units: local y becomes
			// -0.1200539 + 0.3 = 0.1799461.
			if ( indexPlane == AirplaneType.FokkerE3 ) { bombLift =	0.3f;}
			bigBomb = (GameObject)ObjectInstantiator.Instantiate( 
				bigBombPrefab, 
				transform.position, 
				Quaternion.Euler(285.756f+rot.x, rot.y, -180+rot.z ) 
			);
			// The local pose is set while the parent is this transform and the parent is then
			// switched to currentPlane, keeping that world pose under the plane model.
			bigBomb.transform.parent = transform;
			bigBomb.transform.localRotation = Quaternion.Euler(285.756F,180f, -180);
			bigBomb.transform.localPosition = new Vector3(-9.022757E-07F, -0.1200539f+bombLift, 0.6065674f);
			bigBomb.transform.parent = currentPlane.transform;
		}
	}

	/// <summary>
	/// Re-arms after a drop; needs the bigBomb slot cleared, which DropBomb does.
	/// </summary>
	public void Reload() {
		if ( SmartFoxManager.IsInitialized() && SmartFoxManager.Connection.IsConnected) {
			CreateBomb();
		}
	}

	public void RemoveBomb() {
		if ( bigBomb != null) {
			UnityEngine.Object.Destroy(bigBomb);
			bigBomb = null;
		}
	}
	/// <summary>
	/// Does nothing without an attached bomb. The bomb must be made non-kinematic before its
	/// velocity is set, or the velocity has no effect.
	/// </summary>
	public void DropBomb(BombCamera bombCamera, Vector3 velocity) {
		if ( bigBomb != null) {
			bigBomb.SetActiveRecursively(true);
			BombTrajectory trajectory = bigBomb.GetComponent<BombTrajectory>();
			bigBomb.GetComponent<Rigidbody>().isKinematic=false;
			bigBomb.GetComponent<Rigidbody>().velocity = velocity;
			trajectory.bombEnabled = true;
			trajectory.ResetBomb(bombCamera);
			// Uses network, which is assigned only in InitBomb, so a bomb must have been created
			// through it first.
			network.Bomb(bigBomb.transform.position, bigBomb.transform.rotation, velocity);
			// The bomb is released to fly on its own; clearing the slot keeps RemoveBomb and
			// DisplayAirplane from touching it.
			bigBomb = null;
		}
	}

	/**
		Set the location for the airplane. It takes in consideration the dynamic lighting so
		the shadow is visible 
	
		@posx, @posy and @posz where to put the plane
		@rotx, roty and rotz how to orient the airplane
	*/
	private void SetLocation( float posx, float posy, float posz, float rotx, float roty, float rotz ) {
		// needed for personal shadow
		Transform lightParent = lightSource.parent;
		// Light and camera are parented to the airplane only while it moves, then returned, so
		// they move with it and keep their offset for the shadow.
		Transform cameraParent = myCamera.parent;
		lightSource.parent = airplane;
		myCamera.parent = airplane;
		airplane.position =new Vector3(posx, posy, posz);
		airplane.rotation =Quaternion.Euler(rotx, roty, rotz);
		Debug.Log("airplane position:"+airplane.position+"airplane rotation"+airplane.eulerAngles+" local:"+airplane.localEulerAngles);
		lightSource.parent = lightParent;
		myCamera.parent = cameraParent;
	}

	/**
		Orients the plane to look to a certain vector. It takes in consideration the dynamic lighting so
		the shadow is visible 
	
		@lookAt where to orient the plane
	*/
	private void SetLookAt(Vector3 lookAt) {
		//we need to perform this operations to make the shadow work
		Transform lightParent = lightSource.parent;
		// Same temporary reparenting as SetLocation so the light and camera follow the turn.
		Transform cameraParent = myCamera.parent;
		lightSource.parent = airplane;
		myCamera.parent = airplane;
		airplane.LookAt(lookAt);
		lightSource.parent = lightParent;
		myCamera.parent = cameraParent;
	}

	/**
		Set the visuals for the parachuter. Remove any busyness and does ensure
		32 layermask for all meshes
	*/
	public void InitParachuter() {
		// Clearing bigBomb drops the reference without destroying it; call RemoveBomb first if a
		// bomb may still be attached.
		hudType = CustomHudManager.HudTypeEnum.parachuterHud;
		bigBomb = null;
		currentPlane = (GameObject)ObjectInstantiator.Instantiate( parachuterPre,targetTransform.position, targetTransform.rotation );
		UnityEngine.Object.Destroy(currentPlane.GetComponent<Rigidbody>());
		Renderer[] rens = currentPlane.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in rens) {
			// Every renderer goes to the "myself" layer; self-collision on that layer is then
			// turned off so the player's own parts never collide.
			r.gameObject.layer= LayerMask.NameToLayer("myself");
		}
		currentPlane.layer = LayerMask.NameToLayer("myself");
		currentPlane.transform.parent=transform;
		Physics.IgnoreLayerCollision(currentPlane.layer,currentPlane.layer);
		propeller = (EngineManager) currentPlane.GetComponent( typeof(EngineManager) );
		// Needs an EngineManager on the parachuter prefab or this throws.
		if( propeller.oculusHeadp!=null) { //oculus need extra holder
			SetScreen script = (SetScreen)GameObject.Find("cameraHolder").GetComponent(typeof(SetScreen));
			script.target=propeller.oculusHeadp; 
		}
		ActivateShadow();
	}

	/**
		Set the visuals for the fps. Remove any busyness and does ensure
		32 layermask for all meshes
	*/
	public void InitFPS() {
		hudType = CustomHudManager.HudTypeEnum.fpsHud;
		bigBomb = null;
		// Unlike InitParachuter, spawns at this object's position rather than targetTransform's.
		currentPlane = (GameObject)ObjectInstantiator.Instantiate( parachuterPre, transform.position, targetTransform.rotation );
		UnityEngine.Object.Destroy(currentPlane.GetComponent<Rigidbody>());
		Renderer[] rens = currentPlane.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in rens) {
			r.gameObject.layer= LayerMask.NameToLayer("myself");
		}
		currentPlane.layer = LayerMask.NameToLayer("myself");
		currentPlane.transform.parent=transform;
		Physics.IgnoreLayerCollision(currentPlane.layer,currentPlane.layer);
		propeller = (EngineManager) currentPlane.GetComponent( typeof(EngineManager) );
		ActivateShadow();
	}

	/**
		Set the visuals for the tank. Remove any busyness and does ensure
		32 layermask for all meshes
		
		@index which bot we want to use
	*/
	public EngineManager InitTank(int index ) {
		hudType = CustomHudManager.HudTypeEnum.tankHud;
		bigBomb = null;
		SetScreen script = (SetScreen)GameObject.Find("cameraHolder").GetComponent(typeof(SetScreen));
		bool displayGun = false;
		Vector3 location = airplane.position;
		Vector3 alignWithNormal = airplane.rotation.eulerAngles;
		RaycastHit hit;
		//raycast from the sky to snap to the terrain
		if(Physics.Raycast(airplane.position + Vector3.up * 5, Vector3.down, out hit, 50, (1 << LayerMask.NameToLayer("terrain cast")) ) ) {	
			location = hit.point;
			alignWithNormal = hit.normal;
		}
		// Placed 2 units above the hit point to avoid starting inside the ground.
		SetLocation(location.x, location.y + 2, location.z, airplane.rotation.eulerAngles.x, airplane.rotation.eulerAngles.y, airplane.rotation.eulerAngles.z);
		// Note this looks toward the normal treated as a point, not along it.
		SetLookAt(alignWithNormal);
		Quaternion rot = transform.rotation;
		//we need to acommodated the rotation since tanks goes forward to +x instead of +z - the rest is same
		currentPlane = (GameObject)ObjectInstantiator.Instantiate( tankplayer[index], 
		                   new Vector3(transform.position.x,transform.position.y,transform.position.z), 
		                   Quaternion.Euler(rot.x ,-90f+rot.y  , rot.z  ) 
		               );
		UnityEngine.Object.Destroy(currentPlane.GetComponent<Rigidbody>());
		Renderer[] rens = currentPlane.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in rens) {
			r.gameObject.layer= LayerMask.NameToLayer("myself");
		}
		currentPlane.layer = LayerMask.NameToLayer("myself");
		currentPlane.transform.parent=transform;
		Physics.IgnoreLayerCollision(currentPlane.layer,currentPlane.layer);
		script.maxDistance = farViewTankDistance;
		//move the tank so we can look the ground better
		currentPlane.transform.localPosition =  new Vector3(0, -0.4064059f, -1.5f);
		currentPlane.transform.localRotation = Quaternion.Euler(0,-90,0);
		// hit is only filled when the raycast succeeded; on a miss the normal here is a zero
		// vector and the tank stands upright. The heading is kept.
		airplane.transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal == Vector3.zero ? Vector3.up : hit.normal) * Quaternion.Euler(0, airplane.transform.eulerAngles.y, 0);
		indexTank = index;
		propeller = (EngineManager) currentPlane.GetComponent( typeof(EngineManager) );
		if (InputManager.isOculus &&  propeller.oculusHeadp != null) {
			script.target=propeller.oculusHeadp; //oculus need extra holder
		}
		propeller.dualGun = displayGun;
		// Captures the light pose and camera shadow offset once; later vehicles reset the light to
		// that pose so the offset stays valid.
		if ( lightPositionOrig == Vector3.zero) {
			lightRotationOrig = lightSource.rotation;
			lightPositionOrig = lightSource.position;
			script.myOffset =  lightSource.position - currentPlane.transform.position; //for shadows
		}
		else {
			lightSource.rotation=lightRotationOrig;
			lightSource.position=lightPositionOrig;
		}
		ActivateShadow();
		return propeller;
	}

	/**
		Returns a child in a position. It can be use to put the airplane in an gameobject
		that contains multiple child locations.
	
		@spawnIndex the position to generate the child
	*/
	private Transform getChildSpawn(int spawnIndex ) {
		// GetComponentsInChildren includes the spawn itself, so the random pick may return the
		// parent as well as any child.
		Transform[] children = spawns[spawnIndex].GetComponentsInChildren<Transform>(false);
		if(children==null || children.Length == 0) {
			return spawns[spawnIndex];
		}
		else {
			// The int overload of Random.Range excludes the upper bound, so the index stays within
			// children.
			return (Transform)children[UnityEngine.Random.Range(0, children.Length )];
		}
	}

	/**
		Returns the spawn to use for an airplane type, depending on game mode and side.
	
		@index the airplane type
	*/
	private int getSpawnIndex(AirplaneType index ) {
		if(SmartFoxManager.allVsAll) {
			if( spawnNext == -1) { UnityEngine.Random.seed = DateTime.Now.Millisecond; }
			// Any spawn, carriers included, may be picked.
			return UnityEngine.Random.Range(0, spawns.Length );
		}
		else {
			// Carriers are used only with more than two spawns; value 0 and the listed types go
			// left, all others right.
			if(SmartFoxManager.bombCarriers && spawns.Length>2 ) {
				if((int)index == 0 || index == AirplaneType.SpadXIII || index== AirplaneType.NieuportXI || index== AirplaneType.NieuportXVII || index == AirplaneType.SE5A || index== AirplaneType.Tripehound || index== AirplaneType.SopwithCamel) { //english style airplane
					return CARRIERLEFT;
				}
				else {
					return CARRIERRIGHT;
				}
			}
			else {
				if((int)index == 0 || index == AirplaneType.SpadXIII || index== AirplaneType.NieuportXI || index== AirplaneType.NieuportXVII || index == AirplaneType.SE5A || index== AirplaneType.Tripehound || index== AirplaneType.SopwithCamel) { //english style airplane
					return SpawnFriendAirport;
				}
				// FokkerE3 goes to the enemy airport online, and to the friendly one offline.
				if( index == AirplaneType.FokkerE3 ) {
					if(SmartFoxManager.IsInitialized() && SmartFoxManager.Connection.IsConnected) {
						//if plane is germanstyle move it to player gate
						return SpawnEnemyAirport;
					}
					else {
						//if plane is germanstyle move it to player gate
						return SpawnFriendAirport;
					}
				}
				else { //Germans
					return SpawnEnemyAirport;
				}
			}
		}
	}
	
	/**
		Returns a instance to a GameObject of a plane 
	
		@avionid the index to generate the child
	*/
	private GameObject LoadPlane( AirplaneType avionid ) {
		return GameManager.Instance().fromAvionIdToGameObject((int)avionid);
	}

	/**
		Relocate the airplane physical object to the location the manager wants
		@rb rigidbody to relocate
		@allowRandom whether the relocation may generate a random spawn point or which spawn to use
    */
	public void RelocateFromSpawns( Rigidbody rb, bool allowRandom ) {
		// With allowRandom false the last stored spawn is reused; currentSpawnPoint must already
		// be valid (it starts at -1).
		SmartFoxManager.Log("relocating from spawns");
		if(allowRandom) {
			currentSpawnPoint = getSpawnIndex(indexPlane);
		}
		// Crash immunity lasts 5 seconds after every relocation.
		immuneToCrash = true;
		Invoke("DisableImmuneToCrash",5);
		Transform spawnPoint = getChildSpawn(currentSpawnPoint);
		if(indexPlane == AirplaneType.AlbatrosD3 || indexPlane == AirplaneType.FokkerE3 || indexPlane == AirplaneType.AlbatrosD5 
		|| indexPlane == AirplaneType.PfalzD3 ||indexPlane == AirplaneType.FokkerDR1 || indexPlane == AirplaneType.FokkerDVII || indexPlane == AirplaneType.FokkerD8 
		) { 
			if(indexPlane == AirplaneType.FokkerE3 ) {
				rb.MovePosition(spawnPoint.position + Vector3.up*.5F); //raise the plane a few cm due the wheels
			}
			else {
				if(indexPlane == AirplaneType.FokkerDR1 && (currentSpawnPoint == CARRIERLEFT || currentSpawnPoint == CARRIERRIGHT)) { //on carrier
					rb.MovePosition(spawnPoint.position + Vector3.up*.5F); //raise the plane a few cm due the wheels
				}
				else {
					rb.MovePosition(spawnPoint.position); //set original otherwise
				}
			}
			// Only the spawn's yaw is kept so the plane sits level.
			rb.MoveRotation( Quaternion.Euler(0, spawnPoint.eulerAngles.y,0) ); //force straight
		}
		else {
			rb.MovePosition(spawnPoint.position); //set original otherwise
			rb.MoveRotation( Quaternion.Euler(0, spawnPoint.eulerAngles.y,0) ); //force straight
		}
		if(currentSpawnPoint != CARRIERLEFT && currentSpawnPoint != CARRIERRIGHT) {
			if(OnNonCarrierSpawn!=null) {
				OnNonCarrierSpawn();
			}
		}
	}
	/** used to specify no crash immunity after a specified time */
	public void DisableImmuneToCrash() {
		immuneToCrash = false;
	}
	
	/**
		Set the visuals for the plane. Remove any busyness and does ensure
		32 layermask for all meshes
		
		@index which airplane we want to use
	*/
	public EngineManager InitAirplane(AirplaneType index) {
		// Same 5-second crash immunity as on relocation.
		immuneToCrash = true;
		Invoke("DisableImmuneToCrash",5);
		hudType = CustomHudManager.HudTypeEnum.airplaneHud;
		SetScreen script = (SetScreen)GameObject.Find("cameraHolder").GetComponent(typeof(SetScreen));
		bool dualGun = false;
		indexPlane = index;
		currentSpawnPoint = getSpawnIndex(index);
		Transform spawnPoint = getChildSpawn(currentSpawnPoint);
		Quaternion rot = transform.rotation;
		// Value 0 of AirplaneType takes this branch; an index matching no branch leaves
		// currentPlane unchanged from before.
		if( (int)index == 0 ) { //sopwith
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f, spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x  , 0, 0) );
			script.maxDistance = farViewAirplaneDistance;
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
		}
		else if( index == AirplaneType.PfalzD3 ) {
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f,spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x, 0, 0) );
			script.maxDistance = farViewAirplaneDistance;
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
			dualGun = true;
		}
		else if( index == AirplaneType.FokkerDVII  ) {
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f,spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x, 0, 0) );
			script.maxDistance = farViewAirplaneDistance;
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
			dualGun = true;
		}
		else if( index == AirplaneType.FokkerD8  ) {
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f,spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x, 0, 0) );
			script.maxDistance = farViewAirplaneDistance;
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
			dualGun = true;
		}
		else if( index == AirplaneType.FokkerDR1  ) {			
			if(SmartFoxManager.IsInitialized() && SmartFoxManager.Connection.IsConnected) {
				//move it to player position a bit higher Y=.5 so the plane can go down to a desired location
				SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f, spawnPoint.eulerAngles.y,0); 
				// Online FokkerDR1 uses 344.5 degrees of pitch rather than 344.2439.
				currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.5f+rot.x, 0,  0+rot.z) );
				currentPlane.transform.parent=transform;
				currentPlane.transform.localRotation = Quaternion.Euler(344.5F, 0, 0);
				script.maxDistance = farViewAirplaneDistance;
				dualGun=true;
			}
			else {
				SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f, spawnPoint.eulerAngles.y,0);
				currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x, 0,  0+rot.z) );
				currentPlane.transform.parent=transform;
				currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
				script.maxDistance = farViewAirplaneDistance;
			}
		}
		else if( index == AirplaneType.AlbatrosD3  ) {
			// Albatros and FokkerE3 place the rig with zero pitch, while the model still gets
			// 344.2439 locally.
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 0, spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x  , 0,  0+rot.z) );
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
			script.maxDistance = farViewAirplaneDistance;
			dualGun=true;
		}
		else if( index == AirplaneType.AlbatrosD5 ) {
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 0, spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x  , 0,  0+rot.z) );
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
			script.maxDistance = farViewAirplaneDistance;
			dualGun=true;
		}
		else if( index == AirplaneType.FokkerE3 ) {
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 0, spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x  , 0,  0) );
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
			script.maxDistance = farViewAirplaneDistance;
		}
		else if( index == AirplaneType.SpadXIII  ) {
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f, spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x  , 0,  0+rot.z) );
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439f, 0, 0);
			script.maxDistance = farViewAirplaneDistance;
			dualGun = true;
		}
		else if( index == AirplaneType.SopwithCamel  ) {
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f, spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x , 0,  0+rot.z) );
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
			script.maxDistance = farViewAirplaneDistance;
			dualGun = true;
		}
		else if( index == AirplaneType.Tripehound  ) {
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f, spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x  , 0,  0+rot.z) );
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439f, 0, 0);
			script.maxDistance = farViewAirplaneDistance;
			dualGun=true;
		}
		else if( index == AirplaneType.NieuportXVII  ) {
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f, spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x  , 0,  0+rot.z) );
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
			script.maxDistance = farViewAirplaneDistance;
			dualGun=true;
		}
		else if( index == AirplaneType.NieuportXI  ) {
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f, spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x  , 0,  0+rot.z) );
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
			script.maxDistance = farViewAirplaneDistance;
			dualGun=true;
		}
		else if( index == AirplaneType.SE5A  ) {
			SetLocation(spawnPoint.position.x, spawnPoint.position.y,spawnPoint.position.z, 344.2439f, spawnPoint.eulerAngles.y,0);
			currentPlane = (GameObject)ObjectInstantiator.Instantiate( LoadPlane(index), transform.position, Quaternion.Euler(344.2439f+rot.x  , 0,  0+rot.z) );
			currentPlane.transform.parent=transform;
			currentPlane.transform.localRotation = Quaternion.Euler(344.2439F, 0, 0);
			script.maxDistance = farViewAirplaneDistance;
			dualGun=true;
		}
		if(currentSpawnPoint != CARRIERLEFT && currentSpawnPoint != CARRIERRIGHT) {
			if(OnNonCarrierSpawn!=null) {
				OnNonCarrierSpawn();
			}
		}
		// The model's own rigidbody is removed so only the parent's physics drives it.
		UnityEngine.Object.Destroy(currentPlane.GetComponent<Rigidbody>());
		indexPlane = index;
		// indexPlane must be set before InitBomb because CreateBomb reads it for the FokkerE3
		// offset.
		InitBomb();
		currentPlane.transform.localScale =Vector3.one * 2; //for maintaining the same relative size [smaller intially in fbx 0.5]
		indexPlane = index;
		propeller = (EngineManager) currentPlane.GetComponent( typeof(EngineManager) );
		// Paint and pilot are applied after the model exists and is scaled.
		propeller.SetTexture( SmartFoxManager.paintId);
		propeller.CreatePilot();
		if ( InputManager.isOculus && propeller.oculusHeadp != null ) {
			script.target=propeller.oculusHeadp; //oculus need extra holder
			propeller.setHolders( speedometer, speedometerArrow, altimeter, altimeterArrow, map, fire, bomb);
		}
		propeller.dualGun = dualGun;
		if ( lightPositionOrig == Vector3.zero) {
			lightRotationOrig = lightSource.rotation;
			lightPositionOrig = lightSource.position;
			script.myOffset =  lightSource.position - currentPlane.transform.position; //for shadows
		}
		else {
			lightSource.rotation=lightRotationOrig;
			lightSource.position=lightPositionOrig;
		}
		ActivateShadow();
		return propeller;
	}

	/**
		Set the shadows for the aircraft in 1: projectors (mobile default) or 2: camera based
		see @QualityManager
    */
	private void ActivateShadow() {
		// Only projector shadows need retargeting; other shadow types are left as they are.
		if( QualityManager.Instance.qualityLevel.shadows == QualityManager.ShadowType.Projector) {
			if(currentPlane == null) { return ;}
			if(lightSource != null) {
				CharacterShadow characterShadow = lightSource.GetComponent<CharacterShadow>();
				if ( characterShadow != null) {
					characterShadow.target = currentPlane; //re-target the animation
					characterShadow.enabled = true;
				}
			}
		}
	}

	/**
		Controls whether the plane and FX (bomb) gameobjects are display
		for performance when the plane is out of view
    */
	public void DisplayAirplane(bool show) {
		// The shadow is refreshed even when hiding.
		display = show;
		if(propeller != null) {
			propeller.DisplayAirplane(show);
		}
		if( bigBomb != null) {
			bigBomb.SetActiveRecursively(show);
		}
		ActivateShadow();
	}
}
