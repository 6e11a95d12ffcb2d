// Stand-in for the Oculus integration's camera rig (OVR): a plain MonoBehaviour with the eye anchors the scripts read.
using UnityEngine;

public class OVRCameraRig : MonoBehaviour
{
	public Transform centerEyeAnchor;
	public Camera leftEyeCamera;
}
