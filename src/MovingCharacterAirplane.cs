/*
 * Flies a player-controlled airplane by running its own simple aerodynamic model instead of
 * relying on gravity and drag alone. Each FixedUpdate reads grounded state from four wheel
 * colliders, turns stick input into tail pitch, rudder yaw and roll, computes lift, drag and
 * thrust from air density and speed, and applies them as relative acceleration plus a direct
 * rotation. Update raycasts downward to find height and the surface below, drives the speedometer
 * and altimeter needles, and handles rearming or repair at a friendly airport. Crash state is
 * split into `crashed` (hit or bombed) and `realCrash` (ForceCrash), and both change how doPhysics
 * spins down the rotor. InitializeCharacter must run before the physics loop, because it builds
 * the `wheels` array and the surface models.
 */
using UnityEngine;

public class MovingCharacterAirplane : MovingCharacter {

    private GameManager gameManager;
    public AudioSource engineBeginning;
    public AudioSource engineRunning;
    private bool grounded;
    /// <summary>
    /// Set by setReverse; when true, doPhysics negates the thrust along the local z axis.
    /// </summary>
    private bool reverse;
    /// <summary>
    /// Whether the "HitTheBrakes" warning has already been shown. Update also declares a local with
    /// the same name, so this field is only reached through `this.displayed`.
    /// </summary>
    private bool displayed;
    /// <summary>
    /// Delta time captured at the start of FixedUpdate. The tail lift and rudder functions scale
    /// their result by it.
    /// </summary>
    private float time;
    private float tailPitchRotation;
    private float tailRudderRotation;


    /// <summary>
    /// Per-step rotations in radians that doPhysics applies directly to the rigidbody rotation.
    /// `ya` is the yaw from the rudder.
    /// </summary>
    private float m_fPitchVelocity;
    private float m_fRollVelocity;
    private float ya;

    public Transform wheelFR;
    public Transform wheelFL;
    public Transform wheelBR;
    public Transform wheelBL;

    public JWheelDrive wheelDrive;
    private WheelData[] wheels;

    /// <summary>
    /// Body-space force components. Lift fills only y, thrust only z, and drag x, y and z. Their
    /// sum divided by weight/9.81 becomes accelerationVector.
    /// </summary>
    private Vector3 liftVector;
    private Vector3 trustVector;
    private Vector3 dragVector;
    private Vector3 accelerationVector;
    /// <summary>
    /// Unit vector opposite to the current velocity, which is the direction the air comes from. It
    /// is zero when the plane is at rest.
    /// </summary>
    private Vector3 airdirection;

    /// <summary>
    /// Flat surfaces with a body-space normal, an area and a drag coefficient. They are built once
    /// in CalculateObjectsProperties.
    /// </summary>
    private AttachedObject leftBottonWing;
    private AttachedObject rightBottonWing;
    private AttachedObject frontSpan;
    private AttachedObject tailSpan;
    private AttachedObject lateralSpan;
    private AttachedObject bottomSpan;
    private AttachedObject tailLateralSpan;

    private bool crashed;
    /// <summary>
    /// `crashed` comes from being hit, bombed or from ForceCrash. `realCrash` is set only by
    /// ForceCrash, and StartEngine clears both.
    /// </summary>
    private bool realCrash;

    private Rigidbody rb;
    private Transform tr;

    private RepairBar report;

    /// <summary>
    /// Time.time after which a released airplane may send its next position update.
    /// SendAirplanePosition moves it forward by movementRate.
    /// </summary>
    private float nextMovement;

    private bool mistDisplayed;

    private ParticleSystem mist1;
    private ParticleSystem mist2;
    private float nextAudio;


    /// <summary>
    /// Links a visible wheel transform with the WheelCollider created for it on a separate child
    /// object.
    /// </summary>
    private class WheelData
    {
        public Transform transform;
        public GameObject go;
        public WheelCollider col;
        public Vector3 startPos;
        public float rotation;
        public float maxSteer;
        public bool motor;
        public bool frontWheel;

        /// <summary>
        /// Removes the collider and its holder object at once. ReleaseControl calls it so the
        /// wheels stop touching the ground before the component itself is destroyed.
        /// </summary>
        public void Destroy()
        {
            DestroyImmediate(col);
            DestroyImmediate(go);
            transform = null;
        }
    }

    /// <summary>
    /// Mass used only in the force model. Forces are divided by weight/9.81 (about 50.97), so it
    /// acts like a weight of 500 under g = 9.81, separate from the rigidbody mass of 10.
    /// </summary>
    private float weight = 500;
    private  float distance = 1;
    private float damage=1;
    private bool wheelsenabled = true;
    public float suspensionDistance = 0.05f;
    public float springs = 1000.0f;
    public float dampers = 1.0f;
    public float wheelRadius = 0.5f;
    public float brakeTorque = 1000.0f;
    public float wheelWeight = 1.0f;
    public Vector3 shiftCentre = new Vector3(0, 0, 0);
    public float maxSteerAngle = 30.0f;
    public float fwdStiffness = 0.8f;
    public float swyStiffness = 5.0f;
    /// <summary>
    /// Seconds between position sends once control is released, which is five updates per second.
    /// </summary>
    private float movementRate = 0.2f;


    /// <summary>
    /// Creates a WheelCollider on a new GameObject parented to the airplane and placed at the
    /// wheel's pose. It throws if the wheel transform was never assigned. The object's layer and
    /// tag are both "myself".
    /// </summary>
    private WheelData SetWheelParams(Transform wheel, float maxSteer, bool motor, bool isFrontWheel)
    {
        if (wheel == null)
        {
            throw new System.Exception("wheel not connected to script!");
        }

        WheelData data = new WheelData();

        data.frontWheel = isFrontWheel;

        GameObject go = new GameObject("WheelCollider");
        go.layer = LayerMask.NameToLayer("myself");
        go.tag = "myself";


        go.transform.parent = getTransform();
        go.transform.position = wheel.position;
        go.transform.rotation = wheel.rotation;

        WheelCollider collider = (WheelCollider)go.AddComponent(typeof(WheelCollider));
        
        data.transform = wheel;
        data.go = go;
        data.col = collider;
        // Rest position of the collider relative to the airplane, captured right after parenting.
        data.startPos = go.transform.localPosition;
        data.maxSteer = maxSteer;
        data.motor = motor;

        return data;
    }


    /// <summary>
    /// Returns the remaining bomb count. Nothing is dropped when the plane has no bombs or is on
    /// the ground, and the count is returned unchanged.
    /// </summary>
    public override int dropBomb() {
        if (numberOfBombs == 0) return numberOfBombs;


        if (isAirplaneGrounded())
        {
            return numberOfBombs;
        }
        numberOfBombs--;

        // Without bombWeights, a bomb prefab is spawned here and sent to other players. With
        // bombWeights, the airplane holder drops its attached bomb and reloads the next one while
        // any remain.
        if (!bombWeights)
        {
            // Spawn point one unit below the airplane in body space, so the bomb starts clear of
            // the fuselage.
            Vector3 pos = getTransform().TransformPoint(0, -1, 0);
            GameObject bombInstance = (GameObject) ObjectInstantiator.Instantiate(bomb, pos, getTransform().rotation);

            bombInstance.transform.Rotate(-90, 0, 0);
            BombTrajectory bt = (BombTrajectory)bombInstance.GetComponent(typeof(BombTrajectory));
            bt.bombCamera = bombCamera;

            bombCamera.FollowBomb(bt);

            // The bomb inherits the airplane's velocity, so it carries forward instead of falling
            // straight down.
            bt.GetComponent<Rigidbody>().velocity = getRigidbody().velocity;

            // Removes the bomb after 120 seconds in case it never hits anything.
            Destroy(bombInstance, 120f);

            network.Bomb(pos, bombInstance.transform.rotation, bt.GetComponent<Rigidbody>().velocity);
        }
        else
        {

            sc.DropBomb(bombCamera,getRigidbody().velocity);
            if (numberOfBombs > 0)
                sc.Reload();
        }



        return numberOfBombs;
    }

    /// <summary>
    /// Ammunition and the ground and speed checks apply only when connected to the server. Offline
    /// the gun fires every time and the count stays the same.
    /// </summary>
    public override int fireBullet() {

        if (SmartFoxManager.IsConnected())
        {
            if (isAirplaneGrounded() || getSpeed() < 0.5f)
            {
                return numberOfFires;
            }

            if (numberOfFires <= 0) return numberOfFires;
            numberOfFires--;   
        }


        // The muzzle point is 0.4 units ahead of targetToFollow along its forward axis, and the
        // shot is aimed along that forward direction.
        Vector3 p1 = targetToFollow.transform.TransformPoint(0, 0, 0.4f);

        Vector3 fwd = targetToFollow.transform.TransformDirection(Vector3.forward);

        bullet.FireWithNetwork(p1, fwd, -1025, distance, damage);

        rotor.FireBullet();
        return numberOfFires;
    }
    public void SetRigidbody(Rigidbody rigidbody)
    {
        rb = rigidbody;
    }
    /// <summary>
    /// Falls back to this object's own Rigidbody when none was injected through SetRigidbody.
    /// </summary>
    private Rigidbody getRigidbody()
    {
        return rb == null ? GetComponent<Rigidbody>() : rb;
    }
    public void SetTransform(Transform transform)
    {
        tr = transform;

    }
    /// <summary>
    /// Falls back to this component's transform when none was injected through SetTransform.
    /// </summary>
    private Transform getTransform()
    {
        return tr == null ? transform : tr;
    }

	/// <summary>
	/// Crash from a hard impact or from losing the ground. The realCrash guard makes repeated calls
	/// do nothing until StartEngine resets it, so the network crash message and mission failure go
	/// out once.
	/// </summary>
	public override void ForceCrash()
	{
        Debug.LogError("force crash movingcharacterairplane");
        if (realCrash) return;
        realCrash = true;
        network.Crash();
        DropFlag();
        crashed = true;
        hitNumber =0;
        Debug.LogError("2force crash movingcharacterairplane");

        hideMist();
		stopEngineSound();
        rotor.ExplodeCrash();


        // Random yaw torque between -2 and 2 makes the wreck spin in a different way each time.
        getRigidbody().AddRelativeTorque(0, Random.Range(-2f, 2f), 0);


        

        if (SmartFoxManager.Instance.vibrate)
            InputManager.Instance.Vibrate();

        screen.missionManager.Crashed();
    }


    /// <summary>
    /// Each carried bomb load lowers the top rotor speed when bombWeights is on. For example,
    /// maxspeed 100 with two or more bombs gives 60, with one bomb gives 70, and with none gives
    /// 100.
    /// </summary>
    public override float getMaxSpeed()
    {
        float modifier = 0;

        if (bombWeights && numberOfBombs > 0)
        {
            if (numberOfBombs > 1)
                modifier = 40f;
            else
                modifier = 30f;
        }


   
            return maxspeed-modifier; 
    }
    public override void setMaxSpeed(float sp)
    {
        // The requested speed is scaled by the propeller's power, so the same setting gives
        // different top rotor speeds on different planes.
        maxspeed = sp * rotor.GetMaxPower();

    }
    /// <summary>
    /// Cancels a pending fadeEngineIn as well. Otherwise a crash within four seconds of StartEngine
    /// would still start the running-engine loop.
    /// </summary>
    private void stopEngineSound()
    {
        CancelInvoke("fadeEngineIn");
        if (engineRunning.isPlaying)
        {
            engineRunning.Stop();
        }
    }
    /// <summary>
    /// Bomb damage destroys the plane at once, whatever its remaining hit points. It also pushes
    /// the body away from the blast point with an impulse of 20 within radius 10 and an upward
    /// modifier of 2.
    /// </summary>
    public override void gotBombed(Vector3 pos, string id)
    {
        if (crashed || sc.immuneToCrash) return;

        crashed = true;
        stopEngineSound();
        hitNumber = 0;

        DropFlag();

        rotor.ExplodeCrash();

        network.Explode(id);
        getRigidbody().AddExplosionForce(20, pos, 10, 2, ForceMode.Impulse);

    }

    /// <summary>
    /// Looks up the "Reporting" object the first time it is needed and caches its RepairBar. It
    /// returns null while that object is missing and tries the lookup again on the next access.
    /// </summary>
    private RepairBar reporting
    {
        get
        {
            if (report == null)
            {
                GameObject rinfo = GameObject.Find("Reporting");
                if (rinfo == null)
                    return null;

                report = rinfo.GetComponent<RepairBar>();
            }
            return report;
        }
    }

	/// <summary>
	/// True only while the plane is grounded on a runway or carrier that belongs to the player's
	/// side. "takeoff" belongs to team 0 and "takeoffenemy" to team 1, and in all-vs-all mode
	/// either one counts.
	/// </summary>
	public override bool isAtFriendAirport()
	{
        if (isAirplaneGrounded() && currentlyObjectHit != null)
        {
          
                  
            if (isAirplaneGrounded() && currentlyObjectHit != null)
            {
                if ((currentlyObjectHit.name == "takeoff" && (SmartFoxManager.allVsAll || SmartFoxManager.getAirplaneTeam()==0))
                 || (currentlyObjectHit.name == "takeoffenemy" && (SmartFoxManager.allVsAll || SmartFoxManager.getAirplaneTeam() == 1)))
             
                {
                    return true;
                }
            }



            // Carriers count only in games where carrierBegins is set. The deck's tag must match
            // the tag of a carrier that reports IsFriend.
            if (SmartFoxManager.carrierBegins !=-1)
            {
                if (currentlyObjectHit.CompareTag("carrierLeft") || currentlyObjectHit.CompareTag("carrierRight"))
                {
                    for (int i = 0; i < network.carriers.Length; i++)
                    {
                        if (network.carriers[i].IsFriend() && currentlyObjectHit.CompareTag(network.carriers[i].tag))
                            return true;
                    }
                }
            }
        }

        return false;
	}

	/// <summary>
	/// Subtracts `power` from hitNumber, never going below 0. For example, with hitNumber 3, a hit
	/// of 2 leaves 1 and starts smoke, and a further hit of 1.5 brings it to 0 and destroys the
	/// plane.
	/// </summary>
	public override void gotHit(float power, string id, string playerName, string where)
	{
        if (crashed || sc.immuneToCrash) return;

        // Online, a plane parked or taxiing at 2 or less at its own airport cannot be damaged.
        if (SmartFoxManager.IsConnected() && isAtFriendAirport() && getSpeed() <= 2f)
        {
            return;
        }
        hitNumber = Mathf.Max(0f,hitNumber - power);
       

        if (hitNumber <= 0f)
        {

            crashed = true;
			stopEngineSound();
            // Online the crash explosion is used and the carried flag is dropped. Offline only the
            // small explosion plays.
            if (SmartFoxManager.IsConnected())
            {
                DropFlag();
                rotor.ExplodeCrash();
            }
            else
            {
                rotor.ExplodeSmall();
            }

            getRigidbody().AddRelativeTorque(0, Random.Range(-45f, 45f), 0);
            network.Explode(id);
        }
        else if (hitNumber <= 1)
        {
            rotor.BeginSmoke();
            network.BeginSmoke();
        }

        if (SmartFoxManager.Instance.vibrate)
            InputManager.Instance.Vibrate();
    }

	public override bool isAirplaneGrounded()
	{
        return grounded;
	}
	public override bool isRealCrash()
	{
        return realCrash;
	}

	public void OnCollisionEnter(Collision c)
	{
        // The squared relative speed is compared with squared limits: 380 is about 19.5 m/s, and
        // 100 is 10 m/s. `&&` binds tighter than `||`, so the 10 m/s limit applies only above
        // height 5.
        float magnitude = c.relativeVelocity.sqrMagnitude;

        if (magnitude > 380f || height > 5f && magnitude > 100f)
        {
            // Touching down on a carrier never causes a crash, even at high impact speed.
            if (!sc.immuneToCrash && !c.gameObject.tag.StartsWith("carrier"))
            {

                ForceCrash();

                return;

            }
        }

      
    }
    /// <summary>
    /// Called while reporting at a friendly airport. Repair happens only if the plane is below full
    /// hit points, and only then are the smoke cleared, the message shown and the achievement
    /// unlocked.
    /// </summary>
    public override void RepairAirplane(string message)
    {
        
        if (SmartFoxManager.IsConnected() && !crashed)
        {
            network.Reporting();

            if (hitNumber < SmartFoxManager.hitNumber)
            {
                hitNumber = SmartFoxManager.hitNumber;
                rotor.StopSmoke();

                network.StopSmoke();


                screen.RepairGunShots();
               

                warnings.setText(message, Color.white, 2);

                GameManager.Instance()
                .unlockAchievement(Achievements.SAFELANDING, "Safe Landing", -1);
            }


        
        
        
        }
                
    }

    public override void setReverse(bool reverse)
    {
        this.reverse = reverse;
    }

	/// <summary>
	/// Resets crash state and hit points, then plays the start-up sound. The running loop follows
	/// four seconds later through fadeEngineIn, and stopEngineSound can cancel it.
	/// </summary>
	public override void StartEngine()
	{
        crashed = false;
        realCrash = false;
        hideMist();

        brake = false;
        hitNumber = SmartFoxManager.hitNumber;
        rotor.StopExplode();
        engineBeginning.pitch = 0.5f;

        if (SmartFoxManager.Instance.listenEngine && !engineBeginning.isPlaying)  
        engineBeginning.Play();

        Invoke("fadeEngineIn", 4f);
	}
    /// <summary>
    /// Checks again whether engine sound is enabled, because the setting may change during the
    /// four-second delay.
    /// </summary>
    private void fadeEngineIn()
    {
        if (SmartFoxManager.Instance.listenEngine && !engineRunning.isPlaying)
            engineRunning.Play() ;
    }
    /// <summary>
    /// While the player controls the plane, network.SendAirplanePosition() is called with no
    /// arguments every frame. After control is released, the explicit state is sent at most once
    /// per movementRate.
    /// </summary>
    private void SendAirplanePosition()
    {
        if (!controlReleased)
        {
            network.SendAirplanePosition();
        }
        else
        if (Time.time > nextMovement)
        {
            nextMovement = Time.time + movementRate;
     
            network.SendAirplanePosition(getTransform().position, getTransform().localPosition, getTransform().rotation, getRigidbody().velocity, 0f);
        }
        
    }
    void Update()
    {
        SendAirplanePosition();


        // A downward ray against layer 8 and the water layer finds terrain, runways, carriers and
        // water. The smallest distance becomes height, and the surface being overflown becomes
        // currentlyObjectHit.
        RaycastHit[] groundHits = Physics.RaycastAll(getTransform().position, -Vector3.up, float.PositiveInfinity, 1 << 8 | 1 << (int)UnityLayers.Water);
        // Used only by the fallback raycast from above when the downward ray finds nothing.
        RaycastHit hitInfo;

        // Frame-local flag, separate from the field of the same name. It marks that the rain
        // ground overlay was already placed this frame, so later terrain hits do not move it.
        bool displayed = false;

        if (groundHits.Length > 0)
        {
            // RaycastAll returns hits in no set order, so the nearest distance is tracked by hand.
            // The start value is larger than any real distance.
            float lowest = 9e6f;
            currentlyObjectHit = null;
            for (int i = 0; i < groundHits.Length; i++)
            {
                GameObject hit = groundHits[i].collider.gameObject;
                string hitTag = hit.tag;

                if (hitTag == "terrain")
                {
                    float dist = groundHits[i].distance;

                    // A closer terrain hit replaces water found earlier, so water counts as the
                    // surface below only if no terrain lies above it.
                    if (currentlyObjectHit!=null && dist < lowest && currentlyObjectHit.name == "water")
                    {
                        currentlyObjectHit = null;
                    }

                    lowest = Mathf.Min(Mathf.Max(dist, 0f), lowest);

                    if (!controlReleased)
                    {
                        dotPosition = FindPositionInMap(getTransform().position);

                        dotInMap.localRotation = Quaternion.AngleAxis(-getTransform().eulerAngles.y + 180, Vector3.forward);
                        dotInMap.localPosition = dotPosition;
                        dotInMap.localScale = Vector3.one;



                        if (!displayed && SmartFoxManager.weather == WeatherType.Rain && QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.Basic)
                        {
                            // The rain overlay appears only within 20 units of the ground. Higher
                            // up it is hidden.
                            if (lowest < 20f)
                            {
                                displayed = true;

                                weatherFloor.gameObject.SetActive(true);
                                weatherFloor.position = groundHits[i].point;
                                weatherFloor.rotation = Quaternion.FromToRotation(Vector3.up, groundHits[i].normal);
                            }
                            else
                            {
                                weatherFloor.gameObject.SetActive(false);
                            }
                        }

                    }
                }
                else if (hit.name == "takeoff" || hit.name == "takeoffenemy")
                {
                    if (!controlReleased && SmartFoxManager.weather == WeatherType.Rain && QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.Basic)
                    {
                        displayed = true;

                        weatherFloor.gameObject.SetActive(true);
                        weatherFloor.position = groundHits[i].point;
                        weatherFloor.rotation = Quaternion.FromToRotation(Vector3.up, groundHits[i].normal);
                    }
                    lowest = Mathf.Min(Mathf.Max(groundHits[i].distance, 0f), lowest);

                    // Runways and carrier decks always become currentlyObjectHit, and they take
                    // priority over water, which is recorded only while nothing else is set.
                    currentlyObjectHit = hit;
                }
                else if (hitTag.StartsWith("carrier"))
                {
                    lowest = Mathf.Min(Mathf.Max(groundHits[i].distance, 0f), lowest);

                    if (!controlReleased && SmartFoxManager.weather == WeatherType.Rain && QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.Basic)
                    {
                        displayed = true;

                        weatherFloor.gameObject.SetActive(true);
                        weatherFloor.position = groundHits[i].point;
                        weatherFloor.rotation = Quaternion.FromToRotation(Vector3.up, groundHits[i].normal);
                    }
                    currentlyObjectHit = hit;

                }
                else if (hit.name == "water")
                {
                    float d = groundHits[i].distance;

                    if (d < lowest)
                    {
                        lowest = Mathf.Min(Mathf.Max(d, 0f), lowest);

                        if (!controlReleased && currentlyObjectHit == null && SmartFoxManager.weather == WeatherType.Rain && QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.Basic)
                        {
                            displayed = true;

                            weatherFloor.gameObject.SetActive(true);
                            weatherFloor.position = groundHits[i].point;
                            weatherFloor.rotation = Quaternion.FromToRotation(Vector3.up, groundHits[i].normal);
                        }

                        if (currentlyObjectHit == null)
                        {
                            currentlyObjectHit = hit;

                        }
                    }
                }

            }

            // The nearest hit of any kind becomes the height above ground.
            height = lowest;

        }
        else if (Physics.Raycast(getTransform().position + Vector3.up * 1000.0f, -Vector3.up, out hitInfo, float.PositiveInfinity, 1 << 8))
        {
            height = Mathf.Max(hitInfo.distance, 0);
            // Lifts the plane back above the surface with a 10% margin. For example, if the ray
            // hits 990 units down, the surface is 10 units above the plane and the plane is raised
            // by 11.
            getRigidbody().position += Vector3.up * (1000.0f - height) * 1.1f;



        }
        else if (!controlReleased && !sc.immuneToCrash)
		{
			height = 0f;
            currentlyObjectHit = null;

            ForceCrash();

		}

        // A released plane only sends its position and keeps its height up to date. Instruments,
        // mist and rearming are skipped.
        if (controlReleased) return;

        if (QualityManager.Instance.qualityLevel.detailedExplosions)
        {
            // Spray shows within 3 units of water, and only when detailed explosions are enabled.
            if (currentlyObjectHit!=null && height < 3 && currentlyObjectHit.name == "water")
            {
                displayMist();
            }
            else
            {

                hideMist();
            }
        }
        

        // Converts m/s to km/h for the speedometer.
        speed = getRigidbody().velocity.magnitude * 3.6f; 

        ComputeSpeedometer();
        ComputeAltimeter();




        if (isAtFriendAirport())
        {
            // Rearming requires stopping. Above 2 km/h with spent ammunition, the player is told
            // once to brake, and any running repair report is cancelled.
            if (getSpeed() > 2f)
            {
                if (numberOfBombs < initNumberOfBombs || numberOfFires < initNumberOfFires)
                {
                    if (!this.displayed)
                    {
                        this.displayed = true;
                        warnings.setText(LanguageScript.Instance.getLanguage("HitTheBrakes"), Color.red, 2);
                    }

                    if (SmartFoxManager.IsConnected() && reporting!=null && reporting.reporting)
                    {
                        reporting.StopReporting();
                    }
                }

            }
            else
            {
                if (SmartFoxManager.IsConnected())
                {

                    if (!crashed)
                    {
                        // Online, a damaged or partly spent plane has to wait for the repair bar,
                        // while a plane that is already full is simply reloaded.
                        if (hitNumber < SmartFoxManager.hitNumber || numberOfBombs != initNumberOfBombs || numberOfFires != initNumberOfFires)
                        {
                            if (reporting != null)
                                reporting.DoReporting();
                        }
                        else
                        {
                            Reload();
                        }
                    }
                    else
                    {
                        if (reporting != null && reporting.reporting)
                        {
                            reporting.StopReporting();
                        }
                    }
                }
                else
                {
                    Reload();
                }
            }          
            
        }
        else
        {
            // Leaving the airport cancels a repair that is in progress.
            if (SmartFoxManager.IsConnected() && reporting!=null && reporting.reporting)
            {
               
                reporting.StopReporting();
            }
        }

    }

    /// <summary>
    /// Only sets the flag. The guard stops the spray from turning on for a crashed plane.
    /// </summary>
    public void displayMist()
    {
        if (mistDisplayed || crashed) return;
		
        mistDisplayed = true;
	}
	public void hideMist()
	{
		if(!mistDisplayed)return;
		
        mistDisplayed = false;	
    }

    /// <summary>
    /// Restores both ammunition counts to their starting values. The holder loads a bomb only when
    /// the plane carries bombs.
    /// </summary>
    public override void Reload()
    {
        numberOfBombs = initNumberOfBombs;
        numberOfFires = initNumberOfFires;

        if (numberOfBombs > 0)
            sc.Reload();
    }

    /// <summary>
    /// One full dial turn stands for 260 km/h, turning negatively about z. For example, 130 km/h
    /// gives -180 degrees.
    /// </summary>
    void ComputeSpeedometer()
    {
        speedText.transform.localRotation = Quaternion.AngleAxis(-speed * 360.0f / 260.0f, Vector3.forward);
    }

    void ComputeAltimeter()
    {


        // The fore needle makes one full turn per 1000 units of height. The rear value is one turn
        // per 10000 with the fore angle subtracted, so height 500 gives a fore angle of -180 and a
        // rear angle of -18 - (-180) = 162.
        float foreAltimeterAngle= -height * 360.0f / 1000.0f;

        float rearAltimeterAngle = ( -height * 360.0f / 10000.0f) -foreAltimeterAngle;

        heightText.transform.localRotation = Quaternion.AngleAxis(foreAltimeterAngle, Vector3.forward);

        altimeterSmall.transform.localRotation = Quaternion.AngleAxis(rearAltimeterAngle, Vector3.forward);
    }

    /// <summary>
    /// Grounded state and air direction are refreshed before doPhysics, which reads both.
    /// </summary>
    void FixedUpdate()
    {
        time = Time.deltaTime;
        grounded = isGrounded();

        airdirection = getRigidbody().velocity.normalized * -1;  

        doPhysics();


        rotor.SetRotorSpeed(rotor.rotor);

        if (Time.realtimeSinceStartup > nextAudio && SmartFoxManager.Instance.listenEngine && engineRunning.isPlaying)
        {
            nextAudio = Time.realtimeSinceStartup + 0.35f;
            // The running-engine pitch follows rotor speed: 0.5 + rotor/45, limited to 0.5 through
            // 2. A rotor of 45 gives 1.5, and 67.5 or more gives 2. It is updated at most every
            // 0.35 real seconds.
            engineRunning.pitch = Mathf.Clamp(0.5f + rotor.rotor / 45.0f, 0.5f, 2f);
        }

    }

    /// <summary>
    /// Grounded if any wheel collider that still exists touches something. A released plane always
    /// counts as airborne.
    /// </summary>
    private bool isGrounded()
    {
        if (controlReleased) return false;

        for (int i = 0; i < wheels.Length; i++)
        {
            if (wheels[i].col != null && wheels[i].col.isGrounded)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the object owning the rigidbody under the first grounded wheel that reports a ground
    /// hit. If that wheel rests on a collider without a rigidbody, it returns null without checking
    /// the other wheels.
    /// </summary>
    public GameObject groundHit()
    {
        WheelHit hit;
        for (int i = 0; i < wheels.Length; i++)
        {
            if (wheels[i].col != null && wheels[i].col.isGrounded)
            {
                if (wheels[i].col.GetGroundHit(out hit))
                {
                    if (hit.collider.attachedRigidbody != null)
                        return hit.collider.attachedRigidbody.gameObject;
                    else
                        return null;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Turns a body-space direction into a world-space unit vector using the rigidbody rotation, so
    /// it can be compared with airdirection.
    /// </summary>
    private Vector3 redirect(Vector3 vec)
    {
        return (getRigidbody().rotation * vec).normalized;
    }

    /// <summary>
    /// Sizes are given as height × width. The wings are 3 × 6 = 18 each, and their upward normal is
    /// tilted about the x axis by the propeller's wing angle, which sets the built-in angle of
    /// attack.
    /// </summary>
    private void CalculateObjectsProperties()
    {
        leftBottonWing = new AttachedObject(3, 6, new Vector3(0, 1, 0));
        rightBottonWing = new AttachedObject(3, 6, new Vector3(0, 1, 0));

        Quaternion rotation = Quaternion.AngleAxis(rotor.GetWingAngle(), Vector3.right);

        leftBottonWing.normal = rotation* leftBottonWing.normal;
        rightBottonWing.normal = rotation * rightBottonWing.normal;


        tailSpan = new AttachedObject(1, 1, new Vector3(0, 1, 0));
        tailSpan.dragCoefficient = 0.2f;

        tailLateralSpan = new AttachedObject(1, 1, new Vector3(1, 0, 0));
        tailLateralSpan.dragCoefficient = 0.2f;

        bottomSpan = new AttachedObject(4, 4, new Vector3(0, 1, 0));
        bottomSpan.dragCoefficient = 0.2f;

        frontSpan = new AttachedObject(4, 4, new Vector3(0, 0, 1));
        frontSpan.dragCoefficient = 0.05f;

        lateralSpan = new AttachedObject(4, 4, new Vector3(1, 0, 0));
        lateralSpan.dragCoefficient = 0.2f;
    }

    /// <summary>
    /// Returns the area projected against the airflow, keeping its sign. When the cosine is below
    /// 0.017 in magnitude, the flow runs almost parallel to the surface and the result is zero.
    /// </summary>
    private float CalculateContactArea(float cosangle, float area)
    {
        if (Mathf.Abs(cosangle) < 0.017f)
            return 0f;

        return area * cosangle;
    }

    /// <summary>
    /// Lift coefficient from the angle between the airflow and the wing plane. Up to 0.2443 rad it
    /// rises linearly to 1.2, between 0.2443 and 0.2793 rad it stays at 1.2, and above that it
    /// falls as (0.4887 − angle) × 1.2 / 0.2443 until it reaches zero. For example, an angle of 0.1
    /// gives a coefficient of about 0.49.
    /// </summary>
    private float calculateLift(float sqrMagnitude, float airdensity)
    {
        float cosangle = Vector3.Dot(airdirection, redirect(leftBottonWing.normal));
        float cfrequired = 1.2f;
        float cf = 0;
        // acos of the cosine gives the angle to the normal, and subtracting π/2 turns it into the
        // angle to the wing surface.
        float wingAngle = Mathf.Abs(Mathf.Acos(Mathf.Clamp(cosangle, -1, 1)) - Mathf.PI / 2);

        if (wingAngle < 0.2443461f)
            cf = wingAngle * cfrequired / 0.2443461f;
        else if (wingAngle <= 0.27925268f)
            cf = cfrequired;
        else
            cf = (wingAngle - (wingAngle - 0.2443461f) * 2f) * cfrequired / 0.2443461f;

        if (cf < 0)
            return 0;

        return cf * airdensity * sqrMagnitude * CalculateContactArea(cosangle, leftBottonWing.area);
    }

    /// <summary>
    /// Returns a pitch change in radians for this step. For example, with drag 0.2, density 1.5,
    /// speed squared 100, area 1 and cosine 0.1, the force is 1.5; dividing by 5.09684 and
    /// multiplying by a 0.02 s step gives 0.00589, and atan(0.00589/5) is about 0.0012 rad.
    /// </summary>
    private float calculateTailLift(float sqrMagnitude, float airdensity)
    {
        float cosangle = Vector3.Dot(airdirection, redirect(Quaternion.AngleAxis(tailPitchRotation * Mathf.Rad2Deg, Vector3.right) * tailSpan.normal));
        float dynamic = tailSpan.dragCoefficient * airdensity * sqrMagnitude * CalculateContactArea(cosangle, tailSpan.area) * 0.5f;

        float gamma = Mathf.Acos(Mathf.Clamp(cosangle, -1, 1));
        float cr = Mathf.Tan(gamma) * 5f;

        dynamic /= 5.09684f;

        dynamic *= time;

        // If the turn would be larger than 5·tan(gamma), the change is capped at ±gamma, so one
        // step never rotates the tail beyond the angle between its normal and the airflow.
        if (Mathf.Abs(dynamic) > Mathf.Abs(cr))
        {
            if (dynamic > 0)
                return gamma;
            else
                return -gamma;
        }
        return Mathf.Atan(dynamic / 5f);
    }

    /// <summary>
    /// Drag along one surface normal, with its sign. For example, flying forward at 20 m/s, the
    /// front span (area 16, coefficient 0.05, density 1.5) meets cosine -1 and gives -240. Divided
    /// by about 50.97, that is a deceleration of about 4.7 m/s².
    /// </summary>
    private float GetAirResistance(AttachedObject o, float airdensity, float speedSquared)
    {
        float cosangle = Vector3.Dot(airdirection, redirect(o.normal));

        if (Mathf.Abs(cosangle) < 0.017f)
            return 0;

        return o.dragCoefficient * airdensity * speedSquared * o.area * cosangle * 0.5f;
    }

    private float GetAirResistance(float cosangle, float area, float dragCoefficient, float airdensity, float speedSquared)
    {
        if (Mathf.Abs(cosangle) < 0.017f)
            return 0;

        return dragCoefficient * airdensity * speedSquared * area * cosangle * 0.5f;
    }

    /// <summary>
    /// Yaw change in radians, computed the same way as calculateTailLift but from the lateral tail
    /// surface turned by the rudder angle. The sign is flipped so a positive force yaws the
    /// opposite way.
    /// </summary>
    private float calculateTailRudder(float sqrMagnitude, float airdensity)
    {
        float cosangle = Vector3.Dot(airdirection, redirect(Quaternion.AngleAxis(tailRudderRotation * Mathf.Rad2Deg, Vector3.up) * tailLateralSpan.normal));
        float gamma = Mathf.Acos(Mathf.Clamp(cosangle, -1, 1));
        float dynamic = GetAirResistance(cosangle, tailLateralSpan.area, tailLateralSpan.dragCoefficient, airdensity, sqrMagnitude);

        dynamic /= 5.09684f;
        dynamic *= time;

        if (Mathf.Abs(dynamic) >Mathf.Abs (Mathf.Tan(gamma) * 5f))
        {
            if (dynamic > 0)
                return -gamma;
            else
                return gamma;
        }

        dynamic = Mathf.Atan(dynamic / 5f);

        return -dynamic;
    }

    /// <summary>
    /// Density falls linearly from 1.5 at the ground and reaches zero at a height of 4500. For
    /// example, at height 1500 it is 1.0. A density of zero removes all lift, drag and tail
    /// authority.
    /// </summary>
    private float CalculateAirDensity()
    {
        float airdensity = 1.5f;

        if (height > 0)
        {

            airdensity -= (height / 3000.0f);

            if (airdensity < 0)
                return 0;
        }

        return airdensity;
    }

   

    /// <summary>
    /// Input terms are reset to zero first, so a crashed or released plane keeps no steering from
    /// earlier steps.
    /// </summary>
    private void doPhysics()
    {
        Vector3 velocity = getRigidbody().velocity;
        float speedSquared = velocity.sqrMagnitude;

      
        tailRudderRotation = 0;
        tailPitchRotation = 0;
        m_fRollVelocity = 0;
        float steering = 0;

        if (!crashed && !controlReleased)
        {
            PropellerManager prop = (PropellerManager)rotor;

            if (!SmartFoxManager.Instance.displayScreenJoystick)
            {
                Vector3 axis = InputManager.Instance.getAxis();

               

                // On the ground below 10 m/s (speed squared under 100), the stick steers the
                // wheels. Faster on the ground, it turns the rudder up to 20 degrees. In the air,
                // the side axis rolls the plane instead.
                if (grounded)
                {
                    if (speedSquared < 100 && speedSquared > 0)
                    {
                        steering = -axis.x;
                    }
                    else
                    {
                        tailRudderRotation = -axis.x * 20f * Mathf.Deg2Rad;
                    }
                }
                else
                {
                    // 0.0174532924 converts degrees to radians, so these rates are built in
                    // degrees and applied per physics step.
                    m_fRollVelocity =  -axis.x * 3f* SmartFoxManager.Instance.RealSensitivity * rotor.GetManeuver()* 0.0174532924f;
                }

                tailPitchRotation = -axis.y * 10f *SmartFoxManager.Instance.RealSensitivity* rotor.GetManeuver()*  0.0174532924f;

                prop.SetAeron(axis.x);
                prop.SetElevator(axis.y);
            }
            else
            {
              
                if (grounded)
                {
                    if (speedSquared < 100 && speedSquared > 0)
                    {
                        steering = -leftJoystick.position.x;
                    }
                    else
                    {
                        tailRudderRotation = -leftJoystick.position.x * 60 * InputManager.Instance.getSensitivity() * SmartFoxManager.Instance.RealSensitivity * 0.0174532924f;
                    }
                }
                else
                {
                    m_fRollVelocity = -leftJoystick.position.x* InputManager.Instance.getSensitivity() * SmartFoxManager.Instance.RealSensitivity * 6 * 1.5f * rotor.GetManeuver()*0.0174532924f;
                }
                // switchYCoordinate inverts the on-screen joystick's vertical axis.
                tailPitchRotation = -leftJoystick.position.y * 8f * 3.5f * InputManager.Instance.getSensitivity()* SmartFoxManager.Instance.RealSensitivity * rotor.GetManeuver() * 0.0174532924f * (SmartFoxManager.Instance.switchYCoordinate ? - 1 : 1);

                prop.SetAeron(leftJoystick.position.x);
                prop.SetElevator(leftJoystick.position.y);
            }

        }
        if (!controlReleased)
        {
            float friction = 0;

            // Wheel brakes and steering are set only within 5 units of the ground. Front wheels
            // were created with a steer limit of 0, so only the two rear wheels turn.
            if (height < 5.0f)
            {
                for (int i = 0; i < wheels.Length; i++)
                {
                    WheelCollider w = wheels[i].col;

                    w.brakeTorque = brake ? brakeTorque : friction;
                    w.steerAngle = steering * wheels[i].maxSteer;
                }

                wheelsenabled = true;
            }
            else if (wheelsenabled)
            {
                wheelsenabled = false;
            }
        }
        float steerAcceleration = 11.88888f;

        // The rotor moves toward getMaxSpeed at 11.88888 units per second. While alive it never
        // drops below 0.5, so the engine keeps idling.
        if (!crashed && !controlReleased)
        {
            if (rotor.rotor > getMaxSpeed())
            {
                rotor.acceleration = -steerAcceleration;
            }
            else if (rotor.rotor < getMaxSpeed())
            {
                rotor.acceleration = steerAcceleration;
            }
            else
                rotor.acceleration = 0;

            if (rotor.rotor < 0.5f)
            {
                rotor.acceleration = 0;
                rotor.rotor = 0.5f;

            }
        }
        else
        {

            rotor.acceleration = -steerAcceleration;
            brake = true;

            // After a real crash or release the rotor stops at once. After an ordinary hit or bomb
            // it spins down first, and the brakes are set in either case.
            if (realCrash || rotor.rotor < 0.5f || controlReleased)
            {
                rotor.acceleration = 0;
                rotor.rotor = 0;
            }
        }

        float airdensity = CalculateAirDensity();

        // Without speed there is no airflow. Skipping the lift and tail calculations avoids using
        // a zero airdirection.
        if (speedSquared == 0)
        {
            liftVector.y = 0;
            m_fPitchVelocity = 0;
            ya = 0;
        }
        else
        {
            liftVector.y = calculateLift(speedSquared, airdensity);
            m_fPitchVelocity = calculateTailLift(speedSquared, airdensity);
            ya = calculateTailRudder(speedSquared, airdensity); 
        }

        dragVector.z = GetAirResistance(frontSpan, airdensity, speedSquared);
        dragVector.x = GetAirResistance(lateralSpan, airdensity, speedSquared);
        dragVector.y = GetAirResistance(bottomSpan, airdensity, speedSquared);

        trustVector.z = reverse ? -rotor.GetTrust(airdensity, speedSquared) : rotor.GetTrust(airdensity, speedSquared);

        // The rotor speed is integrated after thrust is computed, so thrust uses the rotor value
        // from the start of this step.
        rotor.rotor += rotor.acceleration * time;

        // Using ForceMode.Acceleration makes the result independent of the rigidbody mass of 10.
        // The divisor weight/9.81 sets the effective mass instead.
        accelerationVector = (trustVector + liftVector + dragVector) / (weight / 9.81f);

         getRigidbody().AddRelativeForce(accelerationVector, ForceMode.Acceleration);

        // Pitch, yaw and roll are applied as a direct rotation in body space rather than as
        // torque, so the angular drag does not affect them.
        getRigidbody().rotation *= Quaternion.Euler(
                    m_fPitchVelocity * Mathf.Rad2Deg,
                    ya * Mathf.Rad2Deg,
                    m_fRollVelocity * Mathf.Rad2Deg);
    }


    void Awake()
    {
        useGUILayout = false;

    }

    public override bool isFireAllowed()
    {
        return !isAirplaneGrounded() && numberOfFires> 0;
    }

    /// <summary>
    /// Finds its collaborators through scene objects named "GameManager", "cameraHolder",
    /// "planeHolder", "MissionManager" and "gun", so those objects must exist. Ammunition comes
    /// from the active propeller, and no bombs are loaded when zepBegins is set.
    /// </summary>
    public override void InitializeCharacter()
    {
        Debug.Log("initializing airplane character");
        useGUILayout = false;
        addInternalId();

        gameManager = (GameManager)GameObject.Find("GameManager").GetComponent(typeof(GameManager));
        screen = GameObject.Find("cameraHolder").GetComponent<SetScreen>();
        sc = (ShowHideAirplane)GameObject.Find("planeHolder").GetComponent(typeof(ShowHideAirplane));
        warnings = ((MissionManager)GameObject.Find("MissionManager").GetComponent(typeof(MissionManager))).warnings;
        bullet = (Weapon)GameObject.Find("gun").GetComponent(typeof(Weapon));

        initNumberOfFires = sc.propeller.GunShoot();
        numberOfFires = sc.propeller.GunShoot();
        if (SmartFoxManager.zepBegins == -1)
        {
            initNumberOfBombs = ((PropellerManager)sc.propeller).GetMaxBomb();
            numberOfBombs = ((PropellerManager)sc.propeller).GetMaxBomb();
        }
        else
        {
            initNumberOfBombs = 0;
            numberOfBombs = 0;
        }


        

        bullet.layermark = -1025;

        hitNumber = SmartFoxManager.hitNumber;

     

        // The wheel transforms come from the propeller model, overriding anything assigned in the
        // inspector.
        rotor = sc.propeller;
        wheelFR = rotor.wheelFRp;
        wheelBR = rotor.wheelBRp;
        wheelFL = rotor.wheelFLp;
        wheelBL = rotor.wheelBLp;

        liftVector = Vector3.zero;
        trustVector = Vector3.zero;
        dragVector = Vector3.zero;

        CalculateObjectsProperties();
        
      
        wheels = new WheelData[4];

        bool frontWD = (wheelDrive == JWheelDrive.Front) || (wheelDrive == JWheelDrive.All);
        bool backWD = (wheelDrive == JWheelDrive.Back) || (wheelDrive == JWheelDrive.All);

        // Order matters: indices 0 and 1 are the front wheels with steering 0, and 2 and 3 are the
        // rear wheels that steer.
        wheels[0] = SetWheelParams(wheelFR, 0, frontWD, true);
        wheels[1] = SetWheelParams(wheelFL, 0, frontWD, true);
        wheels[2] = SetWheelParams(wheelBR, maxSteerAngle, backWD, false);
        wheels[3] = SetWheelParams(wheelBL, maxSteerAngle, backWD, false);



        for (int i = 0; i < wheels.Length; i++)
        {
            WheelCollider w = wheels[i].col;

            w.motorTorque = 0.00001f;
            w.suspensionDistance = 0.1962f;
            w.wheelDampingRate = 0.25f;

            if (wheels[i].frontWheel)
            {
                w.forceAppPointDistance = 1.292103f;
            }
            else
            {
                 w.forceAppPointDistance = -0.04414812f;
            }

            w.radius = 0.5f;
            w.mass = 3f;

            JointSpring spring = w.suspensionSpring;
            spring.spring = 211.9949f;
            spring.damper = 33.91f;
            spring.targetPosition = 0.5f;
            w.suspensionSpring = spring;
   
            WheelFrictionCurve curve = w.forwardFriction;
            curve.extremumSlip = 0.4f;
            curve.extremumValue = 1f;
            curve.asymptoteSlip = 0.8f;
            curve.asymptoteValue = 0.5f;
            curve.stiffness = 1f;
            w.forwardFriction = curve;
               
            curve = w.sidewaysFriction;
            curve.extremumSlip = 0.2f;
            curve.extremumValue = 1f;
            curve.asymptoteSlip = 0.5f;
            curve.asymptoteValue = 0.75f;
            curve.stiffness = 1f;
            w.sidewaysFriction = curve;

                // targetPosition is 0.5 at this point, so the travel is always recalculated as
                // sprungMass × g / (0.5 × 211.9949). This replaces the 0.1962 set above and gives
                // a resting compression near the middle of the travel.
                if (spring.targetPosition > 0)
                    
                    w.suspensionDistance = w.sprungMass * Physics.gravity.magnitude / (spring.targetPosition * spring.spring);            
             

        }

        // The centre of mass is moved one second later, after the colliders created here are in
        // place.
        Invoke("CenterOfMass", 1.0f);
        getRigidbody().mass = 10;
        getRigidbody().drag = 0;
        getRigidbody().angularDrag = 0.5f;

        getRigidbody().isKinematic = false;
        getRigidbody().useGravity = true;
    }


    public void CenterOfMass()
    {
        getRigidbody().centerOfMass = shiftCentre;
    }

   

 




    private void DestroyMyself()
    {
        DestroyImmediate(this);
    }

    /// <summary>
    /// Wheel colliders are destroyed at once, and the component follows five seconds later. Setting
    /// controlReleased first makes doPhysics and isGrounded skip the wheel array during that time.
    /// </summary>
    public override void ReleaseControl()
    {
        
        controlReleased = true;
        wheelsenabled = false;

        for (int i = 0; i < wheels.Length; i++)
        {
             wheels[i].Destroy();
        }
        Invoke("DestroyMyself", 5);
    }

    /// <summary>
    /// A flat surface used by the force model: a body-space normal, an area and a drag coefficient
    /// that stays 0 unless set after construction.
    /// </summary>
    private struct AttachedObject
    {
        public Vector3 normal;
        public float area;
        public float dragCoefficient;

        public AttachedObject(float height, float width, Vector3 normal)
        {
            this.normal = normal;
            area = height *width;
            dragCoefficient = 0;


        }
    }
}
