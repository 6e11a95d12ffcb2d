using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The registry of a mission's or match's named objects, and its end: won, lost or crashed.
/// </summary>
public class BaseSceneManager : MonoBehaviour
{
	public static BaseSceneManager Instance;

	public Dictionary<string, GameObject> objectList = new Dictionary<string, GameObject>();
	// The objects registered under their names when the scene starts.
	public GameObject[] namedObjects = new GameObject[0];

	private MissionManager missionManager;

	public MissionManager mmanager
	{
		get
		{
			if (missionManager == null)
			{
				missionManager = GameObject.Find("MissionManager").GetComponent<MissionManager>();
			}
			return missionManager;
		}
	}

	public WarningMessages warnings { get { return mmanager.warnings; } }

	void Awake()
	{
		Instance = this;
		foreach (GameObject go in namedObjects)
		{
			objectList[go.name] = go;
		}
	}

	public void MissionAccomplished()
	{
		mmanager.MissionAccomplished();
	}

	public void GameOver()
	{
		GameManager.Instance().getSetScreen().GameOver(LanguageScript.Instance.getLanguage("BaseDestroyed"));
	}

	public void Crashed()
	{
		GameManager.Instance().getSetScreen().GameOver(LanguageScript.Instance.getLanguage("Crashed"));
	}
}
