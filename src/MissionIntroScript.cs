/*
 * Drives the mission-selection menu. It tracks how many missions are unlocked, loads their
 * screenshots from the game manager's cache, and opens the menu panel for the chosen mission.
 * LoadList records the unlocked count and shows the list. LoadMission shows a mission's panel and
 * blocks further picks until AddButton runs three seconds later. LoadScene passes the mission to
 * MissionManager and remembers the following one for LoadNextTempMission.
 */
using UnityEngine;

public class MissionIntroScript : MonoBehaviour {
	public GUIFly[] other;
	public GUISkin myskin,bakskin;
	
	public GUIText loading;
	private int maxTabIndexValue = 2;
	private int tabIndexValue = 1;
	public int numberOfMissions=7;
	private int tempmission;
	
	public MissionManager missionManager;
	Texture[] missionTextures,missionLargeTextures;

	int maxMission;
	bool loadList;
	int tabIndex {
		get {
			return mod(tabIndexValue, maxTabIndex);			
		} set {
			tabIndexValue = mod(value, maxTabIndex);
		}
	}
	
	/// <summary>
	/// Gives a result in 0..m-1 even for negative x: mod(-1,2) gets -1 from the remainder and
	/// returns 1. This lets tab navigation wrap backwards.
	/// </summary>
	int mod(int x,int m) {
	    int r = x%m;
	    return r<0 ? r+m : r;
	}
	int maxTabIndex{
		get{
			return maxTabIndexValue;
		}set{
			// Reassigning tabIndex to itself rewraps the stored index into the new range.
			if(maxTabIndexValue!=value){
				maxTabIndexValue=value;
				tabIndex=tabIndex;
			}
		}
	}
	/// <summary>
	/// Scales a size laid out for 480 wide to 1024 wide. The height version maps 320 to 768, so
	/// CalcHeight(10) gives 24 pixels of padding.
	/// </summary>
	float CalcWidth(float width){
		return width*1024/480;
	}
	float CalcHeight(float height){
		return height*768/320;
	}
	void Awake () {
		useGUILayout=false;
		boxstyle=new GUIStyle();
		boxstyle.wordWrap=true;
		boxstyle.font=myskin.box.font;
		boxstyle.fontSize=myskin.box.fontSize;
		boxstyle.fontStyle=myskin.box.fontStyle;
		boxstyle.padding=new RectOffset((int)CalcHeight(10),(int)CalcHeight(10),(int)CalcHeight(10),(int)CalcHeight(10));
		// Both arrays get one slot more than the mission count, because the extra slot holds the
		// screenshot shown past the last mission.
		missionTextures=new Texture[numberOfMissions+1];
		missionLargeTextures=new Texture[numberOfMissions+1];
	}
	Texture2D LoadMissionScreenFromCache(int number){
		return LoadMissionScreenFromCache(number,false);
	}
	Texture2D LoadMissionScreenFromCache(int number,bool big){
		// Large screenshots for mission 7 or higher all use the mission 7 image.
		if(number>=7 && big){
			return (Texture2D)GameManager.Instance().LoadFromCache("missionScreens/m7screenshot"+(big?"Big":string.Empty));
		}
		return (Texture2D)GameManager.Instance().LoadFromCache("missionScreens/m"+number+"screenshot"+(big?"Big":string.Empty));
	}
	void OnEnable () {
		tabIndex=maxTabIndex-1;
		loadingMission=false;
		// Fills slot i with mission i+1's small screenshot, for unlocked missions only. With 7
		// missions and maxMission 8, slots 0..6 get m1..m7 and the extra check below puts m7 in
		// slot 7.
		for(int i=0;i<numberOfMissions && i<maxMission;i++){
			missionTextures[i]=LoadMissionScreenFromCache(i+1);
		}
		if(maxMission==numberOfMissions+1){
			missionTextures[numberOfMissions]=LoadMissionScreenFromCache(numberOfMissions);
		}
	}
	Texture2D prev;
	public Texture getMissionTexture(int index){
		// An index past the extra slot is clamped to that slot, which shows the last mission's
		// large screenshot.
		if(index>=numberOfMissions+1){
			missionLargeTextures[numberOfMissions]=LoadMissionScreenFromCache(numberOfMissions,true);
			return missionLargeTextures[numberOfMissions];
		}
		
		// Index 7 with seven missions asks for mission 8's large image, and the rule above
		// resolves that to mission 7.
		missionLargeTextures[index]=LoadMissionScreenFromCache(index+1,true);
		
		return missionLargeTextures[index];
	}
	
	
	public void LoadList(int maxmission){
		maxMission=maxmission;
		loadList=true;
		GameManager.Instance().mainMenu.panel.BringIn("MissionList");
	}
	bool loadingMission;
	public void LoadMission(int missionNumber) {
		Debug.LogError("loadMission:"+missionNumber+" loadingMission:"+loadingMission);
		// Repeated picks are ignored until AddButton clears this flag.
		if(loadingMission)return;
		loadingMission=true;
		loadList=false;
		loading.enabled=false;
		mission=missionNumber;
		switch(missionNumber){
			case 1:
				GameManager.Instance().mainMenu.panel.BringIn("Mission1");
			break;
			case 2:
				GameManager.Instance().mainMenu.panel.BringIn("Mission2");
			break;
			case 3:
				GameManager.Instance().mainMenu.panel.BringIn("Mission3");
			break;
			case 4:
				GameManager.Instance().mainMenu.panel.BringIn("Mission4");
			break;
			case 5:
				GameManager.Instance().mainMenu.panel.BringIn("Mission5");
			break;
			case 6:
				GameManager.Instance().mainMenu.panel.BringIn("Mission6");
				Invoke("AddButton",3);
			break;
			case 7:
				GameManager.Instance().mainMenu.panel.BringIn("Mission7");
			break;
			case 8:				
				GameManager.Instance().mainMenu.panel.BringIn("Mission8");
			break;
			default:
				GameManager.Instance().mainMenu.panel.BringIn("Menu");		
			break;
		}
		
		Invoke("AddButton",3);
	}
	public void AddButton(){
		loadingMission=false;
		hideButton=false;
	}
	bool hideButton=true;
	int mission=1;
	
	public void LoadSceneNumber(int number){
		mission=number;
		LoadScene();
	}
	public void LoadScene() {
		GameManager.Instance().StopMusic();
		// Remembered so that LoadNextTempMission can open the following mission's panel after this
		// scene.
		tempmission=mission+1;
		missionManager.LoadNext(mission);
	}
	public void LoadNextTempMission() {
		loading.enabled=false;
		// Reactivated first, so the panel logic runs on an active object.
		gameObject.SetActive(true);
		LoadMission(tempmission);
	}
	GUIStyle boxstyle=new GUIStyle();
	void OnDisable () {
		for(int i=0;i<missionTextures.Length;i++){
				// Drops this script's references to the loaded screenshots.
				missionTextures[i]=null;
				missionLargeTextures[i]=null;
		}
	}
	public void DisplayMainMenu() {
		missionManager.DisplayMainMenu();
	}
}
