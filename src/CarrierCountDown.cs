/*
 * Shows a countdown and forces the airplane to crash when it runs out. BeginCountDown activates
 * the object and sets the end time; Update shows whole seconds left, adds the "Camping" text at 25
 * or less and a red warning under 11.
 */
using UnityEngine;

public class CarrierCountDown : MonoBehaviour {

	public SpriteText guitext;
	public int timeOutInSeconds = 60;
	
	private MissionManager missionManager;
	private MovingAirplane movingairplane;
	
	private float endTime;
	private bool displayed=true;
	// Use this for initialization
	void Start () {
		// Both objects are looked up by name and must exist in the scene when Start runs.
		missionManager=(MissionManager)GameObject.Find("MissionManager").GetComponent(typeof(MissionManager));
		movingairplane=(MovingAirplane)GameObject.Find("airplane").GetComponent(typeof(MovingAirplane));
	}
	
	public void BeginCountDown(int seconds){
		this.gameObject.SetActive(true);
		this.timeOutInSeconds=seconds;
		this.endTime=Time.time+timeOutInSeconds;
		displayed=false;
	}
	
	// Update is called once per frame
	void Update(){
		if(this.displayed) return;
		// The cast truncates, so 10.7 seconds left shows as 10.
		int left=(int)(endTime - Time.time);

		if(left<=0){
			movingairplane.ForceCrash();
			// Setting displayed stops Update, so ForceCrash is called only once per countdown.
			displayed=true;
		}
		else{
			if(left<=25){
				guitext.Text=LanguageScript.Instance.getLanguage("Camping")+"\n"+left;
			}
			else{
				guitext.Text = (string.Empty + left);
			}
			if(left<11) missionManager.warnings.setText(string.Empty + left, Color.red, 1);
		}
	}
}
