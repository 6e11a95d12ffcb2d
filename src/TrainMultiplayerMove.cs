/*
 * Moves an object along a named iTween path based on wall-clock time since the component was
 * created, so its position depends on elapsed time and runInMillis rather than on frame rate. Each
 * Update works out the path fraction, loads the path first if it is not ready, then places the
 * object and turns it toward a point slightly further along.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(iTweenPath))]
public class TrainMultiplayerMove : MonoBehaviour
{
		/// <summary>
		/// Set when the component is constructed, so elapsed time counts from creation, not from
		/// Start.
		/// </summary>
		System.DateTime timeStart=System.DateTime.Now;
		public float reduceQueue;

		Transform target;

		public string pathName;
		private Vector3[] path;
		float lookAheadAmount = 0.01f;
		public float runInMillis=700000;
		bool showTitle;

		// Use this for initialization
		public void Start ()
		{
				useGUILayout = false;
				MoveTimeForward();
				ImmediatePositionCarrier();
		}

		public void MoveTimeForward()
		{

		
		}

		private Vector3 FindPositionAndRotation (float pathPercent)
		{
				Vector3 direction = iTween.PointOnPath (path, pathPercent);

				// Set Forward Look Amount
				Vector3 lookAtPos = iTween.PointOnPath (path, pathPercent + lookAheadAmount);
				transform.LookAt (lookAtPos);

				// Set Position of Object
				transform.position = direction;


				return direction;
		}

		// Update is called once per frame
	protected void Update ()
	{
		RelocateCarrier();	
	}


		public void ImmediatePositionCarrier()
		{
			MoveTimeForward();
			RelocateCarrier();
		}

	float percentage;

	private void RelocateCarrier()
	{
		float elapsedMillis=(float)(System.DateTime.Now-timeStart).TotalMilliseconds;
		// Fraction of one lap. With runInMillis 700000, 350000 ms gives 0.5, and 1050000 ms wraps
		// to 0.5 again. reduceQueue is subtracted after the wrap, so the result can drop below 0.
		percentage=(elapsedMillis/runInMillis)%1f-reduceQueue;

				// While the path has fewer than two points, the frame only fetches it. The object
				// is first placed on the following frame.
				if (path == null || path.Length < 2) {
						path = iTweenPath.GetPath (pathName);
				} else {
			FindPositionAndRotation(percentage);				
				}
	}


		public void EndGame ()
		{
				
		}

		public void Explode ()
	{
		
	}
	public void BeginSmoke ()
	{
		
	}

		void Awake ()
	{
		
	}

		void OnEnable ()
		{
		
		}

		public void gotHit (float power, string where)
		{
		
		}

		public void gotBombed (string carrierName)
		{
		
		}

		public string getName ()
		{
				return null;
		}
}
