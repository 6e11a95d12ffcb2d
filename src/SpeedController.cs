using UnityEngine;

/**
	Simple component to control speed of aircraft
*/
public class SpeedController : MonoBehaviour {
	/// <summary>
	/// Slider referenced from the inspector; no behaviour is defined here.
	/// </summary>
	public UISlider slider;
}
