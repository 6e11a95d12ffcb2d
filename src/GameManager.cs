/*
 * Central scene controller, reached through a cached static lookup, that swaps the menu and
 * airplane-selection prefabs in and out, plays click and music audio, posts achievement unlocks to
 * the server and resolves assets by name. A menu load and a selection load each tear down the
 * other first. A pending panel name or an entry-menu flag is held until MainMenuLoaded is called
 * with the new menu. Asset lookups go through LoadFromCache, which falls back from Resources to
 * the downloaded bundle and then to several Resources subfolders.
 */
using UnityEngine;
using System.Collections;

public class GameManager : MonoBehaviour
{
    public Crosshair3D ovrCrossHair;
    public Transform guiHolder;
    public FacebookRegistration facebookRegistration;
    private GameObject internalMenu;
    public GameObject airplaneSelectionPrefab;
    private GameObject internalAirplaneSelection;
    /// <summary>
    /// Parallel arrays read with the same index: entry i of airplanesAvionesIdToPosition is an id,
    /// airplanes[i] is its preloaded prefab or null, and airplanesResource[i] is the name loaded
    /// when that prefab is null.
    /// </summary>
    public GameObject[] airplanes;
    public string[] airplanesResource;
    public int[] airplanesAvionesIdToPosition;
    public GameObject[] tanks;
    public GameObject pilot;
    public Camera introCamera;
    public OVRCameraRig ovrCamera;
    public Transform mainMenuCameraHolder;
    public Transform menus;
    public MissionManager mmanager;
    private MainMenu pMainMenu;
    public AirplaneSelectionMenu airplaneSelection;
    public UIManager uimanager;
    /// <summary>
    /// Evaluated once when the class initialises, so it keeps the parentUrl value of that moment.
    /// </summary>
    private static string achievementListURL = SmartFoxManager.parentUrl + "/server/achievementlist.php";
    /// <summary>
    /// Scans for the first index whose id equals avionid and returns the prefab there, loading it
    /// by resource name when the slot is empty; for ids {3, 7} and avionid 7, index 1 is used.
    /// Returns null when no id matches.
    /// </summary>
    public GameObject fromAvionIdToGameObject(int avionid)
    {
        for (int a = 0; a < airplanesAvionesIdToPosition.Length; a++)
        {
            if (airplanesAvionesIdToPosition[a] == avionid)
            {
                if (airplanes[a] != null)
                {
                    return airplanes[a];
                }
                else
                {
                    return LoadFromCache(airplanesResource[a]) as GameObject;
                }
            }
        }
        return null;

    }
    public MainMenu mainMenu { get { return pMainMenu; } set { pMainMenu = value; } }

    public AudioSource musicSource;
    public AudioSource clickSource;
    private static AudioSource click = null;
    private static AudioSource music = null;

    private static GameManager instance = null;
    /// <summary>
    /// Finds the scene object named GameManager on first use and caches its component in a static,
    /// so later calls skip the search.
    /// </summary>
    public static GameManager Instance()
    {
        if (instance == null)
        {
            instance = GameObject.Find("GameManager").GetComponent<GameManager>();
        }
        return instance;
    }



    public void RelocateGUI(Transform t)
    {

        RelocateGUI(guiHolder, t);
    }

    /// <summary>
    /// Parents t under parent and resets its local pose, so it sits at the parent's origin with the
    /// parent's rotation and scale.
    /// </summary>
    public void RelocateGUI(Transform parent, Transform t)
    {
        t.parent = parent;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }


    public void unlockAchievement(string achievementOf, string message, int id = -1)
    {

        StartCoroutine(unlockAchievementServer(achievementOf, id));

    }
    /// <summary>
    /// Posts login info plus version, operation, id and owner name. Once the request finishes, the
    /// achievement is unlocked locally without reading the server's reply.
    /// </summary>
    private IEnumerator unlockAchievementServer(string achievementOf, int id)
    {


        WWWForm form = new WWWForm();
        SmartFoxManager.addLoginInfo(form);
        form.AddField("version", 1);
        form.AddField("operation", "add");
        form.AddField("achievement", id);
        form.AddField("achievementof", achievementOf);
        using (WWW serverWWW = new WWW(achievementListURL, form))
        {

            yield return serverWWW;
            Achievements.unlockAchievement(achievementOf);
        }


    }
    /// <summary>
    /// On Oculus the enable flag is ignored: the intro camera is always hidden and the rig is
    /// shown.
    /// </summary>
    public void EnableIntroCamera(bool enable)
    {
        if (InputManager.isOculus)
        {
            introCamera.gameObject.SetActive(false);
            ovrCamera.gameObject.SetActive(true);
        }
        else
        {
            introCamera.gameObject.SetActive(enable);
        }
    }

    public SetScreen getSetScreen()
    {
        return GameObject.Find("cameraHolder").GetComponent<SetScreen>();
    }
    /// <summary>
    /// click is the static copy of clickSource made in Awake; the sound plays only when effects are
    /// switched on.
    /// </summary>
    public void PlayClick()
    {
        if (click != null && SmartFoxManager.Instance.listenFX)
        {
            click.Play();
        }
    }
    public void PlayMusic()
    {
        // Re-read from musicSource on every call because StopMusic clears it. Nothing starts while
        // the track is already playing or music is off, and a source with no clip gets
        // sounds/TenseIntro first.
        music = musicSource;
        if (music != null && SmartFoxManager.Instance.listenMusic && !music.isPlaying)
        {
            if (music.clip != null)
            {
                music.Play();
            }
            else
            {
                music.clip = LoadFromCache("sounds/TenseIntro") as AudioClip;
                music.Play();
            }
        }
    }

    private float nextIgnore;
    /// <summary>
    /// Reports true until two seconds of real time after the last assignment. The assigned value is
    /// not read, so assigning false also opens the window; realtimeSinceStartup keeps counting when
    /// timeScale is zero.
    /// </summary>
    public bool ignoreInput
    {
        get
        {
            if (Time.realtimeSinceStartup > nextIgnore)
            {
                return false;
            }
            return true;
        }
        set
        {
            nextIgnore = Time.realtimeSinceStartup + 2;
        }
    }
    /// <summary>
    /// Destroys any open selection and menu before instantiating preMenus, then points menus at the
    /// new object's first child, so the prefab needs at least one child.
    /// </summary>
    public void LoadMenus()
    {
        ignoreInput = true;
        DestroyAirplaneSelection();
        DestroyMenus();
        internalMenu = Instantiate(LoadFromCache("preMenus")) as GameObject;
        Instance().menus = internalMenu.transform.GetChild(0);
    }
    /// <summary>
    /// Panel name held until MainMenuLoaded shows it; null means none is pending.
    /// </summary>
    private string menuPanelToDisplay;
    public void DisplayPanelInMenu(string name)
    {
        menuPanelToDisplay = name;
        LoadMenus();
    }
    /// <summary>
    /// Only records the name; it takes effect the next time MainMenuLoaded runs with the entry-menu
    /// flag unset.
    /// </summary>
    public void DisplayPanelInMenuWithoutDestroy(string name)
    {
        menuPanelToDisplay = name;
    }
    public void DestroyMenus()
    {
        if (internalMenu != null)
        {
            DestroyImmediate(internalMenu);
            internalMenu = null;
        }
    }

    /// <summary>
    /// Finds SelectPlaneBody by name after instantiating the prefab, so the prefab must contain an
    /// active object of that name.
    /// </summary>
    public void LoadAirplaneSelectionMultiplayer(bool team)
    {
        Debug.LogError("team:" + team);
        ignoreInput = true;
        DestroyMenus();
        DestroyAirplaneSelection();
        internalAirplaneSelection = Instantiate(airplaneSelectionPrefab) as GameObject;
        airplaneSelection = GameObject.Find("SelectPlaneBody").GetComponent<AirplaneSelectionMenu>();
        airplaneSelection.ActivateWithTeam(team, true);
    }
    public void LoadAirplaneSelectionSinglePlayer()
    {
        ignoreInput = true;
        DestroyMenus();
        DestroyAirplaneSelection();
        internalAirplaneSelection = Instantiate(airplaneSelectionPrefab) as GameObject;
        airplaneSelection = GameObject.Find("SelectPlaneBody").GetComponent<AirplaneSelectionMenu>();
        airplaneSelection.ActivateSinglePlayer();
    }
    public void DestroyAirplaneSelection()
    {
        if (internalAirplaneSelection != null)
        {
            internalAirplaneSelection.SetActive(false);
            DestroyImmediate(internalAirplaneSelection);
            internalAirplaneSelection = null;
        }
    }
    /// <summary>
    /// Clearing the static makes the next PlayMusic pick up musicSource again.
    /// </summary>
    public void StopMusic()
    {
        if (music != null)
        {
            music.Stop();
        }
        music = null;
    }
    /// <summary>
    /// On Oculus, finds the rig by name, takes its crosshair even if inactive and shows it, and
    /// places the cameras before the intro-camera call; UI rays then start from the centre eye.
    /// </summary>
    void Start()
    {
        if (InputManager.isOculus == true)
        {

            GameObject cc = GameObject.Find("OVRCameraRig");
            Instance().ovrCamera = cc.GetComponent<OVRCameraRig>();

            Instance().ovrCrossHair = cc.GetComponentInChildren<Crosshair3D>(true);

            Instance().ovrCrossHair.gameObject.SetActive(true);

            Instance().InitCameras();

        }
        EnableIntroCamera(true);
        if (InputManager.isOculus)
        {
            this.uimanager.raycastingTransform = this.ovrCamera.centerEyeAnchor;
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (Achievements.IsGameCenterSupported)
        {

            Achievements.InitGameCenter();

        }
    }
    /// <summary>
    /// Copies the inspector sources into statics before any Start runs, so PlayClick works from the
    /// first frame.
    /// </summary>
    void Awake()
    {
        useGUILayout = false;
        click = clickSource;
        music = musicSource;

    }
    public void OnEnable()
    {
        useGUILayout = false;


    }

    /// <summary>
    /// Oculus only: moves the rig under mainMenuCameraHolder, casts UI rays with the left-eye
    /// camera from the centre eye, and moves the mission manager under this object's parent.
    /// </summary>
    public void InitCameras()
    {
        if (InputManager.isOculus)
        {
            RelocateGUI(mainMenuCameraHolder, ovrCamera.transform);
            uimanager.rayCamera = ovrCamera.leftEyeCamera;
            this.uimanager.raycastingTransform = ovrCamera.centerEyeAnchor;

            Instance().RelocateGUI(base.transform.parent, Instance().mmanager.transform);


        }
    }
    private bool checkMenuLoaded;

    /// <summary>
    /// The flag makes the next MainMenuLoaded show the entry menu instead of any pending panel;
    /// mission state is reset before the menu prefab loads.
    /// </summary>
    public void DisplayMainMenu()
    {

        checkMenuLoaded = true;
        mmanager.CleanUp();
        mmanager.ResetMissionNumber();
        LoadMenus();
    }
    public void BringIn(string panelName)
    {
        mainMenu.panel.BringIn(panelName);
    }
    /// <summary>
    /// The entry-menu flag wins over a pending panel. The panel is brought in 0.1 s after Display
    /// through Invoke by method name, so renaming DelayedDisplay breaks that call.
    /// </summary>
    public void MainMenuLoaded(MainMenu menu)
    {
        mainMenu = menu;
        if (checkMenuLoaded)
        {
            checkMenuLoaded = false;


            mainMenu.DisplayEntryMenu();
        }
        else if (menuPanelToDisplay != null)
        {
            mainMenu.Display();

            Invoke("DelayedDisplay", 0.1f);
        }
    }

    /// <summary>
    /// Clearing the name makes each request show only once.
    /// </summary>
    public void DelayedDisplay()
    {
        mainMenu.panel.BringIn(menuPanelToDisplay);
        menuPanelToDisplay = null;
    }

    public void Update()
    {
        // Refreshes OuyaInput controller state every frame.
        OuyaInput.UpdateControllers();
    }

    /// <summary>
    /// Lookup order is the Resources root, then the downloaded bundle by the last path segment,
    /// then Resources under assetBund/, assetBund/assetBund/ and assetBund/assetBund/airplanes/.
    /// The first non-null result wins, and null is returned if all miss. For sounds/TenseIntro, the
    /// bundle is asked for TenseIntro. t only affects the bundle lookup.
    /// </summary>
    public UnityEngine.Object LoadFromCache(string resource, System.Type t)
    {
        UnityEngine.Object go = Resources.Load(resource);
        if (go == null)
        {
            if (SmartFoxManager.wwwMainAssetBundle != null)
            {
                if (t == null)
                {
                    go = SmartFoxManager.wwwMainAssetBundle.LoadAsset(LastWord(resource));
                }
                else
                {
                    go = SmartFoxManager.wwwMainAssetBundle.LoadAsset(LastWord(resource), t);
                }


            }
        }
        if (go == null)
        {
            go = Resources.Load("assetBund/" + resource);
        }
        if (go == null)
        {
            go = Resources.Load("assetBund/assetBund/" + resource);
        }
        if (go == null)
        {
            go = Resources.Load("assetBund/assetBund/airplanes/" + resource);
        }
        return go;
    }
    public Object LoadFromCache(string resource)
    {
        return LoadFromCache(resource, null);
    }
    /// <summary>
    /// Returns the text after the last '/'; a path with no '/' comes back whole.
    /// </summary>
    private string LastWord(string path)
    {
        string[] p = path.Split(new char[] { '/' });

        return p[p.Length - 1];
    }
}
