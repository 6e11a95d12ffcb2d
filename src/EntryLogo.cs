/*
 * Shows the entry logo while assets download, then loads the next scene. Start picks the Oculus
 * camera if needed, subscribes to the downloader's events and starts the download. Progress
 * reports fill the bar, and errors raise a quit alert. Once the downloader reports ready, loading
 * starts two seconds later. Update redraws the logo whenever the screen size differs from the
 * stored w and h.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class EntryLogo : MonoBehaviour
{	
	public ProgressBar progressBar;
	
	/// <summary>
	/// The size last applied to the logo's pixel inset, which Update compares with the screen size.
	/// </summary>
	private float w;
	private float h;
	
	public string resourcePath;
	
	public GameObject oculusReplacement;
	public OVRCameraRig ovrCamera;
	public Camera mainCamera;
	public Crosshair3D ovrCrossHair;
	
	private bool loadingscene;

	string nextSceneToLoad = "Dogfight";

	Texture2D texture;
	GUITexture myguitexture;

	public void Start()
	{
		// Set the correct cameras for Oculus
		if (InputManager.isOculus)
		{
			mainCamera.gameObject.SetActive(false);
			ovrCamera.gameObject.SetActive(true);
		}
		// These are removed again in OnDestroy, so the static events do not call into a destroyed
		// object.
		AssetDownloader.OnReady += AssetDownloader_OnReady;
		AssetDownloader.OnProgress += AssetDownloader_OnProgress;
		AssetDownloader.OnError += AssetDownloader_OnError;
				
		// Keeps the screen on while the download runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		AssetDownloader.Instance.BeginDownload();
	}
	
	public void OnDestroy()
	{
		AssetDownloader.OnReady -= AssetDownloader_OnReady;
		AssetDownloader.OnProgress -= AssetDownloader_OnProgress;
		AssetDownloader.OnError -= AssetDownloader_OnError;
		// Also removes the alert handler that the error path may have added.
		EtceteraAndroidManager.alertButtonClickedEvent -= alertClicked;
		hideMe();
	}
	
	private void AssetDownloader_OnError(string error)
	{
		Debug.LogError("error downloading:" + error);

		// Any error before the next scene loads raises the alert, also before the first progress
		// report shows the bar.
		if (!loadingscene)
		{
			// One handler at a time, and any button press quits.
			EtceteraAndroidManager.alertButtonClickedEvent -= alertClicked;
			EtceteraAndroidManager.alertButtonClickedEvent += alertClicked;

			EtceteraAndroid.showAlert("Error", "Please check your internet connection and try again", "Ok");
		}
	}
	public void alertClicked(string button)
	{
		Application.Quit();
	}
	
	private void AssetDownloader_OnProgress(float percent)
	{
		if (loadingscene) return;
		// The bar stays hidden until the first progress report.
		if (!progressBar.gameObject.activeSelf) {
			progressBar.gameObject.SetActive(true);
		}
		// The download fills at most 80% of the bar, for example 0.5 shows as 0.4.
		progressBar.SetPercentage(percent * .8f);
	}
	
	private void AssetDownloader_OnReady()
	{
		// Waits two seconds, then turnOff starts the loadNextLevel coroutine.
		Invoke("turnOff", 2);
	}

	private void transposeTransform(GUITexture change)
	{
		if (change == null) return;
		w = InputManager.isOculus ? SmartFoxManager.OCULUSWIDTH : Screen.width;
		h = InputManager.isOculus ? SmartFoxManager.OCULUSHEIGHT : Screen.height;
		// Adds one pixel each way, for example a 1920x1080 screen gives a 1921x1081 inset.
		change.pixelInset = new Rect(0, 0, w + 1, h + 1);
	}
	void Update()
	{
		if (w != Screen.width
		    || h != Screen.height)
		{
			ShowMainMessage();
		}
	}
	
	public void ShowMainMessage()
	{
		if (InputManager.isOculus)
		{
			// Get the camera and disable it when using Oculus.
			if (this.GetComponent<Camera>() != null)
			{
				this.GetComponent<Camera>().enabled = false;
			}
			// If that there's an OculusReplacemente, activate it.
			if (oculusReplacement != null && oculusReplacement.activeSelf == false)
			{
				oculusReplacement.SetActive(true);
			}
		} 
		else
		{
			if (oculusReplacement != null && oculusReplacement.activeSelf == true)
			{
				oculusReplacement.SetActive(false);
			}
			if (texture == null) {
				// Loaded once and kept until hideMe clears it.
				texture = (Texture2D) Resources.Load(resourcePath);
			}
			myguitexture = this.GetComponent<GUITexture>();
			if (myguitexture != null) {
				myguitexture.texture = texture;
			}
			transposeTransform(myguitexture);
		}
	}
	
	public void turnOff()
	{
		StartCoroutine(loadNextLevel());
	}
	
	public void hideMe()
	{
		w = 0;
		h = 0;

		if (myguitexture != null)
		{
			myguitexture.texture = null;
		}
		texture = null;

		if (InputManager.isOculus)
		{
			if (oculusReplacement != null && oculusReplacement.activeSelf == true)
			{
				oculusReplacement.SetActive(false);
			}
		}
	}

	IEnumerator loadNextLevel()
	{
		// If the device is not calibrated, it loads CalibrationScene. If it is calibrated and the
		// key is already set, it loads Dogfight. Otherwise it sets the key and loads IntroVideo.
		if (QualityManager.Instance.isCalibrated())
		{
			// check if the intro video was played before
			if (PlayerPrefs.HasKey("videoplayed"))
			{
				yield return SceneManager.LoadSceneAsync("Dogfight");
			}
			else
			{
				// The key is saved before the load, so the intro plays only the first time.
				PlayerPrefs.SetInt("videoplayed",1);
				PlayerPrefs.Save();
				yield return SceneManager.LoadSceneAsync("IntroVideo");
			}
		}
		else
		{
			yield return SceneManager.LoadSceneAsync("CalibrationScene");
		}

		// This runs after the awaited scene load finishes.
		Invoke("hideMe", .5f);
	}
}
