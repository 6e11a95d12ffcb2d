/*
 * Steers an AI aircraft through a list of waypoint transforms, chasing and firing at the closest
 * target. Start builds the first route: a chaser gets only backWaypoint, and a patroller gets the
 * points of a spline object sorted nearest first. Each frame, Update picks the closest target and
 * switches the route between optional points and the target. When the target is close, it replaces
 * the route's tail with spline points placed at the target. It also fires, drops bombs at optional
 * points and advances targetwaypoint. FixedUpdate moves the rigidbody toward
 * waypoints[targetwaypoint]. Damage leads to smoke and then an explosion, after which both loops
 * stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class SeekSteer : MonoBehaviour, Colisionable {
	
	// User specified speed
	public float maxSpeed = 169.2f;     // 47.0 m/s = 169.2 km/h = 105.1 mph
	public GameObject splineFrontal;
	GameObject bulletAudio;     
	public ParticleEmitter smoke;

	public float hitsToDie = 1f;
	/// <summary>
	/// Set from hitsToDie in Start. Smoke starts once the remaining hits fall to half of this
	/// value.
	/// </summary>
	float originalHitsToDie = 1f;     // How many times do we have to be shot to "die"
	public List<Transform> waypoints = new List<Transform>();
	List<Transform> splines = new List<Transform>();

	Transform splineTransform;
	public Transform backWaypoint;
	/// <summary>
	/// Squared in Start so it can be compared with squared distances, so 1.5 becomes 2.25.
	/// </summary>
	public float waypointRadius = 1.5f;     // Within this distance, a waypoint is considered reached
	public bool followTarget = true;
	public List<Transform> targets = new List<Transform>();     // If followTarget, AI will chase the closest of these objects
	public GUIText title; 
	public SpriteText titletxt;
	public bool fireEnabled = true;            // to disable/enable firing
	public bool loop;                           // whether to loop through waypoints
	Vector3 velocity = Vector3.zero;
	Vector3 currentHeading;
	Vector3 targetHeading;
	/// <summary>
	/// Index into waypoints of the point being steered toward. It is reset to 0 whenever the list
	/// is rebuilt.
	/// </summary>
	int targetwaypoint;
	Transform xform;
	float nextFire;
	float nextBomb;
	public Transform target;
	Rigidbody rigidmember;
	public GunTrajectory bullet;
	public GameObject bomb;
	bool crashPriv;
	bool displayTitle;
	VectorComparer vectorComparer;
	Transform camtarget;
	List<Transform> optional = new List<Transform>();
	/// <summary>
	/// Setting this to true also sets isEnemy to false, which takes the aircraft off the airplane's
	/// enemies list and stops it firing.
	/// </summary>
	public bool crashed
	{
		set
		{
			crashPriv = value;
			if (crashPriv) 
			{
				isEnemy = false;
			}
		}
		get
		{
			return crashPriv;
		}
	}

	/// <summary>
	/// Backed by fireEnabled. Setting false removes this object from the airplane's enemies list.
	/// Setting true adds it back, but only while the object is active. Setting the current value
	/// again does nothing.
	/// </summary>
	bool isEnemy {
		
		set {
			if (!value){
				if (fireEnabled){
				MovingAirplane airplane = (MovingAirplane)GameObject.Find("airplane").GetComponent(typeof(MovingAirplane));
				airplane.enemies.Remove(gameObject);
				fireEnabled = false;
				}
			} else if (!fireEnabled){
				if (gameObject.activeSelf) {
				MovingAirplane airplane = (MovingAirplane)GameObject.Find("airplane").GetComponent(typeof(MovingAirplane));
				airplane.enemies.Add(gameObject);
				}
				fireEnabled = true;
			}
		}
		get 
		{ return fireEnabled; }
	}

	public string getName()
	{ return null; }
	
	public string getId()
	{ return null; }

	/// <summary>
	/// Registers with the airplane on each enable, matching the removal in OnDisable.
	/// </summary>
	public void OnEnable()
	{
		if (isEnemy) {
			MovingAirplane airplane = (MovingAirplane)GameObject.Find("airplane").GetComponent(typeof(MovingAirplane));
			airplane.enemies.Add(gameObject);
		}
	}

	public void BeginSmoke()
	{
		if (smoke != null && !smoke.emit)
			smoke.emit = true;
		
	}

	/// <summary>
	/// Runs once, because crashed is set first. velocity holds a per-step displacement, so dividing
	/// by deltaTime turns it into a per-second rigidbody velocity before gravity takes over.
	/// </summary>
	public void Explode()
    {
        if (crashed)
            return;

		crashed = true;
		rigidmember.velocity = velocity / Time.deltaTime;
		rigidmember.drag = 0.1f;
		rigidmember.useGravity = true;

        if (smoke != null)
        {
            smoke.emit = false;
            smoke.ClearParticles();
        }

        if (GetComponent<ParticleEmitter>() != null)
            GetComponent<ParticleEmitter>().emit = true;
    }

	/// <summary>
	/// For example, with hitsToDie at 4, a hit of 2 leaves 2, which is half the original, so smoke
	/// starts. A further 2 points bring it to 0 and the aircraft explodes.
	/// </summary>
	public void gotHit(float power)
	{		
		hitsToDie -= power;
		
		if (hitsToDie <= 0)
			Explode();
		else if (hitsToDie <= originalHitsToDie / 2f)
            BeginSmoke();
	}
	
	/// <summary>
	/// The location argument is ignored; damage is applied exactly as in the overload above.
	/// </summary>
	public void gotHit(float power, string where)
	{
		hitsToDie -= power;
		if (hitsToDie <= 0)
			Explode();
		else if (hitsToDie <= originalHitsToDie / 2f)
            BeginSmoke();
	}

	/// <summary>
	/// Any bomb hit explodes the aircraft, whatever the damage.
	/// </summary>
	public void gotBombed(string byWho, float damage)
	{
		Explode();
	}

	public void dropBomb(){
		// The bomb spawns 5 units below the aircraft in its local frame and ignores collisions
		// with objects carrying this object's tag. It is destroyed after 120 seconds.
		GameObject newBomb = (GameObject) Instantiate(bomb, xform.TransformPoint(0,-5,0), xform.rotation);
		((BombTrajectory)newBomb.GetComponent(typeof(BombTrajectory))).ignoreCollision = gameObject.tag;
        Destroy(newBomb, 120);
	}
	
	protected void  Start () {
        originalHitsToDie = hitsToDie;
 		if (title!= null) {
				title.enabled = false;
				// Replaces the GUIText title with a cached label prefab placed above the aircraft.
				// The label is red when its text is "Enemy" and blue otherwise.
				GameObject titleObject = (GameObject) Instantiate(GameManager.Instance().LoadFromCache("preLabel"));
				titleObject.transform.parent = transform;
				titleObject.transform.localPosition = new Vector3(0,5.23f,0); 
				titletxt = titleObject.GetComponent<SpriteText>(); 
				if (titletxt != null){
					if (titletxt.Text == "Enemy"){
						titletxt.SetColor(Color.red);
					} else {
						titletxt.SetColor(Color.blue);
					}
				} 
 		}
		if (followTarget) {
 		// Chasers steer through their own copy of the spline, which Update moves to the target.
 		// Patrollers use the assigned object unchanged.
 		splineFrontal = (GameObject) Instantiate(splineFrontal, new Vector3(-2.813105f, -6.086579f, 73.87715f), Quaternion.identity);
		}
		splineTransform = splineFrontal.transform;
		splineTransform.parent = transform.parent;
		// Child transforms sorted by name set the spline's point order.
		splines = GetGameObjectTransforms(splineFrontal);

		if (followTarget && target == null && GameObject.Find ("airplane") != null) {
			target = GameObject.Find ("airplane").transform;			
		}

		bullet = (GunTrajectory) GameObject.Find("enemygun").GetComponent(typeof(GunTrajectory));
		xform = transform;
		bulletAudio = (GameObject) Instantiate(GameObject.Find("gunSound"),xform.position, xform.rotation);
		bulletAudio.transform.parent = transform;
		// Sorts transforms by squared distance to this aircraft.
		vectorComparer = new VectorComparer(xform);
		// grab our rigidbody ref
		rigidmember = GetComponent<Rigidbody>();
		currentHeading = xform.forward;
		targetwaypoint = 0;
		// Keeps the aircraft from firing during its first three seconds.
		nextFire = Time.time + 3;
		
		// dealing with waypoints for Follow Target
		if (followTarget)
			AddTransforms(backWaypoint);
		else {
			// Patrollers visit the spline points nearest first rather than in name order. Chasers
			// start with only backWaypoint, which Update replaces with the target.
			splines.Sort(vectorComparer);
			AddTransforms(splines);
			SmartFoxManager.Log("added splines:" + splines.Count + " waypoints:" + waypoints.Count);
		}
		waypointRadius = waypointRadius * waypointRadius;
	}

	/// <summary>
	/// Removes the final waypoint and appends the replacements. On an empty list, RemoveAt(-1)
	/// throws.
	/// </summary>
	public void ReplaceLastTransforms(List<Transform> o)
	{
		waypoints.RemoveAt(waypoints.Count-1);
		waypoints.AddRange(o);
	}
	
	public void ReplaceLastTransforms(Transform o)
	{
		waypoints.RemoveAt(waypoints.Count-1);
		waypoints.Add(o);
	}

	public void AddTransforms(List<Transform> o)
	{
		waypoints.AddRange(o);
	}
	public void AddTransforms(Transform o)
	{
		waypoints.Add(o);
	}

	/// <summary>
	/// Inserts in order of squared distance at the time of the call. For example, with points 10
	/// and 30 units away, a point 20 away goes to index 1.
	/// </summary>
	public void AddOptional(Transform o)
	{
		for (int i=0; i<optional.Count; i++)
		{
			if (sqrDis(xform.position, o.position) < sqrDis(xform.position, optional[i].position))
			{
				optional.Insert(i, o);
				return;
			}
		}
		optional.Add(o);		
	}

	public void RemoveOptional(Transform o)
	{
		optional.Remove(o);
	}

	/// <summary>
	/// Re-sorts by current distance, because the aircraft has moved since the points were inserted.
	/// Throws when the list is empty.
	/// </summary>
	public Transform GetFirstOptional()
	{
		optional.Sort(vectorComparer);
		return optional[0];
	}
	
	/// <summary>
	/// Uses culture-aware string comparison, so "p10" sorts before "p2".
	/// </summary>
	class NameComparer : IComparer<Transform>
	{
		public int Compare(Transform trA, Transform trB)
		{	
			return trA.gameObject.name.CompareTo(trB.gameObject.name);
		}
	}
	
	class VectorComparer : IComparer<Transform>
	{
		Transform xform;
		public VectorComparer(){}
		public VectorComparer(Transform x)
		{
			xform = x;
		}
		public int Compare(Transform trA, Transform trB)
		{
			return (sqrDis(trA.position, xform.position)).CompareTo(sqrDis(trB.position, xform.position));
		}
	}
	
	/// <summary>
	/// Leaves out the root itself, so only descendants become waypoints. A null object yields an
	/// empty list.
	/// </summary>
	public List<Transform> GetGameObjectTransforms(GameObject o)
	{
		var t = new List<Transform>();
		if (o!=null)
		{
			var components = o.GetComponentsInChildren(typeof(Transform));
			foreach (Transform transform in components)
			{
				if (transform != o.transform)
					t.Add(transform);
			}
			// Sort by Game Object names
			t.Sort(new NameComparer());
		}
		return t;
	}
	
	bool IsAtTarget(Transform t)
	{
		if (t == target)
			return true;
		for (int i=0; i<targets.Count; i ++)
			if (t == targets[i])
				return true;
		
		return false;
	}
	
	/// <summary>
	/// Swaps the current waypoint only when it is null or already a target, so a route through
	/// spline or optional points is kept and only the chased object changes.
	/// </summary>
	public void ReplaceTarget(Transform t)
	{
		if (waypoints[targetwaypoint] == null || IsAtTarget(waypoints[targetwaypoint]))
			waypoints[targetwaypoint] = t;
		target = t;
		
	}
	
	/// <summary>
	/// Makes the optional points the whole route.
	/// </summary>
	public void RemoveTarget()
	{
		target = null;
		waypoints.Clear();
		targetwaypoint = 0;
		AddTransforms(optional);
	}

	protected void  FixedUpdate () {
		
		if (crashed || waypoints.Count == 0 ) 
			return;
        // Holds position once the final waypoint is within the radius.
        if (targetwaypoint >= waypoints.Count - 1 &&
            sqrDis(xform.position, waypoints[targetwaypoint].position) <= waypointRadius )
                return;

		// Get heading info
		targetHeading = waypoints[targetwaypoint].position - xform.position;
		// Only rotate the object gradually, interpolate from CHeading to THeading (by factor 'dT * 4') each frame. dT is already frame independent.
		currentHeading = Vector3.Lerp(currentHeading, targetHeading, Time.deltaTime * 4);
		// set min/max speed we want to attain
		
		float speed = Mathf.Clamp (targetHeading.magnitude / 3f, 13.9f, maxSpeed / 3.6f) * Time.deltaTime ;
		
		// accel amount based on deviation from speed we want to attain
		var dT = 1;
		
        // The desired step is one third of the distance per second, clamped between 13.9 and
        // maxSpeed / 3.6, which is 47 for 169.2. For example, 90 units away gives 30 units per
        // second, or 0.6 per 0.02 s step.
        float currSpeed = velocity.magnitude;
        
		if (currSpeed > speed)
            dT = -1;

		// Speed rises or falls by only deltaTime per step, while the direction follows the
		// smoothed heading.
		velocity = currentHeading.normalized * (currSpeed + dT * Time.deltaTime);
		rigidmember.MovePosition (rigidmember.position + velocity);	
	}

	/// <summary>
	/// Squared distance, so every threshold compared with it is squared too; for example, 90000
	/// means 300 units.
	/// </summary>
	static float sqrDis(Vector3 a, Vector3 b)
	{
		float dx = a.x - b.x;
		float dy = a.y - b.y;
		float dz = a.z - b.z;

		return dx * dx + dy * dy + dz * dz;
	}
    public void ClearWaypoints()
    {
        waypoints.Clear();
        targetwaypoint = 0;
    }
	void OnDisable()
	{
		if (isEnemy){
			MovingAirplane airplane = (MovingAirplane)GameObject.Find("airplane").GetComponent(typeof(MovingAirplane));
			airplane.enemies.Remove(gameObject);
		}
			 if (titletxt != null){
 				titletxt.gameObject.SetActive(false);
 			}
	}
	
	struct Closest
	{
		public float distance;
		public Transform target;
	}
	
	/// <summary>
	/// With no targets list, this measures the current target. Otherwise it starts from 1e6, so
	/// entries beyond 1000 units are ignored, and if none is nearer, target is kept with a distance
	/// of 1e6.
	/// </summary>
	Closest getClosestTarget()
	{
        Closest closest;
        closest.target = target;
        closest.distance = 1e+6f;
		if (targets.Count == 0) 
		{
            closest.distance = sqrDis(xform.position, target.position);
		}
		else
		{
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i] != null)
                {
                    float dist = sqrDis(xform.position, targets[i].position);
                    if (dist < closest.distance)
                    {
                        closest.distance = dist;
                        closest.target = targets[i];
                    }
                }
            }
        }
        return closest;
    }


	protected void  Update () 
	{	
		
		if (crashed || waypoints.Count == 0)
		{
			// Hides the label while crashed or when there is no route.
			if (titletxt != null)
 			{
 				titletxt.gameObject.SetActive(false);
 			}
		    return;
		}

 		if (displayTitle && titletxt != null) {
 			if (camtarget == null) {
 				camtarget = GameObject.Find ("cameraHolder").GetComponent<SetScreen>().transform;
 			} 
 			// scale based on the camera distance
 			float mag = Mathf.Clamp ((camtarget.position - titletxt.transform.position).magnitude, 1, 2000);
 			// Label size grows with camera distance, clamped to 1–2000. At 300 units, each axis is
 			// scaled by 10.
 			titletxt.transform.localScale = Vector3.one / 3 * (mag / 10);
 			titletxt.transform.rotation = Quaternion.LookRotation (titletxt.transform.position - camtarget.position);
 			if (!titletxt.gameObject.activeSelf)
 				titletxt.GetComponent<Renderer>().material.shader = Shader.Find ("Mine/Label Text");
		}
		// Points the aircraft along the smoothed heading from FixedUpdate.
		xform.LookAt(xform.position + currentHeading);

		// Without a target, this large value keeps the label hidden and skips chasing.
		float distToTarget = 1e+7f;


		if (target != null)
		{
            Closest c = getClosestTarget();
			target = c.target;
            distToTarget = c.distance;
		}

		// Both bounds are squared, so the label shows between about 224 and 707 units.
		displayTitle = (distToTarget < 500000 && distToTarget > 50000);

		if (titletxt != null)
		{
   			titletxt.gameObject.SetActive(displayTitle);
		}

		if (optional.Count > 0)
		{
			float distFromOptional = 0;
			if (target != null && waypoints[targetwaypoint] == target)
			{
				optional.Sort(vectorComparer);
				distFromOptional = sqrDis(xform.position, optional[0].position);
			} else
				distFromOptional = sqrDis(xform.position, optional[0].position);

			// Optional points take over the route when they are nearer than the target, or when
			// not autoBot and the nearest is over 300 units away. This happens only if the
			// aircraft is currently heading at the target. Otherwise, a route through optional
			// points is replaced by the target.
			if (distFromOptional < distToTarget || 
				!SmartFoxManager.autoBot &&	 distFromOptional > 90000 )
			{
				if (waypoints[targetwaypoint] == target)
				{
					waypoints.Clear();
					targetwaypoint = 0;
					AddTransforms(optional);
				}
			}
			else if (target != null && optional.Contains(waypoints[targetwaypoint]))
			{
				waypoints.Clear();
				targetwaypoint = 0;
				AddTransforms(target);
			}
		}
			
		
		// Chasing engages within 3000 units. When the target is beyond that, the code that follows
		// swaps a trailing target back for backWaypoint.
		if (followTarget && distToTarget < 3000f * 3000f)
		{
            
            if (waypoints[waypoints.Count - 1] != target)
                ReplaceLastTransforms(target);

			if (waypoints[targetwaypoint] == target)
			{ 
				// distToTarget is squared, so this means within about 31.6 units. The route
				// becomes the spline points laid around the target, followed by the target again.
				if (distToTarget < 1000f )
				{
					float distance = 0;
					RaycastHit hit;
					// distance is to the first layer-8 hit straight below the target and stays 0
					// when nothing is hit. Below 100 units, the random roll is limited to 0 to
					// −180 degrees.
					if (Physics.Raycast(target.position, -Vector3.up, out hit, Mathf.Infinity, 1 << 8))
            			distance = Mathf.Max(hit.distance, 0);
					if (distance < 100)
					{
						splineTransform.rotation = Quaternion.LookRotation(Vector3.Scale(target.forward,new Vector3(1,0,1))) * Quaternion.AngleAxis(-UnityEngine.Random.Range(0f,180f), Vector3.forward);
						splineTransform.position = target.position;
					} else
					{
						splineTransform.position = target.position;
						splineTransform.rotation = Quaternion.LookRotation(Vector3.Scale(target.forward,new Vector3(1,0,1))) * Quaternion.AngleAxis(UnityEngine.Random.Range(0f,360f), Vector3.forward);

					}
					

					ReplaceLastTransforms(splines);
					AddTransforms(target);
				}
				else if (distToTarget < 10000f && Time.time > nextFire && fireEnabled)
				{
					
					// Fires within 100 units (10000 squared) at random intervals of 0.2 to 1.5
					// seconds.
					nextFire = Time.time + UnityEngine.Random.Range(0.2f, 1.5f);
					bullet.Fire(transform.TransformPoint(0,0.87f,2), currentHeading.normalized, -2049,1,1);
					if (SmartFoxManager.Instance.listenFX)
                        bulletAudio.GetComponent<AudioSource>().Play();

				}
			} 
		}
		else if (target != null && waypoints[waypoints.Count-1] == target)
			ReplaceLastTransforms(backWaypoint);

		float dist = sqrDis(xform.position, waypoints[targetwaypoint].position);

		// Drops a bomb on reaching the nearest optional point, at most once every 2 seconds.
		if (dist <= waypointRadius && 
			optional.Count > 0 &&
			Time.time > nextBomb && 
			optional[0] == waypoints[targetwaypoint])
		{
			nextBomb = Time.time + 2f;
			dropBomb();
		}

		// if we're "there" (where there is within our waypointRadius range)
		if (dist <= waypointRadius) {
			// then head of our waypoints otherwise don't go anywhere
			if (!loop){
				// Without loop, the index stops at the last waypoint. With loop, it wraps back to
				// 0.
				targetwaypoint = Mathf.Min(targetwaypoint + 1, waypoints.Count-1);
			} else {
				targetwaypoint++;
				if (targetwaypoint >= waypoints.Count) 
					targetwaypoint = 0;
			}
		}
	}
}
