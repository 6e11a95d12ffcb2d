/*
 * Adapts a tank model to the EngineManager and Colisionable interfaces. It holds the control
 * values, spins the wheels from the speed given to SetRotorSpeed, plays engine, gun and explosion
 * sounds and particles, and forwards shots to its TankGun. Hits and bombs are not applied locally:
 * only for a network tank not spawned from a parachuter are they sent through
 * NetworkAirplane.EnemyFired with its id. With a nonzero tankid in multiplayer, the performance
 * getters reload values from SmartFoxManager on each call and overwrite the inspector values.
 * FadeEngine marks the tank as a network player, which also makes Update show and orient the
 * floating name label.
 */
using UnityEngine;

public partial class TankEngineManager: MonoBehaviour, Colisionable,EngineManager {

    /// <summary>
    /// Zero keeps the inspector values for power, maneuver, range, reload and damage; any other
    /// value reads them from SmartFoxManager in multiplayer.
    /// </summary>
    public int tankid;
    public Transform oculusHead;
    public Transform[] wheels;
    public Transform engineCollider;
    public Transform aiming;
    public Transform canon;
    public Transform torret;
    bool dualGunValue;
    public GameObject colliders;
    /// <summary>
    /// Track colliders; EnableWheels sets their depth to 0.5.
    /// </summary>
    public BoxCollider[] orugas;
    /// <summary>
    /// Used by index: 0 engine start, 1 running engine, 2 gun shot, 3 explosion; ExplodeCrash needs
    /// at least four entries.
    /// </summary>
    public AudioSource[] audioSource;
    public ParticleEmitter pe;
    public ParticleEmitter smoke;
    /// <summary>
    /// Real time after which SetRotorSpeed may change the engine pitch again.
    /// </summary>
    float nextAudio;
    float accelerationValue;
    float rotorValue;
    /// <summary>
    /// Last value given to SetRotorSpeed; drives wheel spin and engine pitch.
    /// </summary>
    float speed;
    public Transform targetToFollow;
    public float trust;
    public float maxpower = 40;
    public float maneuver = 1;
    public float damage = 1;
    public float distance = 1; 
    public float fansurface = 3; 
    public float trustcoefficient = 0.05f; 
    /// <summary>
    /// Set only by FadeEngine; it gates the name label and the forwarding of hits to the network.
    /// </summary>
    bool networkPlayer = false;
    public SpriteText playerLabel;
    public string playerName;
    public string id;
    public int fuel = 1;
    /// <summary>
    /// Chosen by SetEnemy and applied when the label is first shown.
    /// </summary>
    Color fontColor = Color.blue;
    /// <summary>
    /// Camera holder transform the label turns toward, looked up lazily in Update.
    /// </summary>
    Transform target;
    public TankGun gun;
    private float reload = 1f;

    public string textureName;

    public Transform oculusHeadp
    {
        get
        {
            return oculusHead;
        }
    }
    public bool dualGun
    {
        get
        {
            return dualGunValue;
        }
        set
        {
            dualGunValue = value;
        }
    }
    public float acceleration
    {
        get
        {
            return accelerationValue;
        }
        set
        {
            accelerationValue = value;
        }
    }
    public float rotor
    {
        get
        {
            return rotorValue;
        }
        set
        {
            rotorValue = value;
        }
    }

    public Transform wheelFR;
    public Transform wheelFL;
    public Transform wheelBL;
    public Transform wheelBR;

    public Transform wheelFRp
    {
        get
        {
            return wheelFR;
        }
    }
    public Transform wheelFLp
    {
        get
        {
            return wheelFL;
        }
    }
    public Transform wheelBLp
    {
        get
        {
            return wheelBL;
        }
    }
    public Transform wheelBRp
    {
        get
        {
            return wheelBR;
        }
    }

    /// <summary>
    /// When true, every hit and bomb on this tank is ignored.
    /// </summary>
    public bool isTankFromParachuter=false;

    void Start()
    {
        useGUILayout = false;

        // Parenting the engine collider to the turret and the aim point to the cannon makes them
        // follow turret turn and cannon elevation.
        engineCollider.parent = torret;
        aiming.parent = canon;
        if (GameObject.Find("airplane") != null)
        {
            network = (NetworkAirplane)GameObject.Find("airplane").GetComponent(typeof(NetworkAirplane));
        }
        gameObject.SetActiveRecursively(true);
        colliders.SetActiveRecursively(true);
        if (playerLabel != null)
        {
            // The label stays hidden until Update shows it for a network player.
            playerLabel.gameObject.SetActive(false);
        }

        if (this.tankid != 0 && SmartFoxManager.IsMultiplayer)
        {
            maxpower = SmartFoxManager.getTankMaxSpeed(this.tankid);
            maneuver = SmartFoxManager.getTankMaxMan(this.tankid);
        }
    }

    public void SetEnemy(bool enemy,string clan, string playerName, string myId, int textureId)
    {
        // Enemy labels are red and friendly ones blue; with a clan the label shows clan and name
        // on two lines.
        fontColor = enemy ? Color.red : Color.blue;
        id = myId;
        this.playerName = playerName;
        playerLabel.multiline = true;
        playerLabel.Text = (clan != null) ? (clan + "\n" + playerName) : playerName;
    }

    void Update()
    {
        if (networkPlayer && playerLabel != null)
        {
            if (target == null)
            {
                target = GameObject.Find("cameraHolder").GetComponent<SetScreen>().transform;
            }
            // The label scale is distance/1000 after clamping to 1..2000, so at 100 units it is
            // 0.1 and at 2000 or more it is 2.
            float distance = Mathf.Clamp((target.position - playerLabel.transform.position).magnitude, 1, 2000);
            playerLabel.transform.localScale = Vector3.one / 100 * (distance / 10);
            // Turns the label's forward axis directly away from the camera.
            playerLabel.transform.rotation = Quaternion.LookRotation(playerLabel.transform.position - target.position);
            // On the first shown frame, swaps in the label shader and colour, then activates the
            // label.
            if (!playerLabel.gameObject.activeSelf)
            {
                playerLabel.GetComponent<Renderer>().material.shader = Shader.Find("Mine/Label Text");
                playerLabel.SetColor(fontColor);
                playerLabel.gameObject.SetActive(true);
            }
        }
        for (int i = 0; i < wheels.Length; i++)
        {
            // Spins speed/50 degrees per frame about local x, clamped to ±94, so speed 100 gives 2
            // degrees per frame and the spin rate follows frame rate.
            wheels[i].Rotate(Vector3.right * Mathf.Clamp(speed / 50, -94, 94), Space.Self);

        }
    }

    public void SetRotorSpeed(float r)
    {
        speed = r;

        // Pitch changes at most once per real-time second, and only while the running-engine sound
        // plays.
        if (Time.realtimeSinceStartup > nextAudio &&
            SmartFoxManager.Instance.listenEngine
            && audioSource != null && audioSource.Length >= 2
            && audioSource[1] != null
            && audioSource[1].isPlaying)
        {
            nextAudio = (Time.realtimeSinceStartup) + 1;
            // Pitch is 0.5 + speed/45 within 0.5..2: speed 45 gives 1.0, and 67.5 or more gives 2.
            audioSource[1].pitch = Mathf.Clamp(0.5f + speed / 45, 0.5f, 2f);
        }
    }

    public float GetTrust(float airdensity, float speedSquared)
    {
        return 0;
    }
    /// <summary>
    /// Clears smoke and fire particles and zeroes both control values.
    /// </summary>
    public void StopExplode()
    {
        StopSmoke();
        if (pe != null)
        {
            pe.emit = false;
            pe.ClearParticles();
        }
        this.acceleration = 0;
        this.rotor = 0;
    }
    public void StopSmoke()
    {
        if (smoke != null)
        {
            smoke.emit = false;
            smoke.ClearParticles();
        }
    }

    public void ExplodeSmall()
    {
        ExplodeCrash();
    }

    public void ExplodeCrash()
    {
        // Returns while fire is already emitting, so repeated crashes do not replay sounds; with
        // no fire emitter the rest still runs each time.
        if (pe != null && pe.emit)
        {
            return;
        }
        if (smoke != null)
        {
            smoke.emit = false;
            smoke.ClearParticles();
        }

        if (pe != null)
        {
            pe.emit = true;
        }
        if (audioSource[1].isPlaying)
        {
            audioSource[1].Stop();
        }

        if (SmartFoxManager.Instance.listenFX && !audioSource[3].isPlaying)
        {
            audioSource[3].Play();
        }
    }

    public void BeginSmoke()
    {
        if (smoke != null && !smoke.emit)
        {
            smoke.emit = true;
        }
    }

    public void FireBullet()
    {
        if (SmartFoxManager.Instance.listenFX && !audioSource[2].isPlaying)
        {
            audioSource[2].Play();
        }
    }

    public void FireBullet(Vector3 pos, Vector3 dir)
    {
    }

    /// <summary>
    /// Plays the shot sound, then spawns the shell through TankGun with the given range and damage.
    /// </summary>
    public void FireBullet(Vector3 pos, Vector3 dir, string playerId, float distance,float damage)
    {
        FireBullet();
        gun.Fire(pos,dir,playerId,distance,damage);
    }

    /// <summary>
    /// Turns on physics and marks the tank as network-driven, which enables its label and hit
    /// forwarding.
    /// </summary>
    public void FadeEngine()
    {
        networkPlayer = true;
        GetComponent<Rigidbody>().isKinematic = false;
        if (SmartFoxManager.Instance.listenEngine && !audioSource[1].isPlaying)
        {
            audioSource[1].Play();
        }
    }
    public void TurnEngineOn()
    {
        if (SmartFoxManager.Instance.listenEngine)
        {
            audioSource[0].pitch = 0.5f;
            audioSource[0].Play();
        }
    }

    public void EnableWheels()
    {
        for (int i = 0; i < orugas.Length; i++)
        {
            Vector3 curSize = orugas[i].size;
            curSize.z = 0.5f;
            orugas[i].size = curSize;
        }
    }
    /// <summary>
    /// Every child collider, inactive ones included, gets the myself tag and layer, which
    /// TankBombTrajectory treats as the local player.
    /// </summary>
    public void DisplayAirplane(bool show)
    {
        colliders.SetActiveRecursively(true);
        Collider[] cs = colliders.GetComponentsInChildren<Collider>(true);
        foreach (Collider c in cs)
        {
            c.gameObject.tag = "myself";
            c.gameObject.layer = LayerMask.NameToLayer("myself");
        }
    }
    public float GetWingAngle()
    {
        return 0;
    }

    public void gotHit(float power)
    {
        SmartFoxManager.Log("got hit tankengine");
        // A local tank or one from a parachuter takes no damage through this path.
        if (!networkPlayer || isTankFromParachuter)
        {
            return;
        }
        network.EnemyFired(id, power, null);
    }

    public void gotHit(float power,string where)
    {
        SmartFoxManager.Log("got hit tankengine in "+where);
        if (!networkPlayer || isTankFromParachuter)
        {
            return;
        }
        network.EnemyFired(id, power, where);
    }

    public void gotBombed(string byWho, float damage)
    {
        SmartFoxManager.Log("got bombed tankengine by" + byWho);
        if (!networkPlayer || isTankFromParachuter)
        {
            return;
        }
        // Bombs are reported as a fixed power of 50, whatever damage was passed.
        network.EnemyFired(id, 50, null);
    }

    NetworkAirplane network;

    public string getName()
    {
        return playerName;
    }

    public string getId()
    {
        return id;
    }


    /// <summary>
    /// These getters write the fetched value back into the field, so later reads of the field also
    /// see it.
    /// </summary>
    public float GetMaxPower()
    {
        if (this.tankid != 0 && SmartFoxManager.IsMultiplayer)
        {
            maxpower = SmartFoxManager.getTankMaxSpeed(this.tankid);
        }
        return maxpower;
    }

    public float GetManeuver()
    {
        if (this.tankid != 0 && SmartFoxManager.IsMultiplayer)
        {
            maneuver = SmartFoxManager.getTankMaxMan(this.tankid);
        }
        return maneuver;
    }

    public float GetDistance()
    {
        if (this.tankid != 0 && SmartFoxManager.IsMultiplayer)
        {
            distance = SmartFoxManager.getTankMaxDistance(this.tankid);
        }
        return distance;
    }

    public float GetReload()
    {
        if (this.tankid != 0 && SmartFoxManager.IsMultiplayer)
        {
            reload = SmartFoxManager.getTankMaxReload(this.tankid);
        }
        Debug.LogError("got reload time:" + tankid + " reload:" + reload);
        return reload;
    }

    public float GetDamage()
    {
        if (this.tankid != 0 && SmartFoxManager.IsMultiplayer)
        {
            damage = SmartFoxManager.getTankMaxDamage(this.tankid);
        }
        return damage;
    }

    public int GunShoot()
    {
        return 100000;
    }
}
