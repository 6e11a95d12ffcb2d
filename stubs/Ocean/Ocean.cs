// Stand-in for the ocean water asset behind the "preOcean" prefab: it only records that it was started.
using UnityEngine;

public class Ocean : MonoBehaviour
{
	public bool started;

	public void StartOcean() { started = true; }
}
