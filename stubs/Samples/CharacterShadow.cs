// Stand-in for the projector-shadow sample script: the shadow stays above its target.
using UnityEngine;

public class CharacterShadow : MonoBehaviour
{
	public GameObject target;
	public float height = 10;

	void LateUpdate()
	{
		if (target != null) transform.position = target.transform.position + Vector3.up * height;
	}
}
