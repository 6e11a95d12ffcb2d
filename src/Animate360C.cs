/*
 * Scrolls five texture layers of this object's material over time, each by its own speed. Start
 * divides every speed by 10 once. Update then sets each layer's offset to the elapsed game time
 * times that speed, so the offset always follows from the clock and does not pile up from frame to
 * frame.
 */
using UnityEngine;

#region Animation of the 360 image.
// Animation can be extended to other move.

public class Animate360C : MonoBehaviour {

	// Variables to store the different animations.
	public Vector2 texture1Speed;
	public Vector2 texture2Speed;
	public Vector2 bumpMap1Speed;
	public Vector2 bumpMap2Speed;
	public Vector2 distortSpeed;
	
	// Set the speed using the vector2.
	void Start () {
		
		// For example, an inspector value of (5, 0) becomes (0.5, 0), which gives an offset of (2,
		// 0) after 4 seconds.
		texture1Speed = texture1Speed/10;
		texture2Speed = texture2Speed/10;
		bumpMap1Speed = bumpMap1Speed/10;
		bumpMap2Speed = bumpMap2Speed/10;
		distortSpeed = distortSpeed/10; 
		
	}
	// Play and update the animation.
	void Update () {
		var tex1 = new Vector2(Time.time * texture1Speed.x, Time.time * texture1Speed.y);
		var tex2 = new Vector2(Time.time * texture2Speed.x, Time.time * texture2Speed.y);
		var bump1 = new Vector2(Time.time * bumpMap1Speed.x, Time.time * bumpMap1Speed.y);
		var bump2 = new Vector2(Time.time * bumpMap2Speed.x, Time.time * bumpMap2Speed.y);
		var distort = new Vector2(Time.time * distortSpeed.x, Time.time * distortSpeed.y);
		
		// Reading material gives this renderer its own material instance, so other objects sharing
		// the material do not scroll.
		GetComponent<Renderer>().material.SetTextureOffset("_Texture1", tex1);
		GetComponent<Renderer>().material.SetTextureOffset("_Texture2", tex2);
		GetComponent<Renderer>().material.SetTextureOffset("_BumpMap1", bump1);
		GetComponent<Renderer>().material.SetTextureOffset("_BumpMap2", bump2);
		GetComponent<Renderer>().material.SetTextureOffset("_DistortionMap", distort);
	}
}
#endregion
