/*
 * Runs the player's camera, HUD state and input for a Unity scene where the player controls a
 * plane, a person, a parachuter or a tank. Each physics tick it follows a target from behind, or
 * parents itself to the target for a close-up when distance drops below 2, while touch or mouse
 * drags can orbit it instead. The sign of distant is a zoom direction that FixedUpdate keeps
 * applying, and MoveCameraNear, MoveCameraFar, CameraSwitch and StartGame set it. Update handles
 * camera, menu and chat keys, runs the scene load once and calls StartGame, while LateUpdate
 * handles firing, bombing, screen-region taps and drag rotation. The Init methods swap which HUD,
 * joysticks and follow target are active, and the hit and game-over paths set crashed, which
 * StartGame clears.
 */
using UnityEngine;
using System.Collections.Generic;

public class SetScreen : MonoBehaviour
{
    /// <summary>
    /// Awake hides every button here except globalChatBt, and the two chat buttons then mirror the
    /// chat mode, which IsGlobalChat reads from globalChatBt.
    /// </summary>
    public GameObject recordBt, pauseBt, privChatBt, globalChatBt, flagBt, regularCamera;

    /// <summary>
    /// Glass-crack objects that gotHit creates under hud; RepairGunShots destroys them and empties
    /// the list.
    /// </summary>
    private List<GameObject> gunshots = new List<GameObject>();

    public MultiplayerTutorialScript multiplayerTutorial;

    // The MovingAirplane object
    public MovingAirplane movingAirplane;
    public CustomHudManager hudManager;

    public GameObject bulletPre;
    public GameObject parachuterPre;
    /// <summary>
    /// Starts true; Update sets it false once the plane leaves the ground and true again on
    /// landing, and SetBrakes does nothing while it is false.
    /// </summary>
    private bool brakesEnabled = true;
    public GameObject brakeButton;
    public SpriteText brakeText;
    /// <summary>
    /// Assigned from missionManager in Start, so the chat toggles and the ammo and bomb warnings
    /// need Start to have run first.
    /// </summary>
    WarningMessages warnings;

    public BaseSceneManager missionManager;
    public GameObject[] glassShots;
    public Transform hud;

    private bool rotatingCamera;
    /// <summary>
    /// started makes Update call SceneLoaded only once; dualGunValue backs the dualGun property.
    /// </summary>
    private bool dualGunValue, started;
    /// <summary>
    /// Counts close-up shots so that dual guns alternate between bulletLine and bulletLine2.
    /// </summary>
    private int shotNumber;

    public GameObject [] weatherParticles;
    public GameObject [] snowParticles;

    public BulletLine bulletLine;
    public BulletLine bulletLine2;

    // Distance in the x-z plane toregarding the target
    public float distance = 12.5f;
    /// <summary>
    /// Upper clamp for distance; FixedUpdate's zoom step only runs while distance is strictly
    /// between 1 and this value, so reaching either end stops the zoom.
    /// </summary>
    public float maxDistance = 50;

    /// <summary>
    /// Reading this also resets fireRate: 0.5 in person view, 0.15 with dual guns and 0.2
    /// otherwise. FireButtonPress sets nextFire before it reads dualGun, so the refreshed rate
    /// takes effect from the following shot.
    /// </summary>
    public bool dualGun
    {
	    get
	    {
	    if (hudManager.isPersonView()) {
		    fireRate = 0.5f;
		    return false;
	    }
	    if(dualGunValue)
		    fireRate = 0.15f;
	    else
		    fireRate = 0.2f;

	    return dualGunValue;
	    }
	    // Dual guns move the two bullet-line origins 0.2 to either side of their start values,
	    // while a single gun shifts only the first line by +0.2. Person view then overrides the
	    // rate with 0.5.
	    set
	    {
	    dualGunValue = value;

	    if (dualGunValue) {
		    bulletLine.origX = bulletLine.origXStarts - 0.2f;
		    bulletLine2.origX = bulletLine2.origXStarts + 0.2f;
		    fireRate = 0.15f;
	    } else {
		    bulletLine.origX = bulletLine.origXStarts + 0.2f;
		    fireRate = 0.2f;
	    }
		    if (hudManager.isPersonView())
			    fireRate = 0.5f;

	    }
    }

    // Height of the camera
    public float height = 17.5f;

    // Height Damping of the Camera
    public float heightDamping = 2.0f;

    // Rotation Damping of the Camera
    public float rotationDamping = 3.0f;

    // Distant camera focus
    public float distant = 0.3f;

    public Joystick rightJoystick;

    // Light that follows the plane
    public Transform lightSource;

    /// <summary>
    /// Set by every game-over, hit and bomb path. When airplaneOnFire is false it ends Update after
    /// the key checks, and in the airplane HUD it blocks LateUpdate input through blockInput.
    /// </summary>
    private bool crashed;

    // The GUI slider controling the airplane speed
    public UISlider guiSpeed;

    // GameObject for breakGears
    public GameObject breakGears;

    // GameObject for gui targetting in close up
    public GameObject targetGUI;
    /// <summary>
    /// Always given the same colour and alpha as targetGUI.
    /// </summary>
    public GameObject joystickGUI;

    /// <summary>
    /// Sight overlay that each Init method reassigns; InitTank sets it to null, so the close-up and
    /// rotation code skips it for tanks.
    /// </summary>
    public GameObject targetting;

    // GameObject to be neared from the scene
    public Transform target;

    public ShowHideAirplane airplayer;
    /// <summary>
    /// The tank close-up camera looks at this when it is set.
    /// </summary>
    public Transform aimingTarget;

    // Distant camera damping
    public float zoomDampening = 5f;

    // Rate of fire/bomb release
    private float fireRate = 0.2f;
    /// <summary>
    /// Minimum seconds between bomb presses in LateUpdate, tracked through nextBomb.
    /// </summary>
    private float bombRate = 1f;
    /// <summary>
    /// One cooldown shared by FireButtonPress, tank firing and both chat toggles, so switching chat
    /// also delays the next shot by fireRate.
    /// </summary>
    private float nextFire = 0.0f;
    private float nextBomb = 0.0f;

    private Color myred = new Color(0.8039216f, 0.6627451f, 0.6156863f);

    /// <summary>
    /// Scale factors that Start sets to screen width over 480 and height over 320. On a 960 by 640
    /// screen CalcHeight(105) returns 210 and CalcWidth(480) returns the full width.
    /// </summary>
    static float xOffset, yOffset;

    /// <summary>
    /// Set by fire and bomb presses and cleared on touch or mouse release when the camera is not
    /// being rotated.
    /// </summary>
    bool bombPressed = false,
         firePressed = false;

    /// <summary>
    /// Setting true dims targetGUI and joystickGUI to alpha 0.4, makes the HUD transparent and
    /// hides the sight in a simple cockpit. Setting false restores full alpha only in close-up.
    /// </summary>
    private bool rotating
    {
	    get
	    {
	    return rotatingCamera;
	    }
	    set
	    {
	    rotatingCamera = value;
	    if (value)
            {
		    // In the editor it edits Renderer.material, which is a per-renderer instance, so the
		    // material asset is left alone; on devices it edits sharedMaterial, which changes
		    // every renderer using that material.
		    if (Application.isEditor)
		    {
			    Color col = targetGUI.GetComponent<Renderer>().material.color;
			    col.a = 0.4f;
			    hudManager.setTransparent(true);
			    targetGUI.GetComponent<Renderer>().material.color = col;
			    joystickGUI.GetComponent<Renderer>().material.color = col;
		    }
		    else
		    {
                	    Color col = targetGUI.GetComponent<Renderer>().sharedMaterial.color;
						    col.a = 0.4f;
						    hudManager.setTransparent(true);
						    targetGUI.GetComponent<Renderer>().sharedMaterial.color = col;
                    		    joystickGUI.GetComponent<Renderer>().sharedMaterial.color = col;
		    }
			    if (isSimpleCockpit() && targetting != null){ 
				    targetting.active = false;
			    }
	    }
	    else
	    {
		    // Outside close-up nothing is restored here; FixedUpdate resets the far-view look when
		    // distance next crosses 2.
		    if (movingAirplane.closeUp)
		    {
			    if (Application.isEditor)
			    {
				    Color col = targetGUI.GetComponent<Renderer>().material.color;
				    col.a = 1;
				    hudManager.setTransparent(false);
				    targetGUI.GetComponent<Renderer>().material.color = col;
				    joystickGUI.GetComponent<Renderer>().material.color = col;
			    }
			    else
			    {
                		    Color col = targetGUI.GetComponent<Renderer>().sharedMaterial.color;
						    hudManager.setTransparent(false);
						    col.a = 1;
						    targetGUI.GetComponent<Renderer>().sharedMaterial.color = col;
						    joystickGUI.GetComponent<Renderer>().sharedMaterial.color = col;
			    }
				    // Shown again only in a simple cockpit, outside person view and not on Oculus.
				    if (isSimpleCockpit() && !hudManager.isPersonView() && targetting != null && !InputManager.isOculus){
					    targetting.active = true;
				    }
		    }
	    }
	    }
    }

    /// <summary>
    /// Receives the game-over, win, fire-choice, network and admin messages.
    /// </summary>
    public ExitMenu displayMenu;
    private Transform camTr;
    public Vector3 myOffset;
    /// <summary>
    /// These four fields hold the fog settings saved on entering water, and OnTriggerExit restores
    /// them.
    /// </summary>
    private bool oldFog;
    private float oldDens;
    private Color oldColor;
    private FogMode oldMode;
    public bool underwater;
    public GameObject waterTerrain;
    public float underwaterDens = 0.1f;
    private Color underwaterColor = new Color(0.22f, 0.65f, 0.77f, 0.5f);
    private bool gameStarted;
    /// <summary>
    /// Drag rotation speeds; touch deltas are scaled by 0.07 twice and mouse axes by 0.02.
    /// </summary>
    public float xSpeed = 200.0f;
    public float ySpeed = 200.0f;
    public int yMinLimit = -80;
    public int yMaxLimit = 80;
    /// <summary>
    /// Caps snow emission in FixedUpdate; the near layer may go up to this plus 5.
    /// </summary>
    public int maxsnow = 20;

    // Level of fire or a plane
    public bool airplaneOnFire;
    /// <summary>
    /// Static, so every instance shares it; it limits the chat and brake tap regions to one action
    /// per 0.4 seconds of real time.
    /// </summary>
    private static float nextPress = 0;
    private static float nextPressRate = 0.4f;
    /// <summary>
    /// When false it blocks the chat toggles, bombing and the FireButtonPress path; tank firing in
    /// LateUpdate skips this check.
    /// </summary>
    public bool allowButtonPresses = true;

	    public void OnTriggerEnter(Collider other)
	    {
		    // Acts only while not yet underwater, so a second water trigger cannot overwrite the
		    // saved fog with the underwater values.
		    if(!underwater && other.gameObject.layer == LayerMask.NameToLayer("Water"))
		    {
			    Debug.LogError("onwater trigger enter with:"+other.gameObject + this.name);
			    oldFog = RenderSettings.fog;
			    oldMode = RenderSettings.fogMode;
			    oldDens = RenderSettings.fogDensity;
			    oldColor = RenderSettings.fogColor;
			    RenderSettings.fog = true;
			    RenderSettings.fogMode = FogMode.Exponential;
			    RenderSettings.fogDensity = underwaterDens;
			    RenderSettings.fogColor = underwaterColor;
			    underwater = true;
		    }
	    }
    /// <summary>
    /// Restores fog only if the entry handler ran, so leaving a water collider never applies
    /// unsaved values.
    /// </summary>
    public void OnTriggerExit(Collider other)
    {
	    if(underwater && other.gameObject.layer == LayerMask.NameToLayer("Water")){
		    Debug.LogError("onwater trigger exit with:"+other.gameObject + this.name);
		    RenderSettings.fog = oldFog;
		    RenderSettings.fogMode = oldMode;
		    RenderSettings.fogDensity = oldDens;
			    RenderSettings.fogColor = oldColor;
			    underwater = false;
	    }
    }
    /// <summary>
    /// Registers with the mission manager first and hides the regular camera on Oculus. Global chat
    /// starts visible, so IsGlobalChat returns true until the player switches.
    /// </summary>
    void Awake()
    {
	missionManager.mmanager.SetScreenManagerScript(this);
	    regularCamera.SetActive(!InputManager.isOculus);
	    recordBt.SetActive(false);
	    pauseBt.SetActive(false);
	    flagBt.SetActive(false);
	    privChatBt.SetActive(false);
	    globalChatBt.SetActive(true);
	    SetWeather();
    }
    public void ChangeToPrivateChat()
    {
	    // Ignored while disabled, while the camera is rotating or during the shared fire cooldown.
	    if (!allowButtonPresses || rotating || Time.time <= nextFire)
		    return;
	    nextFire = Time.time + fireRate;

	    privChatBt.SetActive(true);
	    globalChatBt.SetActive(false);
	    warnings.setText("Team Chat Enabled", Color.white, 2);
    }
    public bool IsGlobalChat()
    {
	    return globalChatBt.activeSelf;
    }
    public void ChangeToGlobalChat()
    {
	    if (!allowButtonPresses || rotating || Time.time <= nextFire)
		    return;
	    nextFire = Time.time + fireRate;
	    privChatBt.SetActive(false);
	    globalChatBt.SetActive(true);
	    warnings.setText("World Chat Enabled", Color.white, 2);
    }

    public void recordVideo()
    {
    }
    public void pauseVideo()
    {
    }
    /// <summary>
    /// Acts only while zooming out: it flips distant to negative and takes one step, after which
    /// FixedUpdate keeps shrinking distance until it clamps at 1. With distant 0.3 and deltaTime
    /// 0.02 the first step takes 12.5 to 12.35.
    /// </summary>
    public void MoveCameraNear()
    {
	    if (distant > 0)
	    {
		    distant = distant * (-1); 
		    distance = Mathf.Max(distance + distant * Time.deltaTime * 25, 1);
	    }
    }

    /// <summary>
    /// Acts when zooming in or already in close-up and makes distant positive. From distance 1 the
    /// step gives 1 + 0.3*0.02*25 = 1.15, which re-enters FixedUpdate's zoom range so the camera
    /// pulls back to maxDistance.
    /// </summary>
    public void MoveCameraFar()
    {
	    if (distant < 0 || distance < 2)
	    {
		    distant = Mathf.Abs(distant); 
		    distance = Mathf.Max(distance + distant * Time.deltaTime * 25, 1);
	    }
    }

private void CheckEveryplayButtons()
{
}
    private bool isJoystickPressed()
    {
	    // A null joystick list counts as no finger down.
	    if (Joystick.joysticks != null)
	    {
		    foreach (Joystick joys in Joystick.joysticks)
		    {
			    if (joys.IsFingerDown())
				    return true;
		    }
	    }
	    return false;
    }
    /// <summary>
    /// Drag rotation is never allowed while a joystick is held. Tanks may rotate only outside
    /// close-up, the airplane cockpit and the parachuter view always may, and person view never
    /// may.
    /// </summary>
    private bool isRotatingAllowed()
    {
	    if (isJoystickPressed()){
		    return false;
	    }
	    if (hudManager.isTankView() && distance >= 2)
	    {
		    return true;
	    }
	    else
		    return hudManager.isAirplaneCockpit() || hudManager.isParachuterView();
    }
    public void WalkFromPlane()
    {
	    // Only a PropellerManager rotor lets the player walk out.
	    if (movingAirplane.rotor is PropellerManager)
		    InitFPS();
    }
    public void DropFlag()
    {
	    movingAirplane.DropFlag();
    }
    public void InitFPS()
    {
		    // The joysticks and fire text go to movingAirplane before ChangeMovingCharacter, and
		    // the follow target is read from the new moving character afterwards, so this order is
		    // needed.
		    movingAirplane.leftJoystick = hudManager.personHud.leftJoystick;
		    movingAirplane.rightJoystick = hudManager.personHud.rightJoystick;
		    movingAirplane.fireText = hudManager.personHud.fireText;
		    movingAirplane.ChangeMovingCharacter(CustomHudManager.HudTypeEnum.fpsHud);
		    hudManager.HudType = CustomHudManager.HudTypeEnum.fpsHud;
		    targetting = hudManager.personHud.targetHud;
			        target = movingAirplane.movingCharacter.targetToFollow.transform;
        Debug.Log("setscreen to follow now:" + target.name);
		    // Close-up follows the current distance, then MoveCameraFar makes the camera zoom out.
		    if (distance < 2)
			    hudManager.setCloseUp(true);
		    else
			    hudManager.setCloseUp(false);
	    MoveCameraFar();

    }
    public void EndJumpInitParachuter()
    {
		    // Needs an active object named targetToFollow; GameObject.Find returns null otherwise
		    // and reading transform then throws.
		    target = GameObject.Find("targetToFollow").transform;
		    movingAirplane.leftJoystick = hudManager.personHud.leftJoystick;
		    movingAirplane.fireText = hudManager.personHud.fireText;
		    movingAirplane.ChangeMovingCharacter(CustomHudManager.HudTypeEnum.parachuterHud);
		    hudManager.HudType = CustomHudManager.HudTypeEnum.parachuterHud;
		    targetting = hudManager.personHud.targetHud;
		    if (distance < 2)
			    hudManager.setCloseUp(true);
		    else
			    hudManager.setCloseUp(false);
		    // Unlike the other Init methods this one ends by zooming the camera in.
		    MoveCameraNear();
    }
    public void InitParachuter()
    {
	    // A PropellerManager rotor plays its jump and zooms out; any other rotor goes straight to
	    // the landed parachuter setup.
	    if (movingAirplane.rotor is PropellerManager) {
		    ((PropellerManager)movingAirplane.rotor).Jump ();
		    MoveCameraFar();
	    } else
		    EndJumpInitParachuter();
    }
    public void InitTank()
    {
		    movingAirplane.leftJoystick = hudManager.tankHud.leftJoystick;
		    movingAirplane.rightJoystick = hudManager.tankHud.rightJoystick;
		    // Tanks have no sight overlay, so the close-up and rotation code leaves targetting
		    // alone.
		    targetting = null;
		    movingAirplane.ChangeMovingCharacter(CustomHudManager.HudTypeEnum.tankHud);
		    hudManager.HudType = CustomHudManager.HudTypeEnum.tankHud;
		    if (distance < 2)
			    hudManager.setCloseUp(true);
		    else
			    hudManager.setCloseUp(false);
		    MoveCameraFar();
    }
    public void InitAirplane()
    {
	// On Oculus the existing target is kept rather than searched for again.
	if (!InputManager.isOculus) {
	    // To be nearer the plane
	    target = GameObject.Find ("targetToFollow").transform;
	}
	// Speed text appears only in the airplane setup, and this method sets no close-up state.
	movingAirplane.fireText = hudManager.airplaneHud.fireText;
        movingAirplane.speedText = hudManager.airplaneHud.speedometer;
        movingAirplane.leftJoystick = hudManager.airplaneHud.leftJoystick;
        targetting = hudManager.airplaneHud.targetHud;
		    hudManager.HudType = CustomHudManager.HudTypeEnum.airplaneHud;
    }
    private bool isSimpleCockpit()
    {
	    // True for the simple-cockpit setting and for every person or tank view, which then use
	    // the simple brake button and tap region.
	    if (SmartFoxManager.Instance.simpleCockpit || hudManager.isPersonView() || hudManager.isTankView())
		    return true;
	    return false;
    }
    public void SetWeather()
    {
	    // Rain and snow terrain turn on the water terrain and hand its BreakableRoad children to
	    // NetworkAirplane, inactive ones included because of the true argument.
	    if (SmartFoxManager.terrain == TerrainWeatherType.Rain ||
				    SmartFoxManager.terrain == TerrainWeatherType.Snow)
	    {
		    waterTerrain.SetActive(true);
		    this.movingAirplane.gameObject.GetComponent<NetworkAirplane>().roads = waterTerrain.GetComponentsInChildren<BreakableRoad>(true);
	    }
	    // Rain particles start only with the Basic sky type, and their audio plays only when
	    // effects sound is on.
	    if(SmartFoxManager.weather == WeatherType.Rain && QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.Basic){
		    for(int i = 0; i<weatherParticles.Length ; i++)
                {
                    weatherParticles[i].active = true;
		    if(SmartFoxManager.Instance.listenFX && weatherParticles[i].GetComponent<AudioSource>() != null)
		    {
			    weatherParticles[i].GetComponent<AudioSource>().Play();
		    }
		    weatherParticles[i].GetComponent<ParticleEmitter> ().emit = true;
		    }

	    }
    }
    void Start() {
		    xOffset = Screen.width/480.0f;
		    yOffset = Screen.height/320.0f;

		    warnings = missionManager.warnings;
		    // Camera transform
		    camTr = transform;
		    // Starting below distance 2 begins in close-up with the plane model hidden.
		    if (distance < 2 && airplayer.gameObject.activeSelf) {
		     airplayer.DisplayAirplane (false);
		     movingAirplane.closeUp = true;
} 
    }
    
    public int CalcWidth( float width )
    {
        // The cast truncates toward zero, so fractional pixels are dropped.
        return (int)(width *xOffset);
    }
    public int CalcHeight( float height )
    {
        return (int)(height *yOffset);
    }

    private void transposeTransform(GUITexture change)
    {
	    // Rescales all four parts of the inset from layout coordinates to the current screen.
	    change.pixelInset = new Rect( CalcWidth(change.pixelInset.x),CalcHeight(change.pixelInset.y),CalcWidth(change.pixelInset.width),CalcHeight(change.pixelInset.height) );
    }

    /// <summary>
    /// Set up before the first airplane frame or for a restart. The max speed and slider go to 0
    /// before the engine starts, and crashed, rotation and fire state are cleared.
    /// </summary>
    public void StartGame(){
	    gameStarted = true;
	    InitAirplane();
	    movingAirplane.setMaxSpeed(0);
	    guiSpeed.Value = 0;
	    movingAirplane.StartEngine();
	    crashed = false;
	    rotating = false;
	    airplaneOnFire = false;
	    // Repair debris
	    RepairGunShots ();
	// Reading dualGun back here refreshes fireRate for the current view.
	dualGun = movingAirplane.rotor.dualGun;

	// When zooming out outside tank view it reverses the zoom and leaves distance at 1.7, which is
	// below the close-up threshold of 2. Otherwise it hides a visible plane model and marks
	// close-up.
	if (distant > 0 && !hudManager.isTankView())	    
	{distant = distant * (-1); distance = Mathf.Min(Mathf.Max(distance + distant * Time.deltaTime*50, 1), maxDistance + distant * Time.deltaTime*50);distance = 1.7f;}
	    else if (airplayer.gameObject.activeSelf)
	     {airplayer.DisplayAirplane(false);
		    movingAirplane.closeUp = true;
	     }
    }

    public void RepairGunShots()
    {
	    for (int i = 0; i < gunshots.Count; i++){
		    // DestroyImmediate removes the objects at once rather than at the end of the frame.
		    DestroyImmediate(gunshots[i]);
	    }
	    gunshots.Clear ();
    }

    public void MultiplayerGameOver()
    {
	    // Marks the crash, stops rotation and zooms out before handing the result to the menu.
	    crashed = true;
	    rotating = false;
	    MoveCameraFar();
	    displayMenu.MultiplayerGameOver();
    }
    public void MultiplayerWin()
    {
	    crashed = true;
	    rotating = false;
	    MoveCameraFar();
	    displayMenu.MultiplayerWin();
    }
    public void GameOverSingle(string text)
    {
		// The menu is shown first, then the shared end state is applied.
		displayMenu.GameOver(text);
	DisableMe ();
    }
    /// <summary>
    /// Shared end state: crashed stops most input and Update work, while FixedUpdate keeps running
    /// and carries the zoom-out.
    /// </summary>
    public void DisableMe()
	{
		crashed = true;
		rotating = false;
		MoveCameraFar();
	}
    // Game over
    public void DisableMe(string text) {
	// Clears the fire flag, so the crashed check ends Update early again.
	Debug.LogError ("disableme:" + text);
	    airplaneOnFire = false;
	    displayMenu.Display(text);
	DisableMe ();
    }
    public void MultiplayerAirplaneFire()
    {
	    string message = LanguageScript.Instance.getLanguage("AirplaneOnFire");
	    // Adds a parachute hint when parachuting is disabled.
	    if (!SmartFoxManager.isParachuterEnabled())
	    {
		    message += " (" + LanguageScript.Instance.getLanguage("NeedParachute") +")";
	    }
	    // Offers Retry and Jump with a timeout value of 7.
	    MultiplayerChoice(message, LanguageScript.Instance.getLanguage("Retry"), LanguageScript.Instance.getLanguage("Jump"), 7);
    }
    public void MultiplayerChoice(string message, string left, string right, float timeOut)
    {
	    // Set before DisableMe so that, although crashed is now true, Update and gotBombed still
	    // act while the choice is open.
	    airplaneOnFire = true;
	    MoveCameraFar();
	    airplayer.DisplayAirplane(true);
	    displayMenu.MultiplayerAirplaneFire(message, left, right, timeOut);
	    DisableMe();
    }
    public void MultiplayerKilled()
    {
	Debug.LogError("you are down");
	    // Used by GameOver in multiplayer and by game-overs in person or tank view.
	    displayMenu.Display(LanguageScript.Instance.getLanguage("YouAreDown"));
	DisableMe ();
    }
    public void DisplayAdminMessage(string text)
    {
	    displayMenu.DisplayAdminMessage(text);
    }
    public void DisplayNetwork()
    {
	    displayMenu.DisplayNetwork();
	    // Shows the network screen and ends play with the same end state.
	    DisableMe();
    }
    // Got hit
    public void gotHit(float power) {
	// A hit with no attacker id, name or location.
	gotHit (power, null, null, null);
    }

    public void GameOver()
    {
	    GameOver("Game Over");
    }

    public void GameOver(string text)
    {
	    // Single player shows the given text; multiplayer always shows the down message instead.
	    if (!SmartFoxManager.IsMultiplayer)
            {
		    GameOverSingle(text);
	    } else {
		    MultiplayerKilled();
	    }
    }
    public void gotHit(float power, string id, string playerName, string where) {
            // Hits on a dead vehicle are ignored, so a second hit cannot trigger game over twice.
            if(movingAirplane.isDead()) return;

            movingAirplane.gotHit(power, id, playerName, where);

            if(movingAirplane.isDead()){
                    crashed = true;
                    rotating = false;
		    MoveCameraFar();
                    // When connected, person and tank deaths end the game, but a plane first gets
                    // the Retry or Jump choice. Offline every death ends the game.
                    if(SmartFoxManager.IsConnected()){
			    if (hudManager.isPersonView() || hudManager.isTankView())
				    GameOver();
			    else
                        MultiplayerAirplaneFire();
                   }else{
                        GameOver();
                   }
            }else if (hudManager.isAirplaneCockpit()){
			    // Cracks the cockpit glass unless the player is connected, at a friendly airport
			    // and moving at speed 2 or less.
			    if (!SmartFoxManager.IsConnected() || !movingAirplane.isAtFriendAirport() || movingAirplane.getSpeed() > 2)
			    {
				    // The integer Random.Range excludes its upper bound, so any glassShots entry
				    // can be chosen; the list needs at least one entry.
				    int i = Random.Range (0, glassShots.Length);
                    Vector3 rndPos = glassShots[i].transform.localPosition;
                    // Keeps the template's local y and z and picks x anywhere from -140 to 140.
                    rndPos.x = Random.Range(-140f, 140f);
				    GameObject gunshot = (GameObject)ObjectInstantiator.Instantiate (glassShots [i]);
				    gunshot.transform.parent = hud;
				    gunshot.transform.localPosition = rndPos;
				    gunshot.active = true;
				    gunshots.Add(gunshot);
			    }
			    if (SmartFoxManager.Instance.listenFX)
				    GetComponent<AudioSource>().Play();
		    } else if (hudManager.isTankView() && SmartFoxManager.Instance.listenFX){
				        GetComponent<AudioSource>().Play();
		    }
    }
    public void gotBombed(Vector3 pos, string id) {
            Debug.Log("got bombed by:" + id + " actual values crashed:" + crashed + " fire:" + airplaneOnFire);
            // Ignored after a crash unless the plane is on fire, so a bomb can still end a pending
            // fire choice.
            if(crashed && !airplaneOnFire) return;
            crashed = true;
            airplaneOnFire = false;

            movingAirplane.gotBombed(pos, id);

            GameOver();
    }

    // Update menus after each screen movement
    private void Update () {
	// The camera, menu and chat keys work only with a target, with input unblocked, no on-screen
	// keyboard, a live vehicle and no drag rotation.
	if (target != null && !blockInput() && !SmartFoxManager.displayKeyboard && !movingAirplane.isDead () && !rotating) {
	    // Move the camera around
	    if (InputManager.isCameraPressed()) {
		    CameraSwitch ();
	    } else if(InputManager.isMenuPressed()){
		    GoMenu ();
	    } else if(InputManager.isChatDisplayPressed()){
		    ChatSwitch ();
	    }
	}

        // Skip if airplane is destroyed
        if(crashed && !airplaneOnFire) return;
        // Runs the mission manager's scene load once, on the first frame that gets past the crash
        // check.
        if(!started)
        {
            Debug.Log("loading missions from setscreen");
            missionManager.mmanager.SceneLoaded();
            started = true;
        }
        // The rest of Update runs only for an airplane HUD with a moving character.
        if(movingAirplane.movingCharacter == null) return;
	    if (hudManager.HudType != CustomHudManager.HudTypeEnum.airplaneHud)
		    return;

	    if (!gameStarted)
		    StartGame();
	    // Brake state changes only on the transition between ground and air, which keeps the
	    // button from being toggled every frame. The full cockpit also hides breakGears on
	    // take-off.
	    if (!airplaneOnFire && !InputManager.isOculus && hudManager.isAirplaneCockpit()) {
		    if (movingAirplane.isAirplaneGrounded ()) {
			    if (!brakesEnabled) {
				    // The on-screen brake button is shown only in a simple cockpit without a
				    // hardware joystick.
				    if(!InputManager.usingHardwareJoystick() && isSimpleCockpit())
					    brakeButton.SetActive(true );
				    brakesEnabled = true;
			    }
		    } else {
			    if (brakesEnabled) {
				    if(isSimpleCockpit())
					    brakeButton.SetActive(false );
				    else
					    breakGears.active = false;
				    brakesEnabled = false;
			    }
		    }
	    }
    }

    // Clamps the angles
    private static float ClampAngle(float angle, float min, float max) {
        // Wraps only once, so -400 becomes -40 before the clamp.
        if (angle < -360) angle += 360;
        if (angle > 360) angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }

    // Set plane speed
    private void SetSpeed() {
        movingAirplane.setMaxSpeed(guiSpeed.Value);
    }

    // Move the camera
    public void CameraSwitch() {
            // Steps in the old direction, flips it, then steps back, so distance barely changes
            // but the zoom reverses. With distance 12.5, distant 0.3 and deltaTime 0.02 it goes
            // 12.8 then 12.5; at distance 1 and distant -0.3 the first step clamps at 1 and the
            // second gives 1.3.
            distance = Mathf.Min(Mathf.Max(distance + distant * Time.deltaTime*50, 1), maxDistance);
            distant = distant * (-1);
            distance = Mathf.Min(Mathf.Max(distance + distant * Time.deltaTime*50, 1), maxDistance);
    }

    // Show the exit menu
    public void GoMenu() {
	    displayMenu.DisplayExit ();
    }

    // Chat switch
    private void ChatSwitch() {
            // Chat toggling happens only in multiplayer.
            if(SmartFoxManager.IsMultiplayer){
                    ChatWindow.Instance().ChatSwitch();
       }
    }

    /// <summary>
    /// Works only while grounded because of brakesEnabled. setBrake returns the pressed state,
    /// which the full cockpit shows with breakGears and the simple one by tinting brakeText.
    /// </summary>
    private void SetBrakes () {
	    if(!brakesEnabled)
		    return;
	    bool pressed = movingAirplane.setBrake();
	    if(!isSimpleCockpit())
		    breakGears.active = pressed ;
	    else
                    brakeText.SetColor(pressed? myred: Color.white );

    }

    // Update called in a fixed time
    private void FixedUpdate() {
	    CheckEveryplayButtons();
	    if(movingAirplane.movingCharacter == null) return;

	    if (hudManager.isAirplaneCockpit ()) {
	    // Input values at or below -2 leave the slider alone; all others move it by value times
	    // deltaTime before the slider sets max speed.
	    float horizontal = InputManager.Instance.getSpeed();
	    if (horizontal > -2) {
		    guiSpeed.Value += horizontal * Time.deltaTime;
	    }
		    movingAirplane.setMaxSpeed (guiSpeed.Value);}

	    if(SmartFoxManager.weather == WeatherType.Snow && QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.Basic){
		    // The far snow layer scales with speed: at speed 160 it gives 160/80*25 = 50, clamped
		    // to 25 with maxsnow 20.
		    int snowPcl = Mathf.Clamp((int) ((movingAirplane.getSpeed() / 80) * 25), 1, maxsnow +5);
                    snowParticles[1].active = true;
		    snowParticles[1].GetComponent<ParticleEmitter> ().minEmission = snowPcl;
		    snowParticles[1].GetComponent<ParticleEmitter> ().maxEmission = snowPcl;

		    // The near layer is clamped between 5 and maxsnow, whichever order they come in, and
		    // shows only below speed 70. At speed 100 it gives 40, clamped to 20.
		    int snowPc = Mathf.Clamp((int) ((movingAirplane.getSpeed() / 50) * 20),  Mathf.Min(maxsnow,5), Mathf.Max(5,maxsnow));
		    snowParticles[0].active = movingAirplane.getSpeed() < 70 ? true : false;
		    snowParticles[0].GetComponent<ParticleEmitter> ().minEmission = snowPc;
		    snowParticles[0].GetComponent<ParticleEmitter> ().maxEmission = snowPc;
          }else if(SmartFoxManager.weather == WeatherType.Rain && QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.Basic){
		    // Rain emission scales the same way with speed, clamped to 20 through 100.
		    int snowPc = Mathf.Clamp((int) ((movingAirplane.getSpeed() / 50) * 20), 20, 100);
		    weatherParticles[0].GetComponent<ParticleEmitter> ().minEmission = snowPc;
		    weatherParticles[0].GetComponent<ParticleEmitter> ().maxEmission = snowPc;

	    }
	    // The follow camera pauses while the player drags it.
	    if (!rotating)
	    {
		    if (distance < 2)
		    {
			    // In close-up the camera snaps onto the target and is parented to it once, after
			    // which it moves with the target.
			    if (camTr.parent != target)
			    {
				    camTr.position = target.position;
				    camTr.rotation = target.rotation;
				    camTr.parent = target;
			    }
			    if (hudManager.isTankView() && aimingTarget != null)
			    {
				    camTr.LookAt(aimingTarget);
			    }

		    }	
		    else
		    {
			    // Outside close-up the camera is parented next to the vehicle, under its parent,
			    // so it no longer inherits the target's motion.
			    if (camTr.parent != movingAirplane.transform)
				    camTr.parent = movingAirplane.transform.parent;
		    // Calculate the current rotation angles
		    Vector3 angles = target.eulerAngles;
		    float wantedRotationAngle = angles.y;
		    // Height and yaw move toward the target's values at rates set by the damping fields
		    // times deltaTime, while pitch and roll are always zero.
		    float wantedHeight = target.position.y + height;

		    // Damp the rotation around y-axis
		    float rotationAngle = Mathf.LerpAngle(camTr.eulerAngles.y, wantedRotationAngle, rotationDamping * Time.deltaTime);
		    float myHeight = Mathf.Lerp(camTr.position.y, wantedHeight, heightDamping * Time.deltaTime);

		    // Convert the angle into a rotation
		    Quaternion currentRotation = Quaternion.Euler(0, rotationAngle, 0);

		    // Set the position of the camera on the x-z plane to:
		    // distance meters behind the target
		    Vector3 newCamPosition = target.position - (currentRotation * Vector3.forward * distance);
		    newCamPosition.y = myHeight;
		    camTr.position = newCamPosition;

		    // Always look at the target
		    camTr.LookAt(target);
		    }
		    // Crossing distance 2 swaps the view once, because airplayer.display acts as a latch:
		    // close-up hides the plane and shows the HUD fully, and far view does the opposite.
		    if (distance > 1 && distance < maxDistance)
		    {
			    // Focus on the close-up if condition is met
			    if (distance < 2)
			    {
				    if (airplayer.display)
				    {
					    if (!InputManager.isOculus) {
						    if (Application.isEditor)
						    {
							    Color col = targetGUI.GetComponent<Renderer>().material.color;
							    col.a = 1;
							    hudManager.setTransparent(false);
							    targetGUI.GetComponent<Renderer>().material.color = col;
							    joystickGUI.GetComponent<Renderer>().material.color = col;
						    }
						    else
						    {
                        					    Color col = targetGUI.GetComponent<Renderer>().sharedMaterial.color;
									    hudManager.setTransparent(false);
									    col.a = 1;
									    targetGUI.GetComponent<Renderer>().sharedMaterial.color = col;
									    joystickGUI.GetComponent<Renderer>().sharedMaterial.color = col;
						    }
						    if (targetting != null){ 
							    // Tanks never get the sight overlay toggled here.
							    if (isSimpleCockpit() || hudManager.isPersonView())
							    {
								    if (!hudManager.isTankView())
									    targetting.active = true;
							    }
						    }
					    }
					    // The HUD, the plane model and movingAirplane.closeUp are changed together
					    // so they stay in step.
					    hudManager.setCloseUp(true);
					    airplayer.DisplayAirplane(false);
					    movingAirplane.closeUp = true;
				    }
			    }
			    else
			    {
				    if (!airplayer.display)
				    {
					    if (!InputManager.isOculus) {
						    if (Application.isEditor)
						    {
							    Color col = targetGUI.GetComponent<Renderer>().material.color;
							    col.a = 0.4f;
							    hudManager.setTransparent(true);
							    targetGUI.GetComponent<Renderer>().material.color = col;
							    joystickGUI.GetComponent<Renderer>().material.color = col;
						    }
						    else
						    {
							    Color col = targetGUI.GetComponent<Renderer>().sharedMaterial.color;
							    col.a = 0.4f;
							    hudManager.setTransparent(true);
							    targetGUI.GetComponent<Renderer>().sharedMaterial.color = col;
							    joystickGUI.GetComponent<Renderer>().sharedMaterial.color = col;
						    }

						    if (targetting != null){ 
							    if (isSimpleCockpit() || hudManager.isPersonView())
							    {
								    if (!hudManager.isTankView())
									    targetting.active = false;
							    }
						    }
					    }
					    hudManager.setCloseUp(false);
					    airplayer.DisplayAirplane(true);
					    movingAirplane.closeUp = false;

				    }
			    }
			    // Camera zoom enhancer that makes it possible to see in all directions during close-up
			    distance = Mathf.Min(Mathf.Max(distance + distant * Time.deltaTime*50, 1), maxDistance);
		    }
	    }
    }

    private bool blockInput()
    {
	    // Input is blocked only after a crash in the airplane HUD; person and tank views keep
	    // input after a crash.
	    return (crashed && hudManager.HudType == CustomHudManager.HudTypeEnum.airplaneHud);
    }

    // LateUpdate is a monobehavior phase called after all the Update calls are done
    private void LateUpdate()
    {
        if(target == null || movingAirplane.movingCharacter == null) return;

        if (target != null)
        {
            // The light follows the target every frame, even when input is blocked.
            lightSource.position = target.position + myOffset;
        }

        // Disable movement if crashed
        if(blockInput()) return;

        // Avoid GUI operation when playing the keyboard
        if(SmartFoxManager.displayKeyboard || movingAirplane.isDead()) return;

        // Drag with fire
        if (movingAirplane.isFireAllowed()) {
            // Tank firing bypasses FireButtonPress, so it has no ammo warning, bullet line,
            // allowButtonPresses check or rotation check.
            if (hudManager.isTankView()) {
                if (InputManager.isFirePressed() && Time.time > nextFire) {
                    nextFire = Time.time + fireRate;
                    firePressed = true;
                    movingAirplane.fireBullet();
                }

            } else if (InputManager.isFirePressed() && Time.time > nextFire) {
			    FireButtonPress();
            }
        }

	// nextBomb advances even when no bombs are left, so the out-of-bombs warning shows at most
	// once per bombRate.
	if(hudManager.isAirplaneCockpit() && InputManager.IsBombPressed() && Time.time > nextBomb) {
	    nextBomb = Time.time + bombRate;
	    BombButtonPress();
	}

        // Becomes true when any touch exists this frame, and then the mouse handling below is
        // skipped.
        bool virtualJoystick = false;

        if (InputManager.Instance.supportsTouchScreen())
        {
            foreach (Touch touch in Input.touches)
            {
                virtualJoystick = true;

                if (!rotating && touch.phase == TouchPhase.Began)
                {
                    // Screen regions are given in 480 by 320 layout coordinates. The rotation zone
                    // spans y 105 to 270 (125 to 270 for tanks) and x 50 to 430, and the chat
                    // corner lies below y 40 and left of x 30. The brake zone depends on the
                    // cockpit type.
                    if (!rotating && (touch.position.y > CalcHeight(105) && !hudManager.isTankView() || touch.position.y > CalcHeight(125) && hudManager.isTankView())
							 && touch.position.y < CalcHeight(270) && touch.position.x > CalcWidth(50) &&
							 touch.position.x < CalcWidth(430) && isRotatingAllowed()){
						    rotating = true;

						    continue;

                    }
					else if(touch.position.y < CalcHeight(40) && touch.position.x < CalcWidth(30))

					{
						if(Time.realtimeSinceStartup > nextPress){
							ChatSwitch ();
							nextPress = Time.realtimeSinceStartup + nextPressRate;
						}

						continue;
					}
						else if(!isSimpleCockpit() && touch.position.y < CalcHeight(98) && touch.position.y > CalcHeight(60) &&
							    touch.position.x > CalcWidth(130) && touch.position.x < CalcWidth(180)){
							    if(Time.realtimeSinceStartup > nextPress){
								    SetBrakes();
								    nextPress = Time.realtimeSinceStartup + nextPressRate;
							    }
						    continue;
					    }
						else if(isSimpleCockpit() && touch.position.y < CalcHeight(150) && touch.position.y > CalcHeight(125) &&
								touch.position.x > CalcWidth(1) && touch.position.x < CalcWidth(100)){
							    if(Time.realtimeSinceStartup > nextPress){
								    SetBrakes();
								    nextPress = Time.realtimeSinceStartup + nextPressRate;
							    }
						    continue;
					    }
                } else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) {
					if (rotating)
					{
						// Pitches with vertical drag and yaws against horizontal drag.
						camTr.Rotate(touch.deltaPosition.y*0.07f * ySpeed * 0.07f, -touch.deltaPosition.x * 0.07f * xSpeed * 0.07f, 0);
						// Close-up orbits in place; otherwise the camera is placed distance units
						// behind its new facing.
						if(movingAirplane.closeUp){
							camTr.position = target.position;
							continue;
						} else{
							camTr.position = target.position - (camTr.rotation * Vector3.forward * distance);
						}

					}
                } else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
				    if (!rotating)
				    {
					    if (firePressed)
					    {
						    firePressed= false;
					    }
					    if (bombPressed)
					    {
						    bombPressed = false;
					    }

				    } else
				    {
					    // Ending a drag stops rotation, and in close-up the camera snaps back to
					    // the target's pose.
					    rotating = false;
						    if(distance < 2)
						    {
							    camTr.position = target.position;
							    camTr.rotation = target.rotation;
						    }
				    }
                }
            }
		    if(hudManager.isTankView())
		    {
			    // Only touch devices drive the tank throttle, from the left joystick's y, where a
			    // negative value means reverse.
			    float throttle = hudManager.tankHud.leftJoystick.position.y;
			    movingAirplane.setMaxSpeed(throttle);
			    movingAirplane.setReverse(throttle < 0);
		    }
        }
        if(InputManager.isBrakePressed())
        {
            SetBrakes();
        }
	    if (!virtualJoystick) {
		// The mouse path repeats the touch regions without the nextPress limit, since
		// GetMouseButtonDown fires once per click.
		if (Input.GetMouseButton(0) && rotating) {
				camTr.Rotate(Input.GetAxis("Mouse Y") * ySpeed * 0.02f, -Input.GetAxis("Mouse X") * xSpeed * 0.02f, 0);
				if(movingAirplane.closeUp){
					camTr.position = target.position;
				} else{
					camTr.position = target.position - (camTr.rotation * Vector3.forward * distance);
				}
            }
			if(!rotating && Input.GetMouseButtonDown(0))
			{
				if (!rotating && (Input.mousePosition.y > CalcHeight(105) && !hudManager.isTankView() || Input.mousePosition.y > CalcHeight(125) && hudManager.isTankView())
						&& Input.mousePosition.y < CalcHeight(270) && Input.mousePosition.x > CalcWidth(50) &&
						Input.mousePosition.x < CalcWidth(430) && isRotatingAllowed()){
					rotating = true;
				}
				else if(Input.mousePosition.y < CalcHeight(40) && Input.mousePosition.x < CalcWidth(30))

				{
					ChatSwitch ();
				}
				else if(!isSimpleCockpit() && Input.mousePosition.y < CalcHeight(98) && Input.mousePosition.y > CalcHeight(60) &&
						Input.mousePosition.x > CalcWidth(130) && Input.mousePosition.x < CalcWidth(180)){
					SetBrakes();
				}
				else if(isSimpleCockpit() && Input.mousePosition.y < CalcHeight(150) && Input.mousePosition.y > CalcHeight(125) &&
						Input.mousePosition.x > CalcWidth(1) && Input.mousePosition.x < CalcWidth(100)){
					SetBrakes();
				}
			}
		    else if (Input.GetMouseButtonUp(0))
		    {
			    if (!rotating)
			    {
					    if (firePressed)
					    {
						    firePressed = false;
					    }
					    if (bombPressed)
					    {
						    bombPressed = false;
					    }
			    } else
			    {
				    rotating = false;
				    if(distance < 2)
				    {
					    camTr.position = target.position;
					    camTr.rotation = target.rotation;
				    }
			    }
		    }
        }
    }

	    private string reactCollision(RaycastHit hit, GameObject obj, Rigidbody rigid)
    {
	    SmartFoxManager.Log("selected with:"+obj.name );
	    Colisionable colisionable = null;
	    // For plane parts named wing, chasis, canope or preParachuter, the Colisionable is looked
	    // up on the rigidbody's object; for anything else it is looked up on the hit object.
	    if (obj.name.StartsWith("wing") || obj.name == "chasis" || obj.name == "canope" || obj.name.StartsWith("preParachuter"))
	    {
		    colisionable = (Colisionable) rigid.gameObject.GetComponent(typeof(Colisionable));
		    if (colisionable != null)
			    return colisionable.getName();
	    } else
		    colisionable = (Colisionable) obj.GetComponent(typeof(Colisionable));
	    if (colisionable != null)
	    {
		    SmartFoxManager.Log("react collision:"+colisionable.getName());
		    return colisionable.getName();
	    }
	    // Returns null when no Colisionable is found.
	    return null;
    }

    public void BombButtonPress () {
            if(!allowButtonPresses) return;
            Debug.Log("bomb pressed");
            // Drop bombs out of the plane
            if (movingAirplane.numberOfBombs > 0){
                bombPressed = true;
                movingAirplane.dropBomb();
            }
            else if(SmartFoxManager.zepBegins == - 1 || !SmartFoxManager.IsMultiplayer)
                warnings.setText (LanguageScript.Instance.getLanguage("OutOfBombs"), Color.red, 2);
            else
                warnings.setText (LanguageScript.Instance.getLanguage("NoBombsWithZep"), Color.red, 2);
    }

    public void FireButtonPress () {
            // Fire
            if(!movingAirplane.isFireAllowed() && movingAirplane.numberOfFires <= 0){
                if (Time.time > nextFire && !(movingAirplane.movingCharacter is MovingCharacterTank))
                        warnings.setText (LanguageScript.Instance.getLanguage("OutOfAmmo"), Color.red, 2);
                return;
            }
            if(allowButtonPresses && !rotating && Time.time > nextFire && movingAirplane.isFireAllowed()) {

                nextFire = Time.time + fireRate;
                firePressed = true;
                // Bullet(s)
                if (movingAirplane.closeUp && movingAirplane.numberOfFires > 0) {
                    if(!dualGun || shotNumber % 2 == 0)
                        bulletLine.DrawBulletLine();
                    else
                        bulletLine2.DrawBulletLine();
                    shotNumber++;
                }
                movingAirplane.fireBullet();
            }
    }
}
