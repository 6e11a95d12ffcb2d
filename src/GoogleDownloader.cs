/*
 * Declares static events for ready, error-message and progress notifications.
 */
using UnityEngine;

public class GoogleDownloader : MonoBehaviour {
    private int assetVersion;
    public static event System.Action OnReady;
    public static event System.Action<string> OnError;
    public static event System.Action<float> OnProgress;



}
