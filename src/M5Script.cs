/*
 * Combines attack and defence. Start gives the airplane 12 bombs and adds s3 and s4 to its
 * distance objects. Update waits for the home airport's HangarStatus, then moves s1 and s2
 * randomly, gives both the hangar waypoints and hides s2 until s1 crashes. The player wins when s1
 * and s2 have crashed and the enemy airport is destroyed. The player loses when the home airport
 * is destroyed, and displayed then stops all later checks.
 */
using UnityEngine;

public class M5Script : MonoBehaviour {

	private WarningMessages warnings;
	private BaseSceneManager missionManager;
	
	public SeekSteer s1;	
	public SeekSteer s2;

	public SeekSteer s3;	
	public SeekSteer s4;
	
	public HangarStatus myHangars = null;
	public HangarStatus hangars = null;

	// used at the end of game
    private bool displayed;
    private bool loaded;   
	/// <summary>
	/// Last non-zero under-attack count that was warned about; a count of 0 leaves it unchanged.
	/// </summary>
	private int underAttack;
	
    // Use this for initialization
    void Start () {
	    missionManager = BaseSceneManager.Instance;
        warnings = missionManager.warnings;
        
        MovingAirplane myAirplane = (MovingAirplane) GameObject.Find("airplane").GetComponent(typeof(MovingAirplane));
        myAirplane.initNumberOfBombs = 12;
        myAirplane.numberOfBombs = 12;
        
        myAirplane.AddDistanceObject(s3.gameObject);
        myAirplane.AddDistanceObject(s4.gameObject);
	}
	// Update is called once per frame
	void Update () {

		// Looked up again on every frame until found, apart from the setup that follows.
		if (hangars == null && BaseSceneManager.Instance.objectList.ContainsKey("airportenemy"))
		{
			hangars = BaseSceneManager.Instance.objectList["airportenemy"].GetComponent<HangarStatus>();
		}

		if (!loaded)
		{
			if (missionManager.objectList.ContainsKey("airport"))
			{
				myHangars = BaseSceneManager.Instance.objectList["airport"].GetComponent<HangarStatus>();
				if (myHangars == null)
				{
					// Without a HangarStatus on the airport, loaded stays false and setup is
					// retried next frame.
					return;
				}
				loaded = true;
				
				s1.GetComponent<Rigidbody>().position = new Vector3(s1.GetComponent<Rigidbody>().position.x + Random.Range(-1000f, 1000f), s1.GetComponent<Rigidbody>().position.y, s1.GetComponent<Rigidbody>().position.z + Random.Range(-1000f, 1000f));
				s2.GetComponent<Rigidbody>().position = new Vector3(s2.GetComponent<Rigidbody>().position.x + Random.Range(-1000f, 1000f), s2.GetComponent<Rigidbody>().position.y, s2.GetComponent<Rigidbody>().position.z + Random.Range(-1000f, 1000f));

				GameObject hangarsWaypoint = GameObject.Find("hangarsWaypoint");
				foreach (Transform targetTransform in hangarsWaypoint.transform)
				{
					s1.AddOptional(targetTransform);
					s2.AddOptional(targetTransform);
				}
				s2.gameObject.SetActiveRecursively(false);
			}
			else
			{
				return;
			}
		}
		
		if (displayed) return;
		
		if (s1.crashed && !s2.gameObject.activeSelf) s2.gameObject.SetActiveRecursively(true);
		
		// The null check matters because the enemy airport may still be missing when both enemies
		// have crashed; the win then waits.
		if (hangars != null && s1.crashed && s2.crashed && hangars.IsAirportDestroyed())
		{
			displayed = true;
            missionManager.MissionAccomplished();
			GameManager.Instance().unlockAchievement(Achievements.MISSION5, "Mission 5 Completed", -1);
			return;
		} else {
			// display warning every time a hangar is under attack
			int attack = myHangars.CountUnderAttack();
			// For example, counts of 1, 1, 2, 0, 2 warn only on the first 1 and the first 2: the 0
			// leaves underAttack at 2, so the later 2 gives no warning.
			if (attack != 0 && attack != underAttack)
			{
				underAttack = attack;
				warnings.setText(LanguageScript.Instance.getLanguage("BaseUnderAttack"), Color.red, 3);
			}
		}
		
		// Check for mission Failed					
		if (myHangars.IsAirportDestroyed())
		{
			// Set before GameOver so neither the loss nor the win branch can run on a later frame.
			displayed = true;
			warnings.setText(LanguageScript.Instance.getLanguage("BaseDestroyed"), Color.red, 5);
			missionManager.GameOver();
		}			
	}
}
