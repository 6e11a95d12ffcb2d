/*
 * Popup that shows tutorial text. When Next is pressed it hides itself, saves a PlayerPrefs flag
 * named for its order (tutorial1 for order 1) set to 1, and raises accepted.
 */
using UnityEngine;

public class TutorialScript : MonoBehaviour {
    public SpriteText lbAlert;
    public event System.Action accepted;
    public int tutorialOrder=1;

    public void ShowTutorial(string tutorialText)
    {
        Debug.LogError("tutorial shown:" + tutorialOrder);
        lbAlert.Text = tutorialText;
        gameObject.SetActive(true);
    }

    public void NextPressed()
    {
        Debug.LogError("tutorial hidden:" + tutorialOrder);
        gameObject.SetActive(false);
        // Saving before raising accepted means handlers already see the flag stored.
        PlayerPrefs.SetInt("tutorial"+tutorialOrder, 1);
        PlayerPrefs.Save();
        if (accepted != null)
        {
            accepted();
        }
    }
}
