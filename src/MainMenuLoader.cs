/*
 * Keeps this object, and its game manager reference, alive across scene loads.
 */
using UnityEngine;

public class MainMenuLoader : MonoBehaviour {
    public GameManager gameManager;

    private void Awake() {
        DontDestroyOnLoad(this);
    }

}
