/*
 * Completes the landing mission once the player's airplane is at the enemy airport and has slowed
 * down. While the speed is above 2 it shows a brake warning, at most once per arrival.
 */
using UnityEngine;

public class M2Script : MonoBehaviour {

	public MovingAirplane movingAirplane;
	private WarningMessages warnings;
	private MissionManager missionManager;
	
    // Use this for initialization
    void Start () {
	    missionManager = (MissionManager) GameObject.Find("MissionManager").GetComponent(typeof(MissionManager));
        warnings = missionManager.warnings;
		movingAirplane = (MovingAirplane) GameObject.Find("airplane").GetComponent(typeof(MovingAirplane));
	}
	/// <summary>
	/// Cleared whenever the airplane leaves the airport, so the brake warning can show again on the
	/// next approach.
	/// </summary>
	bool displayed;
	bool accomplished;
	// Update is called once per frame
	void Update () {
		if (movingAirplane.isAtEnemyAirport())
		{
			// A speed of exactly 2 counts as slow enough to finish.
			if (movingAirplane.getSpeed() > 2)
			{			
				if (!displayed)
				{
					displayed = true;
					warnings.setText(LanguageScript.Instance.getLanguage("HitBrakes"), Color.red, 2);	
				}
			} else if (!accomplished) {
				// mission is accomplished, once
				accomplished = true;
				missionManager.MissionAccomplished();
				GameManager.Instance().unlockAchievement(Achievements.MISSION2, "Mission 2 Completed", -1);
			}
		} else {
			displayed = false;
		}
	}
}
