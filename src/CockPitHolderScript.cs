/*
 * Moves up to seven HUD gauges onto matching holder transforms and later puts them back.
 * setHolders first undoes any earlier move, then saves each gauge's parent and local pose before
 * snapping it to its holder; resetToOrigin replays those saved values and empties the gauge list,
 * so a second call does nothing.
 */
using UnityEngine;

/// <summary>
/// In the VR cockpit the HUD gauges sit on the dashboard: setHolders moves each gauge onto its
/// holder, resetToOrigin puts them back where they were.
/// </summary>
public class CockPitHolderScript : MonoBehaviour
{
	public Transform speedHolder, speedArrowHolder, altimeterHolder, altimeterArrowHolder, mapHolder, fireHolder, bombHolder;

	private Transform[] gauges = new Transform[0];
	private Transform[] parents;
	private Vector3[] positions;
	private Quaternion[] rotations;
	private Vector3[] scales;

	public void setHolders(Transform speed, Transform speedArrow, Transform altimeter, Transform altimeterArrow, Transform map, Transform fire, Transform bomb)
	{
		// Undoing the earlier move first keeps its saved parents from being overwritten, which
		// would leave those gauges stranded on their holders.
		resetToOrigin();
		gauges = new Transform[] { speed, speedArrow, altimeter, altimeterArrow, map, fire, bomb };
		Transform[] holders = { speedHolder, speedArrowHolder, altimeterHolder, altimeterArrowHolder, mapHolder, fireHolder, bombHolder };
		parents = new Transform[gauges.Length];
		positions = new Vector3[gauges.Length];
		rotations = new Quaternion[gauges.Length];
		scales = new Vector3[gauges.Length];
		for (int i = 0; i < gauges.Length; i++)
		{
			// A null gauge or holder is skipped, and its parents slot stays null, so resetToOrigin
			// skips it as well.
			if (gauges[i] == null || holders[i] == null) continue;
			parents[i] = gauges[i].parent;
			positions[i] = gauges[i].localPosition;
			rotations[i] = gauges[i].localRotation;
			scales[i] = gauges[i].localScale;
			gauges[i].parent = holders[i];
			gauges[i].localPosition = Vector3.zero;
			gauges[i].localRotation = Quaternion.identity;
		}
	}

	public void resetToOrigin()
	{
		for (int i = 0; i < gauges.Length; i++)
		{
			if (gauges[i] == null || parents[i] == null) continue;
			gauges[i].parent = parents[i];
			gauges[i].localPosition = positions[i];
			gauges[i].localRotation = rotations[i];
			gauges[i].localScale = scales[i];
		}
		gauges = new Transform[0];
	}
}
