/*
 * Drives the visible and audible side of one propeller airplane: control-surface deflection,
 * propeller blade swapping and spin, engine and weapon sounds, a name label, explosion effects and
 * skin textures. It also exposes per-plane stats and a thrust formula. Awake records each control
 * surface's rest angles, which SetAeron, SetElevator and SetRudder later offset, and fetches the
 * audio sources whose indices 0 to 3 the sound methods share. SetRotorSpeed stores the rotor value
 * that Update, GetTrust and the engine pitch all read. Once FadeEngine marks an airplane as
 * remote, Update keeps its label facing the camera and gotHit forwards damage to the
 * NetworkAirplane found in Start.
 */
using System;
using UnityEngine;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

public class PropellerManager : MonoBehaviour, Colisionable, EngineManager {

    #region current_fields
    /// <summary>
    /// Created lazily by getAirplaneExplosion on first use; null until then, so StopExplode and
    /// StopSmoke do nothing before any explosion or smoke has begun.
    /// </summary>
    private AirplaneExplosion airplaneExplosion;

    public PilotAnimationController pilotAnimation;

    public CockPitHolderScript cockpitHolder;

    /// <summary>
    /// When true, the aileron and elevator deflections are applied to the x Euler angle instead of
    /// y; the rudder swaps the other way, using y instead of x.
    /// </summary>
    public bool reversedAerons;
    /// <summary>
    /// Default stats used in single player; Start and the Get methods overwrite them with server
    /// values whenever SmartFoxManager.IsMultiplayer is set.
    /// </summary>
    public float maxPower = 110;
    public float maneuver = 1;

    public int gunNumber = 450;
    public int maxbombs = 1;
    public float wingAngle = -3.95f;

    /// <summary>
    /// Both feed GetTrust as constant factors of the thrust formula.
    /// </summary>
    public float fansurface = 3f;
    public float trustcoefficient = 0.05f;

    public Transform[] leftAeron;
    public Transform[] rightAeron;

    public Transform[] tailElevator;

    public Transform[] tailRudder;

    public GameObject preAirplaneExplosion;

    public string detailedCockpitName;
    /// <summary>
    /// Spawned once from detailedCockpitName by DisplayAirplane in Oculus mode, replacing
    /// lowDetailMesh; reused on later calls.
    /// </summary>
    private GameObject detailedCockpit;
    public GameObject lowDetailMesh;

    public Transform oculusHead;

    public Transform oculusHeadp {
        get { return oculusHead; }
    }
    #endregion

    #region oreginal_fields

    public int avionid;
    private bool dualG;

    public bool dualGun
    {
        get
        {
            return dualG;
        }
        set
        {
            dualG = value;
        }
    }
    #region Public
    private AudioSource[] audioSource;

    public GameObject colliders;
    public GameObject[] propellerSlow;
    public GameObject[] propellerFast;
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
    public Transform[] propeller;
    private float cceleration;

    public float acceleration
    {
        get
        {
            return cceleration;
        }
        set
        {
            cceleration = value;
        }
    }

    /// <summary>
    /// Propeller speed value, set through SetRotorSpeed and zeroed by StopExplode; compared with 20
    /// in Update to choose slow or fast blade meshes.
    /// </summary>
    private float otor;

    public float rotor
    {
        get
        {
            return otor;
        }
        set
        {
            otor = value;
        }
    }

    public float trust;

    /// <summary>
    /// Becomes true only in FadeEngine; it gates the label display in Update and the damage
    /// forwarding in gotHit.
    /// </summary>
    private bool networkPlayer = false;

    public SpriteText playerLabel;

    public string playerName;
    public string id;

    public AirplaneGun gun;

    /// <summary>
    /// Chosen in SetEnemy (red for enemies, blue otherwise) and applied to the label by
    /// setTextSettings.
    /// </summary>
    private Color fontColor = Color.blue;

    private int rankId = 1;

    #endregion
    #region Private

    private Vector3 aeronAxis = Vector3.up;
    private Vector3 rudderAxis = Vector3.forward;

    #endregion
    #endregion

    public GameObject objMainTexture;
    private NetworkAirplane network;

    public int textureId = 0;
    /// <summary>
    /// Lets SetTexture skip work when the same skin is requested again after it has already been
    /// applied once.
    /// </summary>
    private bool textureloaded = false;

    public float GetWingAngle()
    {    
        return wingAngle;
    }

    public void Jump()
    {
        if (pilotAnimation != null)
        {
            pilotAnimation.Jump();
        }
    }

    public void CreatePilot()
    {
        if (pilotAnimation != null)
        {
            pilotAnimation.CreatePilot();
        }
    }

    public void setHolders(Transform speed, Transform speedArrow, Transform altimeter, Transform altimeterArrow, Transform map, Transform fire, Transform bomb)
    {
        if (cockpitHolder != null)
        {
            cockpitHolder.setHolders(speed, speedArrow, altimeter, altimeterArrow, map, fire, bomb);
        }
    }

    public void resetToOrigin()
    {
        Debug.LogError("reseting to origin from propellermanager");
        if (cockpitHolder != null)
        {
            cockpitHolder.resetToOrigin();
        }
    }

    /// <summary>
    /// In Oculus mode, show toggles the pilot model and shows the detailed cockpit only when the
    /// airplane is hidden. Otherwise it toggles the whole hierarchy. In both modes the collider
    /// objects end up active, non-trigger (apart from "engine") and tagged "myself".
    /// </summary>
    public void DisplayAirplane(bool show)
    {
        if (InputManager.isOculus)
        {
            Collider[] allColliders = colliders.GetComponentsInChildren<Collider>(true);
            foreach (Collider c in allColliders)
            {
                if (c.isTrigger && c.gameObject.name != "engine")
                {
                    c.isTrigger = false;
                }
                c.gameObject.tag = "myself";
            }
            pilotAnimation.gameObject.SetActive(show);

            // The first call swaps lowDetailMesh for the detailed cockpit at the same position,
            // rotation and parent; later calls find detailedCockpit set and only toggle it.
            if (detailedCockpit != null)
            {
                detailedCockpit.SetActive(show == false);
            }
            else if (String.IsNullOrEmpty(detailedCockpitName) == false)
            {
                Vector3 pos = lowDetailMesh.transform.position;
                Quaternion rot = lowDetailMesh.transform.rotation;
                Transform parent = lowDetailMesh.transform.parent;

                lowDetailMesh.SetActive(false);
                // DestroyImmediate removes the mesh within this call instead of at frame end, and
                // clearing the field means lowDetailMesh is not touched again.
                DestroyImmediate(lowDetailMesh);
                lowDetailMesh = null;

                detailedCockpit = (GameObject)Instantiate(GameManager.Instance().LoadFromCache(avionid + "/" + detailedCockpitName), pos, rot);
                detailedCockpit.transform.parent = parent;
                detailedCockpit.transform.localScale = Vector3.one;

                detailedCockpit.SetActive(show == false);

                // The new cockpit's materials carry no textures yet, so each renderer goes through
                // the same id-based lookup the rest of the airplane uses.
                UnityEngine.Renderer[] allRend = detailedCockpit.GetComponentsInChildren<Renderer>();
                foreach (UnityEngine.Renderer r in allRend)
                {
                    LoadAirplaneTexture(r);
                }
            }
        }
        else
        {
            gameObject.SetActiveRecursively(show);

            Collider[] allColliders = colliders.GetComponentsInChildren<Collider>(true);
            foreach (Collider c in allColliders)
            {
                if (c.isTrigger && c.gameObject.name != "engine")
                {
                    c.isTrigger = false;
                }
                c.gameObject.tag = "myself";
            }
            // SetActiveRecursively(false) also deactivated the root; reactivating only the root
            // keeps this script's Update running while the children stay hidden.
            if (show == false)
            {
                //activate object for rotor enable case
                gameObject.SetActive(true);
            }
            if (detailedCockpit != null)
            {
                detailedCockpit.SetActive(false);
            }
        }
        // Runs after either branch so the collision objects stay active even while the airplane's
        // visuals are hidden.
        colliders.SetActiveRecursively(true);
    }

    private void Awake()
    {
        // Must run before any SetAeron, SetElevator or SetRudder call, because those offset the
        // rest angles captured here.
        InitRotations();
        useGUILayout = false;
        // Needs an AirplaneSound somewhere under colliders; its array supplies the shared sources:
        // index 0 for TurnEngineOn, 1 for the engine loop, 2 for gunfire, 3 for explosions.
        audioSource = colliders.GetComponentInChildren<AirplaneSound>().audioSource;

        if (InputManager.isOculus)
        {
            CreatePilot();
        }
    }
    
    private void Start()
    {
        // Disables every collider object named "engine"; DisplayAirplane also leaves their trigger
        // flag unchanged.
        foreach (Collider c in colliders.GetComponentsInChildren<Collider>())
        {
            if (c.gameObject.name == "engine")
            {
                c.gameObject.SetActive(false);
            }
        }

        // Searches by name for the scene object carrying the NetworkAirplane that gotHit reports
        // damage to.
        if (GameObject.Find("airplane") != null)
        {
            network = (NetworkAirplane)GameObject.Find("airplane").GetComponent(typeof(NetworkAirplane));
        }
        if (playerLabel != null)
        {
            playerLabel.gameObject.SetActive(false);
            if (networkPlayer == true)
            {
                setTextSettings();
            }
        }

        // Replaces the inspector defaults with the server's values for this avionid.
        if (SmartFoxManager.IsMultiplayer)
        {
            maxPower = SmartFoxManager.getMaxAirplaneSpeed(avionid);
            maneuver = SmartFoxManager.getAirplaneMaxMan(avionid);
            gunNumber = SmartFoxManager.getMaxArm(avionid);
            maxbombs = SmartFoxManager.getMaxAirplaneBomb(avionid);
        }
    }

    #region get_set
    public string getName()
    {
        return playerName;
    }

    public string getId()
    {
        return id;
    }

    /// <summary>
    /// Fills the label with "clan\nplayerName", or just the name when clan is null, and picks the
    /// label colour. myId must parse as an integer user id known to the SmartFox user manager. Its
    /// "rankid" variable is read before the skin is applied.
    /// </summary>
    public void SetEnemy(bool enemy, string clan, string playerName, string myId, int textureId)
    {
        fontColor = enemy == true ? Color.red : Color.blue;
        id = myId;
        this.playerName = playerName;
        string text = clan != null ? clan + "\n" + playerName : playerName;
        if (playerLabel != null)
        {
            playerLabel.multiline = true;
            playerLabel.Text = text;

        }
        rankId = SmartFoxManager.Connection.UserManager.GetUserById(Int32.Parse(myId)).GetVariable("rankid").GetIntValue();
        SetTexture(textureId);
    }

    /// <summary>
    /// Clears the main texture on every material whose name starts with "id", so that
    /// LoadAirplaneTexture, which fills only empty slots, reloads all of them with the new skin id.
    /// </summary>
    public void SetTexture(int textureId)
    {
        if (this.textureId == textureId && textureloaded == true) return;

        //need to set the texture anew
        textureloaded = true;
        this.textureId = textureId;
        UnityEngine.Renderer[] allRend = GetComponentsInChildren<Renderer>();
        foreach (UnityEngine.Renderer r in allRend)
        {
            for (int i = 0; i < r.materials.Length; i++)
            {
                if (r.materials[i].name.StartsWith("id"))
                {
                    r.materials[i].mainTexture = null;
                }
            }
        }
        allRend = GetComponentsInChildren<Renderer>();
        foreach (UnityEngine.Renderer r in allRend)
        {
            LoadAirplaneTexture(r);
        }
    }

    #endregion

    #region update_mesh
    

    private Vector3[] qLeftAeron;
    private Vector3[] qRightAeron;
    private Vector3[] qTailElevator;
    private Vector3[] qTailRudder;

    /// <summary>
    /// Stores each surface's local Euler angles at rest; the deflection targets are always computed
    /// from these, never from the current rotation, so they do not drift.
    /// </summary>
    private void InitRotations()
    {
        qLeftAeron = new Vector3[leftAeron.Length];
        for (int i = 0; i < leftAeron.Length; i++)
        {
            qLeftAeron[i] = leftAeron[i].localEulerAngles;
        }
        qRightAeron = new Vector3[rightAeron.Length];
        for (int i = 0; i < rightAeron.Length; i++)
        {
            qRightAeron[i] = rightAeron[i].localEulerAngles;
        }
        qTailElevator = new Vector3[tailElevator.Length];
        for (int i = 0; i < tailElevator.Length; i++)
        {
            qTailElevator[i] = tailElevator[i].localEulerAngles;
        }
        qTailRudder = new Vector3[tailRudder.Length];
        for (int i = 0; i < tailRudder.Length; i++)
        {
            qTailRudder[i] = tailRudder[i].localEulerAngles;
        }
    }

    /// <summary>
    /// rotation is scaled by 35 degrees: 0.5 gives a 17.5 degree offset, subtracted on the left
    /// ailerons and added on the right so they deflect in opposite directions. Each call moves the
    /// current rotation only Time.deltaTime*3 of the way toward the target, about 5% per frame at
    /// 60 fps, so it must be called every frame to settle.
    /// </summary>
    public void SetAeron(float rotation)
    {
        float rotate = 35 * rotation;
        //rotate the Aeron
        for (int i = 0; i < leftAeron.Length; i++)
        {
            if (reversedAerons == false)
                leftAeron[i].localRotation = Quaternion.Lerp(leftAeron[i].localRotation,
                    Quaternion.Euler(qLeftAeron[i].x,
                                 qLeftAeron[i].y - rotate,
                                 qLeftAeron[i].z), Time.deltaTime * 3);
            else
                leftAeron[i].localRotation = Quaternion.Lerp(leftAeron[i].localRotation,
                    Quaternion.Euler(qLeftAeron[i].x - rotate,
                                     qLeftAeron[i].y,
                                     qLeftAeron[i].z), Time.deltaTime * 3);
        }
        for (int i = 0; i < rightAeron.Length; i++)
        {
            if (reversedAerons == false)
                rightAeron[i].localRotation = Quaternion.Lerp(rightAeron[i].localRotation,
                    Quaternion.Euler(qRightAeron[i].x,
                                 qRightAeron[i].y + rotate,
                                 qRightAeron[i].z), Time.deltaTime * 3);
            else
                rightAeron[i].localRotation = Quaternion.Lerp(rightAeron[i].localRotation,
                    Quaternion.Euler(qRightAeron[i].x + rotate,
                                     qRightAeron[i].y,
                                     qRightAeron[i].z), Time.deltaTime * 3);
        }
    }
    /// <summary>
    /// Same easing and 35 degree scale as SetAeron, but every elevator moves in the same direction.
    /// </summary>
    public void SetElevator(float rotation)
    {
        float rotate = 35 * rotation;
        //rotate the TailElevator
        for (int i = 0; i < tailElevator.Length; i++)
        {
            if (reversedAerons == false)
                tailElevator[i].localRotation = Quaternion.Lerp(tailElevator[i].localRotation,
                    Quaternion.Euler(qTailElevator[i].x,
                                 qTailElevator[i].y - rotate,
                                 qTailElevator[i].z), Time.deltaTime * 3);
            else
                tailElevator[i].localRotation = Quaternion.Lerp(tailElevator[i].localRotation,
                    Quaternion.Euler(qTailElevator[i].x - rotate,
                                     qTailElevator[i].y,
                                     qTailElevator[i].z), Time.deltaTime * 3);
        }
    }
    /// <summary>
    /// Same easing and scale; unlike the other surfaces, the non-reversed case offsets x and the
    /// reversed case offsets y.
    /// </summary>
    public void SetRudder(float rotation)
    {
        float rotate = 35 * rotation;
        //rotate the TailRudder
        for (int i = 0; i < tailRudder.Length; i++)
        {
            if (reversedAerons == false)
                tailRudder[i].localRotation = Quaternion.Lerp(tailRudder[i].localRotation,
                    Quaternion.Euler(qTailRudder[i].x - rotate,
                                 qTailRudder[i].y,
                                 qTailRudder[i].z), Time.deltaTime * 3);
            else
                tailRudder[i].localRotation = Quaternion.Lerp(tailRudder[i].localRotation,
                    Quaternion.Euler(qTailRudder[i].x,
                                     qTailRudder[i].y - rotate,
                                     qTailRudder[i].z), Time.deltaTime * 3);
        }
    }
    private float wingAnimations = 0;
    private bool showOffWings = false;

    /// <summary>
    /// While true, Update sweeps the elevators back and forth as a display animation.
    /// </summary>
    public void ShowOffWings(bool showoff)
    {
        showOffWings = showoff;
    }

    #endregion
    /// <summary>
    /// Squared Euclidean distance without a square root; for example, (1,2,2) against the origin
    /// gives 1+4+4 = 9.
    /// </summary>
    private static float sqrDis(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dy = a.y - b.y;
        float dz = a.z - b.z;
        return dx * dx + dy * dy + dz * dz;
    }

    private Transform target;

    private void Update()
    {
        // While paused, nothing below runs: no wing sweep, label update or propeller spin.
        if (SmartFoxManager.Instance.gamePaused)
            return;
        //airplane elevator animations
        if (showOffWings == true)
        {
            // The counter grows 0.02 per frame; PingPong(t, 2) - 1 runs from -1 to 1 and back. For
            // example, t = 0.5 gives -0.5 and t = 2.5 gives 0.5.
            wingAnimations += 0.02f;
            SetElevator(Mathf.PingPong(wingAnimations, 2) - 1);
        }

        //manage object name texture
        if (networkPlayer == true)
        {
            if (playerLabel != null)
            {
                if (target == null)
                {
                    // The camera transform is looked up once and cached in target.
                    target = GameObject.Find("cameraHolder").GetComponent<SetScreen>().transform;
                }
                // Distance is clamped to 1..2000 and the scale is d/3000, so the label keeps
                // roughly the same on-screen size. For example, 300 units away gives a scale of
                // 0.1.
                float d = Mathf.Clamp((target.position - playerLabel.transform.position).magnitude, 1, 2000);
                playerLabel.transform.localScale = Vector3.one / 300 * (d / 10);
                // Points the label's forward axis from the camera through the label, so its face
                // turns toward the viewer.
                playerLabel.transform.rotation = Quaternion.LookRotation(playerLabel.transform.position - target.position);
                if (playerLabel.gameObject.activeSelf == false)
                    playerLabel.gameObject.SetActive(true);
            }
        }
        else
        {
            if (playerLabel != null && playerLabel.gameObject.activeSelf == true)
            {
                playerLabel.gameObject.SetActive(false);
            }
        }

        // Above rotor 20 the slow blades are hidden and the fast blades shown.
        if (rotor > 20)
        {
            // Only the first element of each array is checked as the representative state, so the
            // meshes are switched once on crossing the threshold rather than every frame.
            if (propellerSlow[0].active || propellerFast[0].active == false)
            {
                for (int i = 0; i < propellerSlow.Length; i++)
                {
                    propellerSlow[i].SetActiveRecursively(false);
                }
                for (int i = 0; i < propellerFast.Length; i++)
                {
                    propellerFast[i].SetActiveRecursively(true);
                }
            }
        }
        else
        {
            if (propellerSlow[0].active == false || propellerFast[0].active == true)
            {
                for (int i = 0; i < propellerFast.Length; i++)
                {
                    propellerFast[i].SetActiveRecursively(false);
                    propellerSlow[i].SetActiveRecursively(true);
                }
            }
            // Blades spin only in slow mode, at rotor*25 degrees per second around local forward.
            // rotor is floored at 3 so idle blades still turn: rotor 0 gives 75 and rotor 10 gives
            // 250 degrees per second.
            for (int i = 0; i < propeller.Length; i++)
            {
                propeller[i].Rotate((Vector3.forward * (-Mathf.Max(rotor, 3)) * Time.deltaTime * 25), Space.Self);
            }
        }
    }

    private float nextAudio;
    public void SetRotorSpeed(float r)
    {
        rotor = r;
        // The engine pitch is updated at most once per real-time second, and only while the engine
        // loop at index 1 is playing.
        if (Time.realtimeSinceStartup > nextAudio && SmartFoxManager.Instance.listenEngine && audioSource != null && audioSource.Length >= 2 && audioSource[1] != null && audioSource[1].isPlaying == true)
        {
            nextAudio = Time.realtimeSinceStartup + 1;
            // Maps rotor linearly onto pitch with a 0.5..2 clamp. For example, rotor 45 gives 1.5,
            // and rotor 90 would give 2.5 but is held at 2.
            audioSource[1].pitch = Mathf.Clamp(0.5f + rotor / 45, 0.5f, 2);
        }
    }

    /// <summary>
    /// Thrust is trustcoefficient*density*fansurface*(rotor² - speed²)/2, which turns negative once
    /// speedSquared exceeds rotor². For example, density 1.2, rotor 20 and speedSquared 100 give
    /// 0.05*1.2*3*300/2 = 27.
    /// </summary>
    public float GetTrust(float airdensity, float speedSquared)
    {
        return (trustcoefficient * airdensity * fansurface * (rotor * rotor - speedSquared) / 2);
    }

    /// <summary>
    /// Besides stopping the effect, it zeroes acceleration and rotor, so Update falls back to slow
    /// blades and GetTrust then gives zero or less.
    /// </summary>
    public void StopExplode()
    {
        if (airplaneExplosion != null)
        {
            airplaneExplosion.StopExplode();
        }
        acceleration = 0;
        rotor = 0;
    }

    public void StopSmoke()
    {
        if (airplaneExplosion != null)
        {
            airplaneExplosion.StopSmoke();
        }
    }

    /// <summary>
    /// Instantiates preAirplaneExplosion on the first call only, parents it to this airplane at a
    /// fixed local pose, and caches its AirplaneExplosion component for every later call.
    /// </summary>
    AirplaneExplosion getAirplaneExplosion()
    {
        if (airplaneExplosion != null)
        {
            return airplaneExplosion;
        }

        GameObject objExplode = (GameObject)ObjectInstantiator.Instantiate(preAirplaneExplosion, Vector3.zero, Quaternion.identity);
        objExplode.transform.parent = this.transform;
        objExplode.transform.localScale = Vector3.one;
        objExplode.transform.localPosition = new Vector3(-0.008194132f, 0.08852434f, 1.392532f) * 2;
        objExplode.transform.localRotation = Quaternion.Euler(-15.7561f, 179.9993f, 0.000213623f);
        airplaneExplosion = objExplode.GetComponent<AirplaneExplosion>();

        return airplaneExplosion;
    }  

    /// <summary>
    /// The IsExploded check makes repeat calls no-ops once the effect has started. Otherwise the
    /// engine loop is stopped and the explosion sound at index 3 is started if FX sound is on.
    /// </summary>
    public void ExplodeSmall()
    {
        if (getAirplaneExplosion().IsExploded() == true) return;
        getAirplaneExplosion().ExplodeSmall();
        if (audioSource[1].isPlaying == true)
        {
            audioSource[1].Stop();
        }
        if (SmartFoxManager.Instance.listenFX && audioSource != null && audioSource[3].isPlaying == false)
        {
            audioSource[3].Play();
        }
    }

    /// <summary>
    /// Same as ExplodeSmall, but guarded by IsCrashExploded, so a crash can still follow an earlier
    /// small explosion.
    /// </summary>
    public void ExplodeCrash()
    {
        if (getAirplaneExplosion().IsCrashExploded() == true) return;
        getAirplaneExplosion().ExplodeCrash();
        if (audioSource[1].isPlaying == true)
        {
            audioSource[1].Stop();
        }
        if (SmartFoxManager.Instance.listenFX && audioSource != null && audioSource[3].isPlaying == false)
        {
            audioSource[3].Play();
        }
    }

    public void BeginSmoke()
    {
        getAirplaneExplosion().BeginSmoke();
    }

    public void FireBullet()
    {
        if (SmartFoxManager.Instance.listenFX && audioSource != null && audioSource[2].isPlaying == false)
        {
            audioSource[2].Play();
        }
    }

    /// <summary>
    /// Stamps the gun with this airplane's id and player name before firing, so each shot carries
    /// who fired it.
    /// </summary>
    public void FireBullet(Vector3 pos, Vector3 dir)
    {
        FireBullet();
        gun.id = id;
        gun.playerName = playerName;
        gun.Fire(pos, dir);
    }

    /// <summary>
    /// Invoked by FadeEngine 0.5 seconds later; it starts the engine loop only if it is not already
    /// playing by then.
    /// </summary>
    public void FadeEngineDelayed()
    {
        if (SmartFoxManager.Instance.listenEngine && audioSource != null && audioSource[1].isPlaying == false)
        {
            audioSource[1].Play();
        }
    }

    void setTextSettings()
    {
        // Requires a shader named "Mine/Label Text" to be available to Shader.Find; fontColor must
        // already hold the final colour.
        playerLabel.GetComponent<Renderer>().material.shader = Shader.Find("Mine/Label Text");
        playerLabel.SetColor(fontColor);
    }

    /// <summary>
    /// Marks this airplane as remote: physics becomes non-kinematic, the label is styled, and the
    /// engine loop starts now or, if already playing, through a delayed retry.
    /// </summary>
    public void FadeEngine()
    {
        networkPlayer = true;
        GetComponent<Rigidbody>().isKinematic = false;
        if (networkPlayer == true && playerLabel != null)
        {
            setTextSettings();
        }
        if (SmartFoxManager.Instance.listenEngine)
        {
            if (audioSource != null && audioSource[1].isPlaying == false)
            {
                audioSource[1].Play();
            }
            else
            {
                Invoke("FadeEngineDelayed", 0.5f);
            }
        }
    }

    public void TurnEngineOn()
    {
        if (SmartFoxManager.Instance.listenEngine && audioSource != null)
        {
            audioSource[0].pitch = 0.5f;
            audioSource[0].Play();
        }
    }

    /// <summary>
    /// Local airplanes ignore hits; remote ones report the damage under this airplane's id to the
    /// cached NetworkAirplane.
    /// </summary>
    public void gotHit(float power)
    {
        if (networkPlayer == false) return;
        network.EnemyFired(id, power, null);
    }

    public void gotHit(float power, string where)
    {
        if (networkPlayer == false) return;
        network.EnemyFired(id, power, where);
    }

    public void gotBombed(string byWho, float damage)
    {

    }

    /// <summary>
    /// These four getters refresh the cached stat from the server on every call in multiplayer, and
    /// otherwise return the inspector value.
    /// </summary>
    public float GetMaxPower()
    {
        if (SmartFoxManager.IsMultiplayer)
        {
            maxPower = SmartFoxManager.getMaxAirplaneSpeed(avionid);
        }
        return maxPower;
    }

    public float GetManeuver()
    {
        if (SmartFoxManager.IsMultiplayer)
        {
            maneuver = SmartFoxManager.getAirplaneMaxMan(avionid);
        }
        return maneuver;
    }

    public int GunShoot()
    {
        if (SmartFoxManager.IsMultiplayer)
        {
            gunNumber = SmartFoxManager.getMaxArm(avionid);
        }
        return gunNumber;
    }

    public int GetMaxBomb()
    {
        if (SmartFoxManager.IsMultiplayer)
        {
            maxbombs = SmartFoxManager.getMaxAirplaneBomb(avionid);
        }
        return maxbombs;
    }

    /// <summary>
    /// Takes the text after the first '-' in the material name; a name without '-' cannot be
    /// resolved. For example, "id7-body" with avionid 7 gives "airplanes/7/id7-body".
    /// </summary>
    private string GetDefaultTexture(string text)
    {
        string[] parts = text.Split(new char[] { '-' });
        return "airplanes/" + this.avionid + "/id" + this.avionid + "-" + parts[1];
    }

    private string GetTextureName(string text)
    {
        string[] parts = text.Split(new char[] { '-' });
        // An unset textureId is replaced by avionid and keeps that value afterwards, so the
        // default skin is the airplane's own id.
        if (textureId == 0)
        {
            textureId = avionid;
        }
        return "airplanes/" + this.avionid + "/id" + this.textureId + "-" + parts[1];
    }

    /// <summary>
    /// Reading Renderer.materials yields per-renderer material instances whose names carry "
    /// (Instance)", which is stripped before the "id" prefix test. Only empty texture slots are
    /// filled: first the chosen skin, then the default skin if the first lookup returns null.
    /// </summary>
    private void LoadAirplaneTexture(Renderer r)
    {
        for (int i = 0; i < r.materials.Length; i++)
        {
            if (r.materials[i].mainTexture == null)
            {
                string textureName = r.materials[i].name.Replace(" (Instance)", string.Empty).Replace("(Clone)", string.Empty);
                if (textureName.StartsWith("id"))
                {
                    Texture2D texture = (Texture2D)GameManager.Instance().LoadFromCache(GetTextureName(textureName), typeof(Texture2D));
                    if (texture != null)
                    {
                        r.materials[i].mainTexture = texture;
                    }
                    else
                    {
                        r.materials[i].mainTexture = (Texture2D)GameManager.Instance().LoadFromCache(GetDefaultTexture(textureName), typeof(Texture2D));
                    }
                }
            }
        }
    }
}
