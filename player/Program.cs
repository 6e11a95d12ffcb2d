// The start: does the engine's part at launch. It starts the server stand-ins (web and SmartFox), builds the entry
// scene's objects as the scene holds them, and runs frames until EntryLogo loads the next scene.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
	public static class Program
	{
		public static int Main()
		{
			Server.GameState state = new Server.GameState();
			Server.WebServer web = new Server.WebServer(SmartFoxManager.parentUrl, state);
			web.Start();
			Server.SmartFoxServer smartFox = new Server.SmartFoxServer("127.0.0.1", SmartFoxManager.defaultPort, state);
			smartFox.Start();
			EntryScene.Build();
			bool loaded = Engine.RunUntil(() => SceneManager.GetActiveScene().name != "", 3000);
			smartFox.Stop();
			web.Stop();
			return loaded ? 0 : 1;
		}
	}

	/// <summary>The entry scene: the splash with its progress bar, the camera and the (inactive) VR rig.</summary>
	public static class EntryScene
	{
		public static EntryLogo Build()
		{
			Camera camera = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
			GameObject rig = new GameObject("OVRCameraRig");
			rig.SetActive(false);
			OVRCameraRig ovr = rig.AddComponent<OVRCameraRig>();

			GameObject bar = new GameObject("ProgressBar");
			bar.SetActive(false);
			ProgressBar progressBar = bar.AddComponent<ProgressBar>();
			progressBar.BarMiddle = Part(bar, "BarMiddle", -1.5f);
			progressBar.BarLeft = Part(bar, "BarLeft", -2f);
			progressBar.BarRight = Part(bar, "BarRight", 1.5f);
			progressBar.BgBarMiddle = Part(bar, "BackgroundMiddle", -1.5f);
			progressBar.BgBarLeft = Part(bar, "BackgroundLeft", -2f);
			progressBar.BgBarRight = Part(bar, "BackgroundRight", 1.5f);
			progressBar.Text = new GameObject("Text", typeof(TextMesh)).GetComponent<TextMesh>();
			progressBar.Text.transform.parent = bar.transform;
			progressBar.GreenSprites = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
			progressBar.RedSprites = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
			progressBar.ShowPercentage = true;

			GameObject logo = new GameObject("EntryLogo", typeof(GUITexture));
			EntryLogo entryLogo = logo.AddComponent<EntryLogo>();
			entryLogo.resourcePath = "splash";
			entryLogo.progressBar = progressBar;
			entryLogo.mainCamera = camera;
			entryLogo.ovrCamera = ovr;
			return entryLogo;
		}

		static GameObject Part(GameObject bar, string name, float x)
		{
			GameObject part = new GameObject(name, typeof(SpriteRenderer));
			part.transform.parent = bar.transform;
			part.transform.localPosition = new Vector3(x, 0, 0);
			return part;
		}
	}
}
