/*
 * Drives one capture-the-flag flag, either the friendly or the enemy one as set by friendFlag, and
 * keeps it in step with the SmartFox room. Awake restores the flag from room variables: carried by
 * a user, lying at a stored position, or at base. LockPosition (pickup), UnlockPosition (drop),
 * ResetFlag and FlagCaptured change the shared pickedup/atBase state and the physics mode. When
 * the local player acts, they report the change through NetworkAirplane. While the flag is
 * dropped, gravity is on and FixedUpdate settles it on the ground, or resets it over water or when
 * nothing is below.
 */
using UnityEngine;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

public class FlagController : MonoBehaviour {
	
	public TronTrail trail;
	public GameObject flagHouseSparks;
	public GameObject lightRay;
	public Transform airplane;
	public Transform baseGame;
	public NetworkAirplane network;
	public bool friendFlag = true;
	/// <summary>
	/// True while someone carries the flag; UnlockPosition ignores drops while it is false.
	/// </summary>
	private bool pickedup;
	private Rigidbody myRigidbody;
	private Transform myTransform;
	public int CurrentOrLastUser;
	/// <summary>
	/// Cleared on pickup, or when Awake finds a stored position away from base.
	/// </summary>
	private bool atBase=true;
	/// <summary>
	/// Set for 3 seconds after the local player drops the flag, so OnTriggerEnter does not pick it
	/// straight back up.
	/// </summary>
	public bool ignoreMyself;
	public MovingAirplane movingairplane;
	
	
	public bool IsAtBase()
	{
		return atBase;
	}
	
	/// <summary>
	/// Cached on first access; GetComponent runs only while the cache is null.
	/// </summary>
	public Rigidbody rb {
		get {	
			if (myRigidbody == null) {
				myRigidbody = GetComponent <Rigidbody>();
			}
		
			return myRigidbody;
		}
	}
	
	
	
	public Transform tr {
		get { 	
			if (myTransform == null) {
				myTransform = transform;
			}
			
			return myTransform;
		}
	}
	
	void Awake() {
		// Subscribes to the airplane's drop and pickup events so those changes reach this flag;
		// movingairplane must be assigned before Awake.
		movingairplane.OnDropFlag += UnlockPosition;
		movingairplane.OnPickupFlag += LockPosition;
		// Room variable names end in f for the friendly flag and e for the enemy one; for example,
		// fuf holds the carrier of the friendly flag.
		string flag = friendFlag?"f":"e";
		if(SmartFoxManager.room.ContainsVariable("fu"+flag)) {
			var user 	= SmartFoxManager.room.GetVariable("fu"+flag).GetIntValue();
			// A carrier value of -1 means nobody carries the flag.
			if(user == -1) {
				Vector3 position = Vector3.zero;
				Quaternion rotation = Quaternion.identity;
				if(SmartFoxManager.room.ContainsVariable("fx"+flag)) {
					position.x = (float)SmartFoxManager.room.GetVariable("fx"+flag).GetDoubleValue();	
				}
				if(SmartFoxManager.room.ContainsVariable("fy"+flag)) {
					position.y = (float)SmartFoxManager.room.GetVariable("fy"+flag).GetDoubleValue();		
				}
				if(SmartFoxManager.room.ContainsVariable("fz"+flag)) {
					position.z = (float)SmartFoxManager.room.GetVariable("fz"+flag).GetDoubleValue();			
				}
				
				// Any missing rotation component keeps its identity value (x, y and z 0, w 1).
				if(SmartFoxManager.room.ContainsVariable("frx"+flag))
					rotation.x = (float)SmartFoxManager.room.GetVariable("frx"+flag).GetDoubleValue();
				if(SmartFoxManager.room.ContainsVariable("fry"+flag))
					rotation.y = (float)SmartFoxManager.room.GetVariable("fry"+flag).GetDoubleValue();
				if(SmartFoxManager.room.ContainsVariable("frz"+flag))
					rotation.z = (float)SmartFoxManager.room.GetVariable("frz"+flag).GetDoubleValue();
				if(SmartFoxManager.room.ContainsVariable("frw"+flag))
					rotation.w = (float)SmartFoxManager.room.GetVariable("frw"+flag).GetDoubleValue();

				// A zero position counts as no stored position, so the flag stays at base.
				if(position != Vector3.zero) {
					tr.position = position;
					tr.rotation = rotation;
					atBase = false;
				}
				flagHouseSparks.SetActive(false);
			} else {
				flagHouseSparks.SetActive(true);
				// If the carrier is not among the known players, the flag is left as it is.
				var playerState = network.getPlayer(user);
				if(playerState != null) {
					AssignToPlayer(playerState);
				}
			}
		}
	}
	
	public void FastTrail()
	{
		trail.FastTrail();
	}
	
	public void SlowTrail()
	{
		trail.SlowTrail();
	}
	
	/// <summary>
	/// id is the user who caused the reset, and the return is sent only when it is the local user.
	/// FlagCaptured and FixedUpdate pass -1 and send their own messages.
	/// </summary>
	public void ResetFlag(int id) {
		Debug.LogError("reset flag:"+id);
		ignoreMyself = false;
		rb.isKinematic = true;
		rb.useGravity = false;
		pickedup = false;
		atBase = true;
		flagHouseSparks.SetActive(false);
		if(friendFlag)
			movingairplane.ResetFriendFlag(tr);
		else 
			movingairplane.ResetEnemyFlag(tr);
		
		lightRay.SetActive(true);
		FastTrail();
		if(id == SmartFoxManager.Connection.MySelf.Id)
			network.SendFlagReturned(friendFlag, tr.position, tr.rotation);
		gameObject.SetActive(true);
	}
	
	public void OnTriggerEnter(Collider c) {
		// The local player's collider touching the flag counts as a pickup attempt, unless a
		// recent drop set ignoreMyself.
		if(movingairplane != null && c.CompareTag("myself")  && !ignoreMyself) {
			LockPosition(SmartFoxManager.Connection.MySelf.Id, friendFlag);
		}
	}
	
	/// <summary>
	/// Reparents the flag to baseGame before deactivating it, so it no longer follows a vehicle.
	/// </summary>
	public void HideFromView() {
		Debug.LogError("hidefromview");
		tr.parent = baseGame;	
		gameObject.SetActive(false);
		flagHouseSparks.SetActive(true);
	}
	
	public void OnDestroy() {
		Debug.LogError("something destroyed the flag, which should only happen moving to main menu");
	}
	
	/// <summary>
	/// Attaches the flag to the remote carrier's current body, checked in the order airplane, tank,
	/// parachuter, FPS; with none of these, the flag is hidden. Does nothing for the local user.
	/// </summary>
	public void AssignToPlayer(NetworkAirplane.State player) {
		if(player.userid != SmartFoxManager.Connection.MySelf.Id) {
			LockPosition(player.userid, friendFlag);
			Transform flag = tr;
			
			if(player.instanceAirplane != null) {
				var instance = player.instanceAirplane;
				
				flag.parent = instance.transform;
				flag.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);
				flag.transform.localPosition = Vector3.zero;
				// Points the flag along the airplane's up axis, then zeroes its local Y rotation.
				flag.LookAt(flag.position + (instance.transform.up*2));
				flag.localEulerAngles = new Vector3(flag.localEulerAngles.x, 0, flag.localEulerAngles.z);
				FastTrail();
				gameObject.SetActive(true);
			} else if(player.instanceTank != null) {
				var instance = player.instanceTank;
				
				// On a tank, the flag is parented to the child named torret.
				flag.parent = instance.transform.FindChild("torret");
				flag.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);
				flag.transform.localPosition = Vector3.zero;
				flag.localEulerAngles = new Vector3(-90, 0, 0);
				SlowTrail();
				gameObject.SetActive(true);
			} else if(player.instanceParachuter != null) {
				var instance = player.instanceParachuter;
				
				flag.parent = instance.transform;
				flag.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
				flag.transform.localPosition = new Vector3(0.135f, 0.631f, 0);
				flag.localEulerAngles = new Vector3(-65.89368f, -90, 90);
				SlowTrail();
				gameObject.SetActive(true);
			} else if(player.instanceFPS != null) {
				var instance = player.instanceFPS;
				
				flag.parent = instance.transform;
				flag.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
				flag.transform.localPosition = new Vector3(0.135f, 0.631f, 0);
				flag.localEulerAngles = new Vector3(-65.89368f, -90, 90);
				SlowTrail();
				gameObject.SetActive(true);
			} else {
				HideFromView();
			}
		}
	}
	
	/// <summary>
	/// For the local user, touching their own team's flag away from base returns it (team 0 owns
	/// the friendly flag, team 1 the enemy flag). Touching it at base does nothing, and any other
	/// case picks the flag up and notifies the network. For another user, only the matching flag
	/// (friendly == friendFlag) is marked as carried.
	/// </summary>
	public void LockPosition(int id, bool friendly) {
		UnIgnoreMyself();
		if(id == SmartFoxManager.Connection.MySelf.Id) {
			Debug.LogError("lock position i'm getting it friendly:"+friendly+" pickedup:"+pickedup+" atbase:"+atBase+" team:"+SmartFoxManager.getAirplaneTeam());
			// Ignored while the flag is already carried or the airplane is dead.
			if(!pickedup && !movingairplane.isDead()) {
				if(SmartFoxManager.getAirplaneTeam() == 0 && friendFlag) {
					if(!atBase) {
						ResetFlag(id);
					}
				} else if(SmartFoxManager.getAirplaneTeam() == 1 && !friendFlag) {
					if(!atBase) {
						ResetFlag(id);
					}
				} else {
					Debug.LogError("should be mine now");
					CurrentOrLastUser = id;
					movingairplane.screenManager.flagBt.SetActive(true);
					movingairplane.PickupFlag(this);
					// Kinematic with gravity off, so physics does not move the flag while it is
					// carried.
					rb.isKinematic = true;
					rb.useGravity = false;
					pickedup = true;
					atBase = false;
					lightRay.SetActive(false);
					flagHouseSparks.SetActive(true);
					network.SendFlagPickUp(friendFlag);
				}
			}
		} else {
			if(friendly == friendFlag) {
				Debug.LogError("lock position another person got it:"+id+" friendly:"+friendly+" pickedup:"+pickedup);
				CurrentOrLastUser = id;
				movingairplane.screenManager.flagBt.SetActive(false);
				rb.isKinematic = true;
				rb.useGravity = false;
				pickedup = true;
				atBase = false;
				flagHouseSparks.SetActive(true);
				lightRay.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Kinematic flags are placed directly; non-kinematic ones go through MovePosition and
	/// MoveRotation on the rigidbody.
	/// </summary>
	public void MoveTo(Vector3 pos, Quaternion rot) {
		gameObject.SetActive(true);
		if(rb.isKinematic) {
			tr.position = pos;
			tr.rotation = rot;
		} else { 
			rb.MovePosition(pos);
			rb.MoveRotation(rot);
		}
	}
	
	/// <summary>
	/// The local player carries the flag when its parent is on the myself layer; an unparented flag
	/// never counts.
	/// </summary>
	public bool DoIHaveFlag() {
		if(tr.parent == null)
			return false;
		return LayerMask.NameToLayer("myself") == tr.parent.gameObject.layer;
	}
	
	/// <summary>
	/// ResetFlag(-1) skips the return message, so only the capture is sent, with the base position
	/// set by the reset.
	/// </summary>
	public void FlagCaptured() {
		ResetFlag(-1);
		network.SendFlagCaptured(friendFlag, tr.position, tr.rotation);
	}
	
	public void UnlockPosition(int id, bool friendly) {
		// A local drop of a flag not attached to the local player is ignored, and so is any drop
		// while the flag is not carried.
		if(id == SmartFoxManager.Connection.MySelf.Id && !DoIHaveFlag()) {
			Debug.LogError("i'm trying to drop a flag that i don't have, ignoring it");
			return;
		}
		
		if(!pickedup) {
			Debug.LogError("flag was already dropped, ignoring this");
			return;
		}
		
		// Remote drops apply only to the matching flag.
		if(id == SmartFoxManager.Connection.MySelf.Id || friendFlag == friendly) {
			
			Debug.LogError("drop flag and unlock position id:"+id+" myid:"+SmartFoxManager.Connection.MySelf.Id+" friendly:"+friendly+" myflag:"+friendFlag+" pickedup:"+pickedup);
			
			movingairplane.screenManager.flagBt.SetActive(false);
			tr.parent = baseGame;
			// Turning physics on hands the flag over to FixedUpdate, which settles it.
			rb.isKinematic = false;
			rb.useGravity = true;
			tr.eulerAngles = new Vector3(0, 0, 0);
			tr.localScale = new Vector3(0.7f, 0.7f, 0.7f);
			pickedup = false;	
			FastTrail();
			gameObject.SetActive(true);
			
			if(id == SmartFoxManager.Connection.MySelf.Id) {
				Debug.LogError("dropping my flag, sending to network");
				ignoreMyself = true;
				// UnIgnoreMyself runs after 3 seconds and turns pickup by touch back on.
				Invoke("UnIgnoreMyself",3);
				network.SendFlagDrop(friendFlag, tr.position, tr.rotation);
			}
		}
	}
	
	public void UnIgnoreMyself() {
		ignoreMyself = false;
	}
	
	/// <summary>
	/// Works only while the flag is falling, that is while gravity is on.
	/// </summary>
	public void FixedUpdate() {
		if(rb.useGravity) {
			RaycastHit hit;
			// Casts down from 1 unit above the flag, up to 7000 units, ignoring the myself, flag
			// and enemy layers. For example, ground 4 units below the flag gives a hit distance of
			// 5, which is within 10, so the flag lands.
			if (Physics.Raycast(tr.position+Vector3.up*1, Vector3.down, out hit, 7000, ~((1 << LayerMask.NameToLayer("myself")) | (1 << LayerMask.NameToLayer("flag")) | (1 << LayerMask.NameToLayer("enemy"))))) {
				if(hit.distance <= 10) {
					// Landing on water returns the flag to base.
					if(hit.collider.gameObject.layer == LayerMask.NameToLayer("water")) {
						ResetFlag(-1);
						network.SendFlagPosition(friendFlag, tr.position, tr.rotation);
					} else {
						Debug.LogError("i hit:"+hit.collider.gameObject.name+" distance:"+hit.distance+" isfriend:"+friendFlag);
						
						// Stands the flag upright on the hit point and freezes physics, which
						// stops these checks.
						tr.eulerAngles = new Vector3(270, 0, 0);
						rb.useGravity = false;
						rb.isKinematic = true;
						tr.position = hit.point;
						lightRay.SetActive(true);
						FastTrail();	
						network.SendFlagPosition(friendFlag, tr.position, tr.rotation);
					}
				}
			} else {
				// With nothing below in range, the flag is returned to base.
				ResetFlag(-1);
				network.SendFlagPosition(friendFlag, tr.position, tr.rotation);
			}
		}
	}
}
