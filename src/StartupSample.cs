/*
 * Waits one frame and then delayBeforeLoad seconds, loads sceneToLoad asynchronously, and logs how
 * long the load took.
 */
using UnityEngine;
using System.Collections;

public class StartupSample : MonoBehaviour {
	
	public float delayBeforeLoad = 0.0f;
	public string sceneToLoad = string.Empty;

	void Start() {
		StartCoroutine( DelayedSceneLoad() );
	}

	IEnumerator DelayedSceneLoad() {
		yield return 0; // Wait one frame
		yield return new WaitForSeconds( delayBeforeLoad );
		Debug.Log("[LoadLevel] " + sceneToLoad + " Time: " + Time.time ); 
		// Real time ignores Time.timeScale, so the logged duration stays accurate even when game
		// time is scaled or paused.
		float startTime = Time.realtimeSinceStartup;
		AsyncOperation async = Application.LoadLevelAsync(sceneToLoad);
		yield return async;
		Debug.Log("[SceneLoad] Completed: " + (Time.realtimeSinceStartup - startTime).ToString("F2") + " sec(s)");
	}


}
