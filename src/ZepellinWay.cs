/*
 * Flies a zeppelin along a list of waypoint transforms and starts a bomb run once it reaches the
 * last one. Damage counts only after both fans have been knocked out through OneDown. At that
 * point the fan transform appears as a health bar, scaled by the remaining hits and turned toward
 * the main camera. When the hits run out, Explode sets crashed, which M7Script polls, and starts a
 * timed chain of explosions that damage and push nearby objects. zepWayPoints supplies the route
 * from its children, sorted by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ZepellinWay : MonoBehaviour, Colisionable,ColisionableZep {

	public ParticleEmitter[] myExplotions;
	public ParticleEmitter[] mySmokes;
	/// <summary>
	/// FixedUpdate divides this by 3.6, so 169.2 caps travel at 47 units per second.
	/// </summary>
	public float maxSpeed=169.2f; 
	private List<Transform> waypoints=new List<Transform>();
	/// <summary>
	/// Squared in Start so it can be compared with squared distances: 1.5 becomes 2.25.
	/// </summary>
	public float waypointRadius=1.5f;
	private Transform airplane;
	public GUIText title;
	float nextFire;
	float nextBomb;
	public int maxBombs=2;
	public GameObject[] enemies;
	public Healthbar[] rotorSmokes;
	public AudioSource[] audios;
	
	/// <summary>
	/// Counts down through OneDown. While it is nonzero, every hit is ignored.
	/// </summary>
	int fans=2;
	
	/// <summary>
	/// Overwritten in Awake with hitsToDie.
	/// </summary>
	float hitsLeft=20;
	public float hitsToDie=1f;
	public float damage=1f;
	
	Vector3 velocity = Vector3.zero;
	Vector3 currentHeading;
	Vector3 targetHeading;
	int targetwaypoint;
	Transform xform;
	Rigidbody rigidmember;
	public GameObject bomb;
	
	public int bombsToDrop=100;
	public bool crashed;
	
	bool displayTitle;
	
	SetScreen mycamara;
	public string playerId;
	public string ignoreCollision;
	
	int currentExplotion;
	public Transform fan;
	
	float maxbar;
	Transform target;
	
	bool arrived;
	bool showTitle;
	
    public string getName(){
        return null;
    }
    public string getId(){
        return null;
    }
	/// <summary>
	/// Fires one explosion every 0.4 seconds until the array is used up, then destroys the zeppelin
	/// 30 seconds later. When effects are enabled, audios is read with the same index, so it needs
	/// at least as many entries.
	/// </summary>
	public void ExplodeNext(){
		if(currentExplotion<myExplotions.Length){
			myExplotions[currentExplotion].emit =true;
			if(SmartFoxManager.Instance.listenFX){
				audios[currentExplotion].Play();
			}
			// Anything within 40 units is hit. A collider without a rigidbody uses its parent's
			// rigidbody for the push.
			Collider[] cols=Physics.OverlapSphere(myExplotions[currentExplotion].transform.position, 40);
			foreach (Collider collider in cols) {
				if(collider==null)continue;
				Rigidbody body=collider.GetComponent<Rigidbody>();
				if (!body && collider.transform.parent){
					body=collider.transform.parent.GetComponent<Rigidbody>();
				}
				GameObject go=collider.gameObject;
				// The player's object is routed to the camera holder's handler. Other objects are
				// damaged unless their tag matches ignoreCollision.
				if(go.tag=="myself"){
					if(mycamara==null){
						mycamara=GameObject.Find("cameraHolder").GetComponent<SetScreen>();
					}
					mycamara.gotBombed(myExplotions[currentExplotion].transform.position,playerId);
				}else
				if(ignoreCollision==null || ignoreCollision != go.tag){
					Colisionable h=(Colisionable)go.GetComponent( typeof(Colisionable) );
					if(h!=null){
						h.gotBombed(playerId,damage);
					}
				}
				if(body){
			    		body.AddExplosionForce(1, myExplotions[currentExplotion].transform.position, 45,2,ForceMode.Impulse);
			   	}
			}
			currentExplotion++;
			
			Invoke("ExplodeNext",0.4f);
		}else{
			Destroy(gameObject,30f);
		}
	}
	
	/// <summary>
	/// The crashed check makes this run once. It hides the bar, lets gravity pull the hull down and
	/// clears the smoke before the chain starts.
	/// </summary>
	public void Explode(){
		if(crashed)return;
		crashed=true;
		fan.gameObject.SetActiveRecursively(false);
		rigidmember.useGravity=true;
		for(int i=0;i<mySmokes.Length;i++){
			mySmokes[i].emit=false;
			mySmokes[i].ClearParticles();
		}
		Invoke("ExplodeNext",0.3f);
	}
	
	void Awake(){
		maxbar=fan.localScale.x;
		hitsLeft=hitsToDie;
		target=Camera.main.transform;
		fan.gameObject.SetActiveRecursively(false);
	}
	void OnEnable(){
		if(fans!=0){
			fan.gameObject.SetActiveRecursively(false);
		}
	}
	/// <summary>
	/// When the count reaches zero, the bar is shown and its current width is taken as full health.
	/// </summary>
	public void OneDown(){
		fans--;
		if(fans==0){
			fan.gameObject.SetActiveRecursively(true);
			maxbar=fan.localScale.x;
		}
	}
	void LateUpdate() {
		if(fan.gameObject.activeSelf){
			fan.LookAt(target);
		}
	}
	public void BeginSmoke(){
		for(int i=0;i<rotorSmokes.Length;i++){
			rotorSmokes[i].StopSmoke();
		}
		for(int i=0;i<mySmokes.Length;i++){
			if(!mySmokes[i].emit){
				mySmokes[i].emit=true;
			}
		}
	}
	
	/// <summary>
	/// Bar width is proportional to remaining hits: with hitsToDie 20 and hitsLeft 15, the width is
	/// 0.75 of maxbar.
	/// </summary>
	void Rescale(){
		Vector3 p=fan.localScale;
		p.x=maxbar*hitsLeft/hitsToDie;
		fan.localScale=p;
	}
	
	/// <summary>
	/// Each hit subtracts power. At 15 or below smoke starts, and at 0 or below the zeppelin
	/// explodes without rescaling the bar.
	/// </summary>
	public void gotHit(float power){
		if(crashed || fans!=0)return;
		hitsLeft -= power;
		if(hitsLeft <= 0)
		{
			Explode();
			return;
		}else if(hitsLeft <= 15)
		{
			BeginSmoke();
		}
		Rescale();
	}
	/// <summary>
	/// Behaves the same as the single-argument overload; where is not used.
	/// </summary>
	public void gotHit(float power,string where){
		if(crashed || fans!=0)return;
		hitsLeft-=power;
		if(hitsLeft<=0){
			Explode();
			return;
		}else if(hitsLeft<=15){
			BeginSmoke();
		}
		Rescale();
	}
	public void gotBombed(string byWho,float damage){
	}
	/// <summary>
	/// Drops one bomb every half second until bombsToDrop is spent, so the default 100 bombs take
	/// 50 seconds.
	/// </summary>
	public void dropBombs(){
		if(bombsToDrop>0){
			// The spawn point is a fixed local offset under the hull, jittered by up to 2 units
			// sideways and 4 units along its length. Each bomb also gets a random push and lasts 7
			// seconds.
			GameObject newBomb=(GameObject)Instantiate(bomb, xform.TransformPoint(0.0201416f + UnityEngine.Random.Range( -2f,2f  ), -6.096191f, 24.85083f + UnityEngine.Random.Range(-4f,4f)), xform.rotation);
			newBomb.GetComponent<Rigidbody>().velocity= new Vector3(Random.Range(-14f,12f), 0, Random.Range(-35f,8f)) ;
			BombTrajectory trajectory=newBomb.GetComponent<BombTrajectory>();
			trajectory.playerId=playerId;
			trajectory.ignoreCollision="enemy";
			
			Destroy(newBomb,7);
			bombsToDrop--;
			Invoke("dropBombs",0.5f);
		}
	}
	
	protected void Start() {
		// When a networked connection is up, the bombs are credited to player id "-1".
		if(SmartFoxManager.IsInitialized() && SmartFoxManager.Connection.IsConnected){
			playerId="-1";
		}
		if(title!=null){
			title.material.color=Color.red;
		}
		airplane=GameObject.Find("airplane").transform;
		xform = transform;
		rigidmember = GetComponent<Rigidbody>();
		currentHeading = xform.forward;
		targetwaypoint = 0;
		nextFire=Time.time+3;
		waypointRadius=waypointRadius*waypointRadius;
	}
	
    /// <summary>
    /// Swaps the final waypoint for a new tail. An empty list makes RemoveAt(-1) throw.
    /// </summary>
    public void ReplaceLastTransforms(List<Transform> o){
        waypoints.RemoveAt(waypoints.Count-1);
        waypoints.AddRange(o);
    }
    public void AddTransforms(List<Transform> o){
        waypoints.AddRange(o);
    }
    public void AddTransforms(Transform o){
		waypoints.Add(o);
    }
    
    /// <summary>
    /// Returns all descendants except o itself. An object that is null yields an empty list.
    /// </summary>
    public List<Transform> GetGameObjectTransforms(GameObject o){
		List<Transform> transforms=new List<Transform>();
		if(o!=null){
			
			Component[] trs = o.GetComponentsInChildren(typeof(Transform));
			foreach(Transform c in trs){
				if(c!=o.transform){
					transforms.Add(c);
				}
			}
			// The name sort sets the route order, so "wp10" sorts before "wp2" unless the numbers
			// are zero-padded.
			transforms.Sort(new NameComparer());
		}
		return transforms;
    }
	
	class NameComparer : IComparer<Transform>{
		public int Compare(Transform trA, Transform trB) {
		    return trA.gameObject.name.CompareTo(trB.gameObject.name);
		}
	}
	/// <summary>
	/// Movement stops when the zeppelin has crashed, has no waypoints, or is within the radius of
	/// the final waypoint.
	/// </summary>
	public void FixedUpdate() {
		
		if( crashed || waypoints.Count==0 
			||  (targetwaypoint>=waypoints.Count-1 && sqrDis(xform.position,waypoints[targetwaypoint].position)<=waypointRadius) ) {
			// The arrived latch makes the bomb run start only once, two seconds after reaching the
			// final waypoint.
			if(waypoints.Count!=0 && !arrived && 
				!crashed && targetwaypoint>=waypoints.Count-1 && sqrDis(xform.position,waypoints[targetwaypoint].position)<=waypointRadius){
				arrived=true;
				Invoke("dropBombs",2);
			}
			return;
		}
		targetHeading = waypoints[targetwaypoint].position - xform.position;
		currentHeading = Vector3.Lerp(currentHeading, targetHeading, Time.deltaTime * 4);
		// Target speed is the distance divided by 5, held between 5.95 and the cap, and expressed
		// per step. At 100 units away it wants 20 units per second.
		float desiredSpeed=Mathf.Clamp(targetHeading.magnitude / 5, 5.95f, maxSpeed/3.6f)*Time.deltaTime;
		float accel=1;
		float velLen=velocity.magnitude;
		if(velLen>desiredSpeed){
			accel=-1;
		}
		// The step length grows or shrinks by deltaTime each physics step, so speed changes
		// gradually toward the target.
		velocity = currentHeading.normalized*(velLen+accel*Time.deltaTime);
		rigidmember.MovePosition(rigidmember.position + velocity);
	}
	
	/// <summary>
	/// Squared distance avoids a square root. Every threshold in this class is squared to match.
	/// </summary>
	static float sqrDis(Vector3 a,Vector3 b){
		float dx=a.x-b.x;
		float dy=a.y-b.y;
		float dz=a.z-b.z;
		return dx*dx+dy*dy+dz*dz;
	}
	public void ClearWaypoints(){
		waypoints.Clear();
		targetwaypoint=0;
	}
	void OnDisable(){
		if(title!=null){
			title.enabled=false;
		}
	}
	
	struct Closest{
		public Vector3 position;
		public float distance;
	}
	/// <summary>
	/// Searches squared distances starting from 1000000, so enemies farther than 1000 units are
	/// never chosen. With none in range, it returns the zero position.
	/// </summary>
	Closest getClosestEnemy(){
		Closest closest;
		closest.position=Vector3.zero;
		closest.distance=1000000;
		for(int i=0;i<enemies.Length;i++){
			if(enemies[i]!=null){
				float currDist=sqrDis(xform.position,enemies[i].transform.position);
				if(currDist<closest.distance){
					closest.distance=currDist;
					closest.position=enemies[i].transform.position;
				}
			}
		}
		return closest;
	}
	
	/// <summary>
	/// True once the final waypoint is targeted, and also when the list is empty.
	/// </summary>
	public bool IsProtected(){
		return targetwaypoint>=waypoints.Count-1;
	}
	
	protected void Update() {
		if(crashed || waypoints.Count==0){
			if(title!=null){
				title.enabled=false;
			}
			return;
		}
		// Uses the displayTitle value from the previous frame. The label is shown only while the
		// point is in front of the camera.
		if(displayTitle && title!=null){
			Vector3 viewPos=Camera.main.WorldToViewportPoint(xform.position+Vector3.up*1.5f);
			if(viewPos.z>0){
				showTitle=true;
				title.transform.position=new Vector2(viewPos.x,viewPos.y);
			}else{
				showTitle=false;
			}
		}
		xform.LookAt(xform.position + currentHeading);
		if(title !=null){
			float distance=sqrDis(xform.position,airplane.position);
			// Squared bounds of 50000 and 500000 show the label at roughly 224 to 707 units from
			// the airplane.
			displayTitle=distance<500000 && distance>50000;
			if(title!=null){		
				title.enabled=(displayTitle && showTitle);
			}
		}
		// Waypoints advance within the radius, and the index stops at the last one.
		float distanceToWaypoint=sqrDis(xform.position,waypoints[targetwaypoint].position);
		if( distanceToWaypoint <= waypointRadius ) {
			targetwaypoint=Mathf.Min(targetwaypoint+1,waypoints.Count-1);
		}
	}
	
}
