/*
 * Gives the player's airplane 12 bombs and adds s1 to its distance objects. Each frame it looks
 * for the enemy airport's HangarStatus until it is found. When that airport reports it is
 * destroyed, it completes the mission and unlocks the achievement once.
 */
using UnityEngine;

public class M3Script : MonoBehaviour {

	private WarningMessages warnings;
	private MissionManager missionManager;
	public HangarStatus hangars;

	public SeekSteer s1;		
    // Use this for initialization
    void Start () {
        
		// Set Number Of Bombs
		missionManager = (MissionManager) GameObject.Find("MissionManager").GetComponent(typeof(MissionManager));
        warnings = missionManager.warnings;
        
        MovingAirplane myAirplane = (MovingAirplane) GameObject.Find("airplane").GetComponent(typeof(MovingAirplane));
        // Both the starting and the current bomb counts are set, so the airplane begins with a
        // full load of 12.
        myAirplane.initNumberOfBombs = 12;
        myAirplane.numberOfBombs = 12;
        
        myAirplane.AddDistanceObject(s1.gameObject);
	}
	/// <summary>
	/// Guards against calling MissionAccomplished and unlocking the achievement on every frame
	/// after the win.
	/// </summary>
	private bool missionAccomplished;
	void Update ()
	{
		if (missionAccomplished) return;
		
		// Retried every frame until the key appears, so it does not matter whether the enemy
		// airport is registered before or after Start.
		if (hangars == null && BaseSceneManager.Instance.objectList.ContainsKey("airportenemy"))
		{
			hangars = BaseSceneManager.Instance.objectList["airportenemy"].GetComponent<HangarStatus>();
		}
		
		// ensure mission is accomplished after all hangars have been destroyed
		if (hangars != null && hangars.IsAirportDestroyed())
		{
			missionAccomplished = true;
			Debug.LogError("mission completed");
			missionManager.MissionAccomplished();
			GameManager.Instance().unlockAchievement(Achievements.MISSION3, "Mission 3 Completed", -1);		
		}
	}
}
