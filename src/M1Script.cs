/*
 * Runs a ring course in which only the ring at currentRing is the target. Start reparents the
 * arrow to the camera holder, hides s1 and picks a GUI layout for TV, Oculus or other input. Each
 * frame Update turns the arrow towards the current ring while it is far away. NextRing is called
 * from outside this class: it hides the passed ring, shows the next one and sometimes posts an
 * encouragement message. After the last ring it completes the mission and sets displayed, which
 * stops Update.
 */
using UnityEngine;

public class M1Script : MonoBehaviour {

    public GameObject[] array;
    public Transform guiHolder;
	private MissionManager missionManager;  
    private Transform setScreen;  
    public GameObject arrow;
    public SpriteText guitext;
    
    /// <summary>
    /// Index of the ring to fly through next, starting at 0 and never moved past array.Length - 1,
    /// so array must hold at least one ring.
    /// </summary>
    private int currentRing;
    public SeekSteer s1;
    private bool displayed;
    
	// Use this for initialization
    void Start()
    {
		missionManager = GameManager.Instance().mmanager;
        setScreen = ((SetScreen)GameObject.Find("cameraHolder").GetComponent(typeof(SetScreen))).transform;
        guitext.SetCamera(GameObject.Find("Camera").GetComponent<Camera>());
        s1.gameObject.SetActiveRecursively(false);
	    // The arrow is reparented first so the local position set next is measured from the camera
	    // holder and the arrow follows the view.
	    arrow.transform.parent = setScreen;
	    arrow.transform.localPosition = new Vector3(arrow.transform.localPosition.x, 0.4f, 2.2f);
	    
	    if (!InputManager.isTV)
	    {
		    if (InputManager.isOculus)
		    {
				GameManager.Instance().RelocateGUI(guiHolder);
			}
			else
			{
				// Invoke finds the method by name, so renaming slideUp silently stops this hint,
				// which appears 6 seconds after Start.
				Invoke("slideUp", 6);
			}
		}
		else
		{
			guitext.transform.localPosition = new Vector3(guitext.transform.localPosition.x, 293.8385f, guitext.transform.localPosition.z);
		}
	}
	
	public void slideUp()
	{
		if (!InputManager.isTV)
		{
			if (InputManager.isOculus)
			{
				missionManager.warnings.setText(LanguageScript.Instance.getLanguage("SlideUp"), Color.white, 7);		
			}
			else
			{
				missionManager.warnings.setText(LanguageScript.Instance.getLanguage("MoveUp"), Color.white, 7);
		   	}
		} 
		
	} 
	
	public void Update()
    {
		// do nothing if displayed
		if (displayed) return;
		
    	// The square of a distance is compared, so the threshold is a distance of about 707 units
    	// (707 × 707 ≈ 500000); nearer than that the arrow is hidden.
    	if ((setScreen.position - array[currentRing].transform.position).sqrMagnitude > 500000f)
    	{
        	if (!arrow.active) arrow.SetActive(true);
    		arrow.transform.LookAt(array[currentRing].transform);
    	}
    	else if (arrow.active)
    		arrow.SetActive(false);
    }    
    
    public void NextRing()
    {    	
		if (SmartFoxManager.Instance.listenFX) GetComponent<AudioSource>().Play();
    	// When this is the last ring it stays hidden and the else branch ends the mission.
    	array[currentRing].SetActive(false);
    	if (currentRing < array.Length - 1) 
	    {
	    	currentRing++;
	    	array[currentRing].SetActive(true);
			// The remainder is taken after the increment, so rings 1 and 9 give "Splendid" and
			// rings 5 and 13 give "Terrific"; the cases for 6 and 7 fire only at exactly ring 6
			// and ring 15.
			switch (currentRing % 8)
			{
				case 0:
					break;
				case 1:
					missionManager.warnings.setText(LanguageScript.Instance.getLanguage("Splendid"), Color.white, 2);
					break;
				case 2:
					break;
				case 3:
					break;
				case 4:
					break;
				case 5:
					missionManager.warnings.setText(LanguageScript.Instance.getLanguage("Terrific"), Color.white, 2);
					break;
				case 6:
					if (currentRing == 6)
						missionManager.warnings.setText(LanguageScript.Instance.getLanguage("Watchout"), Color.red, 2);
					break;
				case 7:
					if (currentRing == 15)
						missionManager.warnings.setText(LanguageScript.Instance.getLanguage("AlmostThere"), Color.white, 2);
					break;
			}	    	
	    }	    
	    else
	    {
			// Set before completing so Update stops steering the arrow at a ring that no longer
			// changes.
			displayed = true;
	    	missionManager.MissionAccomplished();    	
			GameManager.Instance().unlockAchievement(Achievements.MISSION1, "Mission 1 Completed", -1);	
	    }	    
    }	   
}
