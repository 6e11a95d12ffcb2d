/*
 * Places a crosshair each frame along the VR rig's center-eye gaze, in LateUpdate, turned to face
 * the viewer. Dynamic mode puts it just in front of whatever the ray hits and scales it with
 * distance. DynamicObjects shows it only on hits against objectLayer. FixedDepth keeps it
 * fixedDepth units ahead. Without a VR device the renderer is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VR;

/// <summary>
/// Mira.
/// </summary>
public class Crosshair3D : MonoBehaviour
{
    public enum CrosshairMode
    {
        Dynamic, //Changes depth based on the objects the user is looking at
        DynamicObjects, // Similar to dynamic, but only displays on a specific layer ex. 8th layer objects
        FixedDepth, //Keeps crosshair at some distance away
    }
    public CrosshairMode mode;
    public int objectLayer = 8;
    public float offsetFromObjects = 0.1f;
    public float fixedDepth = 3.0f;
    public OVRCameraRig cameraController = null;

    private Transform thisTransform;
    private Material crosshairMaterial;
    private Renderer renderer;

    void Awake()
    {
        thisTransform = transform;

        // Without a rig there is no eye anchor to follow, so the component disables itself.
        if (cameraController == null)
        {
            Debug.LogError("ERROR: missing camera controller object on " + name);
            enabled = false;
            return;
        }

        // Renderer.material returns a per-object instance, and OnDestroy destroys it.
        crosshairMaterial = GetComponent<Renderer>().material;
    }

    void OnDestroy()
    {
        if (crosshairMaterial != null)
            Destroy(crosshairMaterial);
    }

    void LateUpdate()
    {
        if (VRDevice.isPresent == true)
        {
            Vector3 position = cameraController.centerEyeAnchor.position;
            Vector3 forward = cameraController.centerEyeAnchor.forward;

            // The renderer is fetched and switched on once, on the first frame a device is
            // present.
            if (renderer == null)
            {
                renderer = GetComponent<Renderer>();
                renderer.enabled = true;
            }

            switch (mode)
            {
                case CrosshairMode.Dynamic:
                    // Create a ray that points forwards from the camera.
                    Ray ray = new Ray(position, forward);
                    RaycastHit hit;
                    if(Physics.Raycast(ray, out hit))
                    {
                        // Moves it back toward the camera by offsetFromObjects so it does not sink
                        // into the surface, and facing -forward turns it toward the viewer.
                        thisTransform.position = hit.point + (-forward * offsetFromObjects);
                        thisTransform.forward = -forward;
                        // Scale is distance × 0.0375, so a hit 10 units away gives 0.375, which
                        // keeps its apparent size roughly constant.
                        thisTransform.localScale = Vector3.one * ((hit.distance * 0.075f) / 2f);
                    }
                    else
                    {
                        thisTransform.position = position + (forward * fixedDepth);
                        thisTransform.forward = -forward;
                        thisTransform.localScale = Vector3.one * 0.075f;
                    }
                    break;
                case CrosshairMode.DynamicObjects:
                    // Create a ray that points forwards from the camera.
                    ray = new Ray(position, forward);
                    if (Physics.Raycast(ray, out hit))
                    {
                        // When the ray hits nothing, visibility and position stay as they were
                        // last frame. This mode never changes the scale.
                        if (hit.transform.gameObject.layer!=objectLayer)
                        {
                            GetComponent<Renderer>().enabled=false;
                        }
                        else
                        {
                            GetComponent<Renderer>().enabled=true;
                            thisTransform.position = hit.point + (-forward * offsetFromObjects);
                            thisTransform.forward = -forward;
                        }
                    }
                    break;
                case CrosshairMode.FixedDepth:
                    thisTransform.position = position + (forward * fixedDepth);
                    thisTransform.forward = -forward;
                    break;
            }
        }
        else
        {
            GetComponent<Renderer>().enabled = false;
        }
    }
}
