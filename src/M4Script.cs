/*
 * Runs a defence mission. Update first waits for the "airport" entry in the scene object list and
 * collects its hangar colliders. It then moves s1 and s2 by a random offset and gives both the
 * hangar waypoints as optional targets, with s2 hidden until s1 crashes. The mission is won when
 * both have crashed. Hangars that report destroyed trigger a warning and are dropped from the
 * list, and losing every hangar ends the game.
 */
using UnityEngine;
using System.Collections.Generic;

public class M4Script : MonoBehaviour {

	private WarningMessages warnings;
	private BaseSceneManager missionManager;  
	public List<HangarCollider> hangars = new List<HangarCollider>();
	public SeekSteer s1;
	public SeekSteer s2;


    private bool displayed;
    /// <summary>
    /// Stays false until hangars are found, so the setup block repeats each frame until then.
    /// </summary>
    private bool loaded;

    
	// Use this for initialization
    void Start()
    {
		missionManager = BaseSceneManager.Instance;	
        warnings = missionManager.warnings;
    }

    // Update is called once per frame
    void Update()
    {
		if (!loaded)
		{
			if (missionManager.objectList.ContainsKey("airport"))
			{
				GameObject airport = missionManager.objectList["airport"];
				// The airport is briefly activated because the inactive state is put back
				// afterwards; includeInactive is also passed to the search.
				bool isActive = airport.active;
				if (!isActive) airport.SetActiveRecursively(true);
				hangars.AddRange(airport.GetComponentsInChildren<HangarCollider>(true));
				if (!isActive) airport.SetActiveRecursively(false);
				
				// Leaving without setting loaded makes the next frame search again, and since the
				// list is still empty nothing is added twice.
				if (hangars.Count == 0)
				{
					return;
				}
                loaded = true;

                // Random.Range with floats shifts each enemy by up to 1000 units on x and z while
                // keeping its height.
                s1.GetComponent<Rigidbody>().position = new Vector3(s1.GetComponent<Rigidbody>().position.x + Random.Range(-1000f, 1000f), s1.GetComponent<Rigidbody>().position.y, s1.GetComponent<Rigidbody>().position.z + Random.Range(-1000f, 1000f));
                s2.GetComponent<Rigidbody>().position = new Vector3(s2.GetComponent<Rigidbody>().position.x + Random.Range(-1000f, 1000f), s2.GetComponent<Rigidbody>().position.y, s2.GetComponent<Rigidbody>().position.z + Random.Range(-1000f, 1000f));

                GameObject hangarsWaypoint = GameObject.Find("hangarsWaypoint");
                // Iterating a Transform visits its direct children, so each child of
                // hangarsWaypoint becomes an optional target.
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

        // After GameOver the hangar list is empty, so this return keeps GameOver from being called
        // on every later frame.
        if (displayed || hangars.Count == 0) return;

        if (s1.crashed && !s2.gameObject.activeSelf) 
        	s2.gameObject.SetActiveRecursively(true);
		if (s1.crashed && s2.crashed)
		{
			displayed = true;
            missionManager.MissionAccomplished();
			GameManager.Instance().unlockAchievement(Achievements.MISSION4, "You've been promoted to Lietenant!", -1);
			return;
		} 
		// check each hangar if completely destroyed
		List<HangarCollider> destroyed = null;
		foreach (HangarCollider hangar in hangars)
		{
            if (hangar.destroyed)
            {
                if (destroyed == null)
                    destroyed = new List<HangarCollider>();

                destroyed.Add(hangar);
            }
		}
		
		// if any destroyed hangars, warning	
		if (destroyed != null && destroyed.Count > 0)
		{
			// Shown once for each frame in which at least one hangar newly reports destroyed,
			// since those hangars then leave the list.
			warnings.setText(LanguageScript.Instance.getLanguage("BaseUnderAttack"), Color.red, 3);
			// remove destroyed hangars from list
			foreach (HangarCollider thisHangar in destroyed)
				hangars.Remove(thisHangar);
		}
		
		// if no hangars left
		if (hangars.Count == 0)
		{
			warnings.setText(LanguageScript.Instance.getLanguage("BaseDestroyed"), Color.red, 5);
			missionManager.GameOver();
		}			
    }

}
