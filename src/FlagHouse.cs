/*
 * Base trigger for a team. When the local player enters carrying the other flag while their own
 * flag is at base, the other flag is captured; otherwise a 2-second warning is shown.
 */
using UnityEngine;

public class FlagHouse : MonoBehaviour {
	public FlagController myFlag, theOtherFlag;
	public void OnTriggerEnter(Collider c) {
		if(c.CompareTag("myself")) {
			if(!myFlag.IsAtBase() && theOtherFlag.DoIHaveFlag()) {
				myFlag.movingairplane.screenManager.missionManager.warnings.setText("You need to recover your flag first", Color.white, 2);
				return;
				
			} else {
				if(!theOtherFlag.DoIHaveFlag()) {
					myFlag.movingairplane.screenManager.missionManager.warnings.setText("Go get the enemy flag!", Color.white, 2);
					return;
				} else {
					theOtherFlag.FlagCaptured();
				}
			}
		}
	}
}
