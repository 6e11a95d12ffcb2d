using UnityEngine;

/// <summary>
/// Scene flow of missions and matches: loads a mission or the match into the game scene, shows
/// the banners and warnings, and handles winning, losing, retrying, timing out and going back to
/// the menu.
/// </summary>
public class MissionManager : MonoBehaviour
{
	public WarningMessages warnings;
	public CenteredText centeredText;
	public GameObject missionIntro;
	public GUIText loadingText;

	private int missionNumber;
	private GameObject currentContent;
	private SetScreen screenManager;

	public void MainMenuLoaded()
	{
		missionIntro.SetActive(false);
		loadingText.enabled = false;
		GameManager.Instance().PlayMusic();
	}

	/// <summary>
	/// Mission n: the player first picks the plane to fly it with.
	/// </summary>
	public void LoadNext(int mission)
	{
		missionNumber = mission;
		GameManager.Instance().LoadAirplaneSelectionSinglePlayer();
	}

	/// <summary>
	/// The first friendly plane, or the captured Albatros of the hangar.
	/// </summary>
	public void LoadSinglePlayerMissionWithSelectedPlane(bool friendPlane)
	{
		SmartFoxManager.airplaneIndex = friendPlane ? (AirplaneType)0 : AirplaneType.AlbatrosD3;
		LoadContent("missions/mission" + missionNumber);
	}

	public void Multiplayer()
	{
		missionNumber = 0;
		LoadContent("missions/multiplayer");
	}

	private void LoadContent(string resource)
	{
		CleanUp();
		GameManager.Instance().DestroyMenus();
		missionIntro.SetActive(true);
		loadingText.enabled = true;
		currentContent = (GameObject)Instantiate(GameManager.Instance().LoadFromCache(resource));
	}

	public void SetScreenManagerScript(SetScreen screen)
	{
		screenManager = screen;
	}

	public void SceneLoaded()
	{
		missionIntro.SetActive(false);
		loadingText.enabled = false;
	}

	/// <summary>
	/// Unlocks the next mission and returns to the mission list.
	/// </summary>
	public void MissionAccomplished()
	{
		if (missionNumber >= SmartFoxManager.Instance.maxMission)
		{
			SmartFoxManager.Instance.maxMission = missionNumber + 1;
		}
		warnings.setText(LanguageScript.Instance.getLanguage("YouWin"), Color.white, 3);
		Invoke("DisplayMainMenu", 3);
	}

	public void TimeOut()
	{
		screenManager.GameOverSingle(LanguageScript.Instance.getLanguage("YouLose"));
	}

	public void Retry()
	{
		LoadContent("missions/mission" + missionNumber);
	}

	public void MultiplayerWin()
	{
		screenManager.MultiplayerWin();
	}

	public void MultiplayerGameOver()
	{
		screenManager.MultiplayerGameOver();
	}

	public void OnConnectionLost()
	{
		if (screenManager != null) screenManager.DisplayNetwork();
	}

	public void DisplayMainMenu()
	{
		GameManager.Instance().DisplayMainMenu();
	}

	public void CleanUp()
	{
		CancelInvoke("DisplayMainMenu");
		if (currentContent != null)
		{
			DestroyImmediate(currentContent);
			currentContent = null;
		}
		screenManager = null;
	}

	public void ResetMissionNumber()
	{
		missionNumber = 0;
	}
}
