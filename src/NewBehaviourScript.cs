using UnityEngine;

public class NewBehaviourScript : MonoBehaviour {
	public Vector3 inertia;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void OnGUI () {

		// Reads the tensor every GUI pass; throws if no Rigidbody is attached.
		Rigidbody rigidbody = GetComponent<Rigidbody>();

		inertia = rigidbody.inertiaTensor;
		GUILayout.Label("Inertia: " + inertia);
	}
}
