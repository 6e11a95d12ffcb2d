/*
 * Immediate-mode game-over box showing the text set by Display, with Retry handing control to
 * MissionManager and Quit to GameManager's main menu. Both buttons disable the component, which
 * stops OnGUI from drawing it.
 */
using UnityEngine;

public class GameOverMenu : MonoBehaviour {

    public GUISkin myskin; //The GUISkin to use.
    public GameManager gameManager;
    public MissionManager missionManager;
 private string displayText;


   
    // Use this for initialization
    void Start () {
        gameManager = (GameManager)(GameObject.Find("GameManager").GetComponent(typeof(GameManager)));
        missionManager = (MissionManager)(GameObject.Find("MissionManager").GetComponent(typeof(MissionManager)));
    }


    public void OnGUI() {
        GUI.skin = myskin; //Set the GUIs skin.
    
        GUI.Box(new Rect(120, 120, 240, 100), displayText);
        // The custom skin applies only to the box; the buttons use the default skin.
        GUI.skin = null;//Reset to default skin.
        if (GUI.Button(new Rect(150, 170, 80, 40), "Retry"))
        {
            this.enabled = false;
            missionManager.Retry();
            
        }
        if(GUI.Button(new Rect(250, 170, 80, 40), "Quit"))
        {
            this.enabled = false;
            gameManager.DisplayMainMenu();
            
        }
		 
    }
    public void Display(string text)
    {
        displayText = text;
        this.enabled = true;
    }

}
