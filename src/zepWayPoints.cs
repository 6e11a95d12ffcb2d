/*
 * Gives the linked zeppelin this object's child transforms, sorted by name, as its route.
 */
using UnityEngine;
using System.Collections.Generic;

public class zepWayPoints : MonoBehaviour {
	public ZepellinWay seekProtection;
	void Start () {
		List<Transform> outerWaypoints=seekProtection.GetGameObjectTransforms(gameObject);
		seekProtection.AddTransforms(outerWaypoints);
	}
}
