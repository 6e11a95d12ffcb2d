/*
 * Orbits the object around the world origin at 20 degrees per second. v picks the axis: 1 is
 * right, 2 is left, and 0 or any other value is up.
 */
using UnityEngine;
public class RotateAnimation: MonoBehaviour
{
	public int v;
	void Update()
	{
		switch (v)
			{
			case 0:
				transform.RotateAround(Vector3.zero, Vector3.up, 20 * Time.deltaTime);
				break;
			case 1: 
			transform.RotateAround(Vector3.zero, Vector3.right, 20 * Time.deltaTime);
				break;
			case 2: 
			transform.RotateAround(Vector3.zero, Vector3.left, 20 * Time.deltaTime);
				break;
			default: 
			transform.RotateAround(Vector3.zero, Vector3.up, 20 * Time.deltaTime);
				break;
			}
		
	}
}
