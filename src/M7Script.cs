/*
 * Runs mission 7's win and loss checks for four steering enemies and a zeppelin. Start takes all
 * bombs from the player's airplane. Update waits until the scene manager has registered an
 * "airport" with a HangarStatus, runs a one-time setup, and then polls crash flags and hangar
 * state each frame. The mission is won only when all five targets have crashed, and lost when the
 * player's airport is destroyed. The displayed flag latches after either outcome, so neither one
 * fires twice.
 */
using UnityEngine;

public class M7Script : MonoBehaviour {
	WarningMessages warnings;
	BaseSceneManager missionManager;
	
	public SeekSteer s1;
	public SeekSteer s2;
	public SeekSteer s3;
	public SeekSteer s4;
	public ZepellinWay zeppelin;
	
	public HangarStatus myHangars;
	public HangarStatus hangars;
	
	bool displayed;
	bool loaded;
	int underAttack;
	void Start () {
		missionManager=BaseSceneManager.Instance;
		warnings=missionManager.warnings;
		MovingAirplane myAirplane=(MovingAirplane)GameObject.Find("airplane").GetComponent(typeof(MovingAirplane) );
		myAirplane.initNumberOfBombs=0;
	}
	void Update () {
		if(hangars==null && BaseSceneManager.Instance.objectList.ContainsKey("airportenemy")){
			hangars=BaseSceneManager.Instance.objectList["airportenemy"].GetComponent<HangarStatus>();
		}
		// Setup runs once, and only after the airport is registered with its HangarStatus. Until
		// then, every Update returns here.
		if(!loaded){
			if(!missionManager.objectList.ContainsKey("airport")){
				return;
			}
			myHangars=BaseSceneManager.Instance.objectList["airport"].GetComponent<HangarStatus>();
			if(myHangars==null){
				return;
			}
			loaded=true;
			// Shifts s1 and s2 by up to 1000 units on x and z, keeping their height, so their
			// start points vary from run to run.
			s1.GetComponent<Rigidbody>().position=new Vector3(s1.GetComponent<Rigidbody>().position.x+Random.Range(-1000f,1000f),s1.GetComponent<Rigidbody>().position.y,s1.GetComponent<Rigidbody>().position.z+Random.Range(-1000f,1000f));
			s2.GetComponent<Rigidbody>().position=new Vector3(s2.GetComponent<Rigidbody>().position.x+Random.Range(-1000f,1000f),s2.GetComponent<Rigidbody>().position.y,s2.GetComponent<Rigidbody>().position.z+Random.Range(-1000f,1000f));
			// Every child of hangarsWaypoint becomes an optional target for both s1 and s2. The
			// object must exist, or this dereferences null.
			GameObject optionals=GameObject.Find("hangarsWaypoint");
			foreach( Transform child in optionals.transform ) {
				s1.AddOptional(child);
				s2.AddOptional(child);
			}
		}
		if(displayed)return;
		
	    if(s1.crashed && s2.crashed && s3.crashed && s4.crashed && zeppelin.crashed){            
			displayed=true;
			missionManager.MissionAccomplished();
			GameManager.Instance().unlockAchievement(Achievements.MISSION7,"You've been promoted to Captain!",-1);
			return;
		}
		int attack=myHangars.CountUnderAttack();
		// Warns only when the count moves to a new nonzero value. Going from 0 to 2 warns and
		// staying at 2 does not. Dropping to 0 leaves underAttack at 2, so a later return to 2
		// stays silent.
		if(attack!=0 && attack!=underAttack){
			underAttack=attack;
			warnings.setText(LanguageScript.Instance.getLanguage("BaseUnderAttack"),Color.red,3);
		}
		if(myHangars.IsAirportDestroyed()){
			displayed=true;
			warnings.setText(LanguageScript.Instance.getLanguage("BaseDestroyed"),Color.red,5);
	        missionManager.GameOver();
		}		
	}
}
