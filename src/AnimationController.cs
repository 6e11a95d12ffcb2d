using UnityEngine;

/// <summary>
/// Animates a soldier, the player's own or another player's: walking while he moves, standing
/// otherwise.
/// </summary>
public class AnimationController : MonoBehaviour
{
	public MovingCharacterFPS controller;
	public GameObject toppart;
	public Rigidbody rigidbody;
	public Animation legs;
	public float walkThreshold = 0.3f;

	private Vector3 lastPosition;

	void Update()
	{
		float speed;
		if (controller != null) speed = controller.getSpeed();
		else if (rigidbody != null) speed = new Vector3(rigidbody.velocity.x, 0, rigidbody.velocity.z).magnitude;
		else speed = (transform.position - lastPosition).magnitude / Time.deltaTime;
		lastPosition = transform.position;
		legs.CrossFade(speed > walkThreshold ? "walk" : "idle");
	}
}
