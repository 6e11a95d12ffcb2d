/*
 * Moves a multiplayer carrier along a named iTween path on a wall-clock timer, and tracks both
 * which team controls it and its health. RelocateCarrier runs each Update and turns the time since
 * timeStart into a lap fraction that places and orients the carrier and slides its side platform.
 * PercentageBar is filled from SmartFox room variables two seconds after Start and picks the
 * Friend, Neutral or Enemy side, whose setter swaps the minimap icon and shows notifications. The
 * hitsLeft setter drives smoke and the health bar, and at zero it calls Explode, which chains
 * ExplodeNext through Invoke until EndGame reports the carrier down to NetworkAirplane.
 */
using System;
using UnityEngine;
using Sfs2X.Entities.Variables;

public class CarrierMultiplayerMove : MonoBehaviour {

    public Transform spawnPosition;
    public bool speedTesting;
    public Transform backPlatform;
    public Transform sidePlatform;
    public SpriteText playerLabel;
    public int carrierId;
    public Transform fan;
    public MeshRenderer healthBarRenderer;

    /// <summary>
    /// Full x scale of the fan transform, read in Awake. Rescale multiplies it by the health
    /// fraction, so the bar shrinks along x as health drops.
    /// </summary>
    private float maxbar;

    [HideInInspector]
    public string playerId="-1";
    /// <summary>
    /// Camera holder transform found in Awake. LateUpdate turns the bar and scales the label
    /// relative to it, and it stays null when speedTesting is on.
    /// </summary>
    private Transform target;
    public AudioSource[] audios;
    public ParticleEmitter[] myExplotions;
    public ParticleEmitter[] mySmokes;
    public GameObject icon;
    public GameObject baseEnemyInMap;
    public GameObject baseFriendInMap;
    public GameObject baseNeutralInMap;
    public UISlider slider;

    public string sliderName;
    public string ignoreCollision;
    public NetworkAirplane network;
        
    public bool crashed = false;
    /// <summary>
    /// Index into myExplotions and audios for the next blast. ExplodeNext advances it once per
    /// call, so when sound is on, audios needs at least as many entries as myExplotions.
    /// </summary>
    private int currentExplotion=0;
    private SetScreen mycamara;

    [HideInInspector]
    public string pathName;
    /// <summary>
    /// Waypoints fetched lazily by pathName in RelocateCarrier. The carrier does not move until at
    /// least four points are loaded.
    /// </summary>
    private Vector3[] path;

    public Color color = new Color(57.0f/255.0f, 192.0f/255.0f, 94.0f/255.0f);
    
    private Transform airplane;
    private Transform xform;
    public MovingAirplane movingAirplane;
    
    /// <summary>
    /// The initial 20 is replaced in Awake, which sets hitsLeft to hitsToDie.
    /// </summary>
    private float hitsLeftValue = 20f;
    public float hitsToDie = 500f;
    public float damage = 1f;
    public float hitsLeft {
        get { return hitsLeftValue; }
        // Once crashed, every write is ignored. Example with hitsToDie 500: a value of 200 is at
        // or below 0.4×500, so smoke starts before rescaling. A value of 0 or less calls Explode
        // and skips Rescale, which leaves the bar and label at their last values.
        set { 
            if (crashed) {
                return;
            }
            hitsLeftValue = value;
            if (hitsLeftValue <= 0) {
                Explode();
                return;
            } else if (hitsLeftValue <= 0.4f*hitsToDie) {
                BeginSmoke();
            }
            Rescale();
        }
    }
    
    public enum CarrierSide {
        Neutral, Friend, Enemy
    }
    
    /// <summary>
    /// Reference time for the path position. Moving it earlier advances the carrier along its lap.
    /// </summary>
    private DateTime timeStart = DateTime.Now;
    /// <summary>
    /// Control value after PercentageBar converts it to the local team's view. A value of 33 or
    /// less means Friend, and 66 or more means Enemy.
    /// </summary>
    private double percent = 50d;
    private CarrierMultiplayerMove.CarrierSide side;
    private bool showTitle = false;
    private float percentage;
    /// <summary>
    /// Fraction of the path ahead of the carrier's point that the carrier turns to face.
    /// </summary>
    private float lookAheadAmount = 0.01f;
    /// <summary>
    /// Milliseconds for one full lap. The default of 700000 gives one lap every 700 seconds.
    /// </summary>
    public float runInMillis = 700000f;

    /// <summary>
    /// Lap percent at which the side platform next holds still. Only RelocateCarrier updates it,
    /// together with counter.
    /// </summary>
    private int pauseIn=3;
    /// <summary>
    /// Incremented each time pauseIn moves. RelocateCarrier subtracts it from the lap percent,
    /// which shifts the platform's ping-pong phase.
    /// </summary>
    private int counter;
    
    public double PercentageBar {
        get {
            return percent; 
        }
        // Team 0 sees the value mirrored: a raw 20 becomes 80 and reads as Enemy, while team 1
        // reads the same 20 as Friend. The side is set before the early return, so icons still
        // update in modes that do not use the slider. The slider shows the mirrored value scaled
        // to 0–1.
        set {
            
            if (SmartFoxManager.getAirplaneTeam()==0) {
                percent = 100-value;
            } else {
                percent = value;
            }
            
            if (percent <= 33d) {
                CarrierSideType = CarrierMultiplayerMove.CarrierSide.Friend;
            } else if (percent >= 66d) {
                CarrierSideType = CarrierMultiplayerMove.CarrierSide.Enemy;
            } else {
                CarrierSideType = CarrierMultiplayerMove.CarrierSide.Neutral;
            }
            if (slider == null || SmartFoxManager.allVsAll || SmartFoxManager.bombCarriers) {
                return;
            }
            slider.Value = (float)(percent / 100.0);
        }
    }
    
    public CarrierMultiplayerMove.CarrierSide CarrierSideType {
        get {
            return side;
        }
        // Repeat values are ignored only once an icon exists. The first assignment therefore
        // always builds an icon, even when side already equals the default Neutral.
        set {

            if (side == value && icon!=null) {
                return;
            }
            CarrierMultiplayerMove.CarrierSide previousSide = side;
            side = value;

            // Kept so the previous minimap icon is destroyed only after its replacement has been
            // created.
            GameObject oldIcon = icon;

            if (side == CarrierMultiplayerMove.CarrierSide.Neutral)
            {
                // Here icon is still the old one, so no notification shows on the very first
                // assignment. A friendly carrier turning neutral reads as lost, while any other
                // change to neutral gets the neutral message.
                if (!SmartFoxManager.allVsAll && !SmartFoxManager.bombCarriers && icon!=null)
                {
                    if (previousSide == CarrierMultiplayerMove.CarrierSide.Friend) {
                        if (movingAirplane != null) {
                           movingAirplane.DisplayNotification(LanguageScript.Instance.getLanguage("LostCarrier"), Color.red, 3);
                        }
                    } else {
                        if (movingAirplane != null) {
                           movingAirplane.DisplayNotification(LanguageScript.Instance.getLanguage("CarrierNeutral"), Color.white, 3);
                        }
                    }
                }
                icon = (GameObject)ObjectInstantiator.Instantiate(baseNeutralInMap, Vector3.zero, Quaternion.identity);
            } else if (side == CarrierMultiplayerMove.CarrierSide.Friend)
            {
                icon = (GameObject)ObjectInstantiator.Instantiate(baseFriendInMap, Vector3.zero, Quaternion.identity);
                // Unlike the Neutral branch, there is no icon check here, so this notification
                // also shows on the first assignment.
                if (!SmartFoxManager.allVsAll && !SmartFoxManager.bombCarriers)
                {
                    if (movingAirplane!=null) {
                       movingAirplane.DisplayNotification(LanguageScript.Instance.getLanguage("CarrierControlled"), Color.white, 3);
                    }
                }
            } else if (side == CarrierMultiplayerMove.CarrierSide.Enemy) {


                icon = (GameObject)ObjectInstantiator.Instantiate(baseEnemyInMap, Vector3.zero, Quaternion.identity);
                if (!SmartFoxManager.allVsAll && !SmartFoxManager.bombCarriers)
                {
                    if (movingAirplane!=null) {
                       movingAirplane.DisplayNotification(LanguageScript.Instance.getLanguage("CarrierByEnemy"), Color.red, 3);
                    }
                }

            }
            if (oldIcon != null) {
                Destroy(oldIcon);
            }
        }
    }
        
    
    /// <summary>
    /// With speedTesting on, only path motion runs: it starts 1350000 ms into the timer, and no
    /// network or UI lookups happen. Otherwise Start finds the airplane's components and writes the
    /// label with two decimals. It then picks how control is shown: the slider in team mode,
    /// room-stored life plus an owner-based side in bombCarriers, and Friend in allVsAll. Finally
    /// it places the carrier and schedules readCarrierValue after 2 seconds.
    /// </summary>
    protected void Start() {
        this.useGUILayout = false;
        
        if (speedTesting) {
            xform = this.transform;

            TimeSpan t = new TimeSpan(0, 0, 0, 0, 1350000);
            timeStart= DateTime.Now.Subtract(t);
            RelocateCarrier();
            return;
        }

        GameObject airplaneGO = GameObject.Find("airplane");

        movingAirplane =
            (MovingAirplane)airplaneGO.GetComponent(typeof(MovingAirplane));
        network = (NetworkAirplane)
            airplaneGO.GetComponent(typeof(NetworkAirplane));

        string healthString = ((hitsLeft * 100f / hitsToDie).
                    ToString("n2"));
                playerLabel.Text = healthString + "%";
        if (!SmartFoxManager.allVsAll && !SmartFoxManager.bombCarriers)
        {
            if (slider == null)
            {
                GameObject sliderObject = GameObject.Find(sliderName);

                if (sliderObject != null)
                {
                    slider = sliderObject.GetComponent<UISlider>();
                    slider.Value = (float)(PercentageBar / 100.0);
                }
            }
        } else if (SmartFoxManager.bombCarriers)
        {
            hitsLeft = (float)((UserVariable)SmartFoxManager.room.GetVariable("carrierLife"+carrierId)).GetDoubleValue();

            // Player type a owns carrier 0 and type b owns carrier 1, and the owner sees its own
            // carrier as Friend.
            if ((SmartFoxManager.Connection.MySelf.GetVariable("type").GetStringValue() == "a" && carrierId == 0) || (SmartFoxManager.Connection.MySelf.GetVariable("type").GetStringValue() == "b" && carrierId == 1))
            {
                CarrierSideType = CarrierMultiplayerMove.CarrierSide.Friend;
            } else
            {
                CarrierSideType = CarrierMultiplayerMove.CarrierSide.Enemy;
            }
        } else {
            CarrierSideType = CarrierMultiplayerMove.CarrierSide.Friend;
        }
        
        airplane = airplaneGO.transform;
        xform = this.transform;
        // Places the carrier at the server's start offset before the first Update.
        MoveTimeForward();
        this.Invoke("readCarrierValue", 2f);
    }

    /// <summary>
    /// Reads room variable carrier0 or carrier1, chosen by carrierId, into PercentageBar. When
    /// carrier0 is absent it uses 50, which mirrors to 50 and so reads as Neutral for both teams.
    /// In bombCarriers mode it also refreshes life and side the same way Start does.
    /// </summary>
    public void readCarrierValue()
    {
        Debug.LogError("readCarrierValue after 2 seconds");
        if (SmartFoxManager.room.ContainsVariable("carrier0"))
        {
            Debug.LogError("readCarrierValue contains variables");
            if (carrierId == 0)
            {
                PercentageBar = ((UserVariable)SmartFoxManager.room.GetVariable("carrier0")).GetDoubleValue();
            }
            else
            {
                PercentageBar = ((UserVariable)SmartFoxManager.room.GetVariable("carrier1")).GetDoubleValue();
            }
        } else
        {
            Debug.LogError("set to 50d");
            PercentageBar = 50d;
        }
        if (SmartFoxManager.bombCarriers)
        {
            hitsLeft = (float)((UserVariable)SmartFoxManager.room.GetVariable("carrierLife" + carrierId)).GetDoubleValue();

            if ((SmartFoxManager.Connection.MySelf.GetVariable("type").GetStringValue() == "a" && carrierId == 0) || (SmartFoxManager.Connection.MySelf.GetVariable("type").GetStringValue() == "b" && carrierId == 1))
            {
                CarrierSideType = CarrierMultiplayerMove.CarrierSide.Friend;
            }
            else
            {
                CarrierSideType = CarrierMultiplayerMove.CarrierSide.Enemy;
            }
        }
    }

    /// <summary>
    /// Shifts the start time back by the carrier start offset
    /// </summary>
    public void MoveTimeForward()
    {
        // carrierBegins is read as milliseconds. Each call measures from now rather than shifting
        // the existing timeStart, so repeated calls give the same lap position.
        TimeSpan t = new TimeSpan(0, 0, 0, 0, SmartFoxManager.carrierBegins);
        timeStart = DateTime.Now.Subtract(t);
    }
    
    /// <summary>
    /// Faces a point lookAheadAmount further along the path, then moves onto the point for
    /// pathPercent. LookAt runs before the move, so the heading is taken from the carrier's
    /// previous location.
    /// </summary>
    private Vector3 FindPositionAndRotation(float pathPercent) {
        Vector3 targetPosition = iTween.PointOnPath(path, pathPercent);
        // we add the following position in order not to see directly the zep
        Vector3 lookTarget
            = iTween.PointOnPath(path, pathPercent + lookAheadAmount);
        xform.LookAt(lookTarget);
        
        transform.position = targetPosition;
        return targetPosition;
    }

    public void Update()
    {
        RelocateCarrier();
    }

    /// <summary>
    /// Re-syncs the timer to the server offset and places the carrier in the same call, instead of
    /// waiting for the next Update.
    /// </summary>
    public void ImmediatePositionCarrier()
    {
        MoveTimeForward();
        RelocateCarrier();
    }

    /// <summary>
    /// Returns the side that the player plays in, this is used for switching between bombing and not to bomb
    /// </summary>
    /// <returns></returns>
    public bool IsFriend() {
        // In allVsAll every carrier counts as friendly, whatever its side.
        if (SmartFoxManager.allVsAll) {
            return true;
        }
        if (CarrierSideType == CarrierMultiplayerMove.CarrierSide.Friend) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves the carrier along its path and slides the side platform back and forth
    /// </summary>
    private void RelocateCarrier()
    {
        // Uses wall-clock time, not Unity's scaled time.
        float elapsedMillis = (float)((DateTime.Now-timeStart).TotalMilliseconds);
        // Example: 1050000 ms elapsed over 700000 gives 1.5, and the modulo leaves 0.5, which is
        // halfway along the lap.
        percentage = (elapsedMillis / runInMillis)%1.0f;
        float percent100 = percentage*100;
        // The platform holds still while the floored lap percent equals pauseIn. Example: at 5.2
        // with pauseIn 3, the percent is past pauseIn, so pauseIn becomes 8 and counter rises, and
        // the platform moves until the percent reaches 8. After a wrap to 0.4, that value is below
        // pauseIn−3 (5), so pauseIn resets to 3.
        if (Mathf.FloorToInt(percent100) != pauseIn)
        {
            if (percent100 > pauseIn || percent100 < pauseIn - 3)
            {
                // Sets the next pause 3 points ahead, also once a lap wraps to 0; counter
                // increases once per stretch and offsets the ping-pong phase.
                pauseIn = Mathf.FloorToInt(percent100)+3;
                counter++;
            }
            percent100 -= counter;
            // PingPong over 3, divided by 3, gives 0–1, which maps z into the range 3.744197 to
            // 10.16587.
            float newZ = Mathf.PingPong(percent100, 3f) / 3;
            float MaxCicle = 6.421673f;
            newZ = (newZ * MaxCicle )+ 3.744197f;
            sidePlatform.localPosition = new Vector3(sidePlatform.localPosition.x, sidePlatform.localPosition.y, newZ);
        }
        // The path lookup is retried each frame until it returns four or more points, and the
        // carrier keeps its position until then.
        if (path == null || path.Length<4)
        {
            path = iTweenPath.GetPath(pathName);
        } else
        {

            FindPositionAndRotation(percentage);
        }
        
    }
    

    /// <summary>
    /// Fires one explosion per call, 0.4 s apart, until every emitter in myExplotions has fired,
    /// then schedules EndGame 4 s later. Each blast finds colliders within 40 units. The local
    /// player's collider (tag myself) goes to the camera's gotBombed, and other objects get
    /// Colisionable.gotBombed with this carrier's damage unless their tag matches ignoreCollision.
    /// Any rigidbody on the collider, or on its parent, gets an impulse.
    /// </summary>
    public void ExplodeNext() {
        if (currentExplotion < myExplotions.Length)
        {
            
            myExplotions[currentExplotion].emit = true;
            if (SmartFoxManager.Instance.listenFX) {
                audios[currentExplotion].Play(); 
            }
            Collider[] affectedColliders =
                Physics.OverlapSphere(myExplotions[currentExplotion].transform.position,
                                    radius: 40.0f);
            
            for (int i = 0; i < affectedColliders.Length; i++)
            {
                Collider c = affectedColliders[i];
                if (c == null) {
                    continue;
                }
                Rigidbody cRigidbody = c.GetComponent<Rigidbody>();
                // Falls back to the parent so that child colliders of a physics object get pushed
                // too.
                if (!cRigidbody && c.transform.parent) {
                    cRigidbody = c.transform.parent.GetComponent<Rigidbody>();
                }
                GameObject o = c.gameObject;
                if (o.tag == "myself") {
                    //mine
                    if (mycamara == null) {
                        mycamara = GameObject.Find("cameraHolder").
                            GetComponent<SetScreen>();
                    }
                    mycamara.gotBombed(myExplotions[currentExplotion].transform.position,
                                       playerId);
                } else {
                    if (ignoreCollision == null || ignoreCollision != c.gameObject.tag)
                    {
                        Colisionable col = (Colisionable)o.GetComponent(typeof(Colisionable));

                        if (col != null)
                        {
                            col.gotBombed(playerId, damage);
                        }
                    }
                }
                if (cRigidbody) {
                    cRigidbody.AddExplosionForce(1.0f,
                                                  myExplotions[currentExplotion].transform.position,
                                                  45.0f,
                                                  2.0f,
                                                  ForceMode.Impulse);
                }
                
            }
            currentExplotion++;
            Invoke("ExplodeNext", 0.4f);
        } else {
            Invoke("EndGame", 4.0f);
        }
    }
    
    /// <summary>
    /// Reports the carrier's loss through NetworkAirplane, which Start looked up on the airplane.
    /// </summary>
    public void EndGame() {
        network.CarrierDown();
    }
    
    /// <summary>
    /// Makes the carrier blow up
    /// </summary>
    public void Explode() {
        if (crashed) {
            return;
        }
        crashed = true;
        fan.gameObject.SetActiveRecursively(false);
        for (int i = 0; i < mySmokes.Length; i++)
        {
            mySmokes[i].emit = false;
            mySmokes[i].ClearParticles();
        }
        
        Invoke("ExplodeNext", 0.3f);
    }
    
    /// <summary>
    /// Renders the slice that represents the carrier properly and updates the text on screen
    /// </summary>
    private void LateUpdate()
    {
        if (!SmartFoxManager.bombCarriers || SmartFoxManager.Instance.gamePaused)
        {
            if (!SmartFoxManager.bombCarriers)
            {
                if (fan.gameObject.activeSelf) {
                    fan.gameObject.SetActive(false);
                }
            }
            return;
        }
        if (target != null)
        {
            fan.transform.rotation = Quaternion.LookRotation(fan.transform.position - target.position);
            float distance = Mathf.Clamp((target.position - playerLabel.transform.position).magnitude,
                                                    1.0f, 2000.0f);
            playerLabel.transform.localScale = Vector3.one / 100 * (distance / 10);
            playerLabel.SetColor(color);
        }
    }
    

    public void BeginSmoke() {
        for (int i = 0; i < mySmokes.Length; i++)
        {
            if (!mySmokes[i].emit)
            {
                mySmokes[i].emit = true;
            }
        }
    }

    /// <summary>
    /// Example with hitsToDie 500 and maxbar 2: hitsLeft 250 gives an x scale of 1 and a label of
    /// 50%. The int cast truncates, so 249.9 shows 49%. The bar flashes yellow for a second only
    /// while it shows the base color, so further hits inside that second do not restart the flash.
    /// </summary>
    private void Rescale()
    {
        Vector3 newScale = fan.localScale;
        newScale.x = maxbar * hitsLeft / hitsToDie ;
        fan.localScale = newScale;
        int healthPoints = (int)(hitsLeft * 100f / hitsToDie);
        playerLabel.Text = healthPoints + "%";
        if (healthBarRenderer!=null && healthBarRenderer.material.color==this.color) {
            healthBarRenderer.material.color = Color.yellow;
            Invoke("rollBackColor", 1f);
        }
    }

    public void rollBackColor() {
        if (healthBarRenderer!=null) {
            healthBarRenderer.material.color = color;     
        }
    }
    
    /// <summary>
    /// maxbar must be read before hitsLeft is set, because that setter calls Rescale, which scales
    /// from it; the full-health assignment then draws the bar at its original width. The bar is
    /// hidden in speed testing and outside bombCarriers mode.
    /// </summary>
    void Awake() {
        maxbar = fan.localScale.x;
        hitsLeft = hitsToDie;
        if (!speedTesting)
        {
            target = GameObject.Find("cameraHolder").GetComponent<SetScreen>().transform;
        }
        if (speedTesting || !SmartFoxManager.bombCarriers) {
            fan.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the health bar unless carriers can be bombed
    /// </summary>
    void OnEnable()
    {
        if (!SmartFoxManager.bombCarriers)
        {
            fan.gameObject.SetActive(false);
        }
    }
    
    public void gotHit(float power, string where) {
    }
    
    /// <summary>
    /// Has an effect only in bombCarriers mode. Online, hits on the player's own team's carrier are
    /// dropped and other hits are sent to the server by carrierId, with hitsLeft left unchanged
    /// here. Offline, each hit removes 50 regardless of damage.
    /// </summary>
    public void gotBombed(string carrierName, float damage) {
        if (!SmartFoxManager.bombCarriers) {
            return;
        }

        Debug.Log("carrier got bombed:" + carrierName);
        if (SmartFoxManager.IsConnected())
        {
            if ((SmartFoxManager.Connection.MySelf.GetVariable("type").GetStringValue() == "a" && carrierId == 0) || (SmartFoxManager.Connection.MySelf.GetVariable("type").GetStringValue() == "b" && carrierId == 1))
            {
                return;
            }
            if ((carrierName != null)) {
                network.BombCarrier(carrierId, damage); 
            }
        }
        else
        {
            hitsLeft -= 50;
        }
    }
    
    public string getName() {
        return null; 
    }
}
