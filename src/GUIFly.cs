using UnityEngine;

/// <summary>
/// A menu element that flies in: it slides from its start offset to where it stands.
/// </summary>
public class GUIFly : MonoBehaviour
{
	public Vector3 startOffset = new Vector3(0, -10, 0);
	public float seconds = 0.5f;

	private Vector3 target;
	private float started;

	void Awake()
	{
		target = transform.localPosition;
	}

	void OnEnable()
	{
		started = Time.time;
		transform.localPosition = target + startOffset;
	}

	void Update()
	{
		transform.localPosition = Vector3.Lerp(target + startOffset, target, (Time.time - started) / seconds);
	}
}
