using UnityEngine;

// Auto-update suspension properties on runtime and in edit mode
[ExecuteInEditMode]
public class EasySuspension : MonoBehaviour
{
	
	// Natural frequency of suspension spring
	// Tweak it to get different suspension behaviour
	// You may use this equation to get value based on vehicle weight (denormalized):
	// naturalFrequency = Sqrt(carMass)*(someFactor), where someFactor around 10 for rally, 15 for Indy, 20 for F1
	// Tweak it to get different suspension behaviour
	[Range(0f,20f)]
	public float naturalFrequency = 10;
	
	// Just a dimentionless suspension damping constant (common for all types of suspensions)
	[Range(0f,3f)]
	public float dampingRatio = 0.8f;
	
	// Unwanted shift, sometimes we need to set it manually due to changes in center of mass
	[Range(-1f,1f)]
	public float forceShift = 0.03f;
	
	// Term says for itself
	public bool setSuspensionDistance = true;

	/// <summary>
	/// Runs every frame, in edit mode too, so inspector changes apply live. Wheels are fetched
	/// again each time, so added or removed wheels are picked up.
	/// </summary>
	void Update (){
		WheelCollider[] allWheels = GetComponentsInChildren<WheelCollider>(); // All children wheel colliders	
		foreach (WheelCollider wC in allWheels)
		{
			JointSpring spring = wC.suspensionSpring;
			
			// Equals sprungMass * naturalFrequency^2; e.g. mass 400 at 10 gives 40000.
			spring.spring = Mathf.Pow(Mathf.Sqrt(wC.sprungMass)*naturalFrequency,2);
			// Critical damping 2*sqrt(k*m) scaled by dampingRatio; with 40000 and 400: 1.6 * 4000
			// = 6400.
			spring.damper = 2f * dampingRatio * Mathf.Sqrt(spring.spring * wC.sprungMass);
			wC.suspensionSpring = spring;
			
			
			// Now tweak wheel collider's force app point (acts like antiroll bar)
			Vector3 wheelRelativeBody = transform.InverseTransformPoint(wC.transform.position);
			
			// Force app point distance differs from center of mass distance
			float distanceToCM = GetComponent<Rigidbody>().centerOfMass.y - wheelRelativeBody.y + wC.radius;
			wC.forceAppPointDistance = distanceToCM - forceShift;
			
			if (spring.targetPosition>0 && setSuspensionDistance)
			{
				// Make sure spring is relaxed in standing vehicle, so we can define suspension distance like this
				// Otherwise just use default value or adjust distance manually
				wC.suspensionDistance = wC.sprungMass*Physics.gravity.magnitude / (spring.targetPosition * spring.spring);
			}
			
		}

	}
}
