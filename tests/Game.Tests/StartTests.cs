/*
 * Runs the entry scene the way a launch does and follows which scene comes next as calibration and
 * the intro flag are saved. It also checks that a failed download shows an alert, and that only
 * the alert's answer quits.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class StartTests : GameTest
	{
		public StartTests(GameFixture fixture) : base(fixture) { }

		/// <summary>
		/// Loads Entry, waits up to 200 frames for the bar to read 80%, then counts frames until
		/// the scene changes. The count must fall between 99 and 102 frames. Returns the new
		/// scene's name.
		/// </summary>
		static string Launch(out ProgressBar bar)
		{
			SceneManager.LoadScene("Entry");
			EntryLogo logo = Player.EntryScene.Build();
			bar = logo.progressBar;
			// The lambda uses a local copy because an out parameter cannot be captured in a
			// lambda.
			ProgressBar shown = bar;
			Assert.True(Engine.RunUntil(() => shown.Text.text == "80%", 200));
			Assert.True(shown.gameObject.activeSelf);
			// The next scene loads 2 s after the download is ready.
			int frames = 0;
			while (SceneManager.GetActiveScene().name == "Entry" && frames < 200) { Engine.Frame(); frames++; }
			Assert.InRange(frames, 99, 102);
			return SceneManager.GetActiveScene().name;
		}

		[Fact]
		public void LaunchDownloadsTheBundleThenCalibratesPlaysTheIntroOnceAndFlies()
		{
			ProgressBar bar;
			// The first launch has no calibration yet.
			Assert.Equal("CalibrationScene", Launch(out bar));
			Assert.NotNull(SmartFoxManager.wwwMainAssetBundle);
			Assert.Contains(AssetDownloader.mainBundlePath, Fixture.Web.Requests);

			// With a quality level set, the next launch goes to the intro, and the intro's flag
			// then sends the third launch to Dogfight.
			QualityManager.Instance.qualityLevel = QualityManager.Three;
			Assert.Equal("IntroVideo", Launch(out bar));
			Assert.True(PlayerPrefs.HasKey("videoplayed"));

			Assert.Equal("Dogfight", Launch(out bar));
		}

		[Fact]
		public void DownloadErrorAfterTheBarShowsAlertsAndTheAnswerQuits()
		{
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			// Alerts are written to the console, so it is captured here and restored in finally.
			Console.SetOut(log);
			try
			{
				// An error before any progress: no bar, but the alert.
				string url = SmartFoxManager.parentUrl;
				SmartFoxManager.parentUrl = url + "/missing";
				EntryLogo logo = Player.EntryScene.Build();
				Engine.RunUntil(() => false, 20);
				// The URL is restored before the asserts, so a failed assert does not leave it
				// broken.
				SmartFoxManager.parentUrl = url;
				Assert.False(logo.progressBar.gameObject.activeSelf);
				Assert.Contains("Android alert", log.ToString());
				log.GetStringBuilder().Clear();

				SceneManager.LoadScene("Entry");
				// This time downloads fail after progress has started, so the bar is visible when
				// the alert appears.
				Fixture.Web.DropDownloads = true;
				logo = Player.EntryScene.Build();
				Assert.True(Engine.RunUntil(() => log.ToString().Contains("Android alert"), 50));
				Assert.True(logo.progressBar.gameObject.activeSelf);
				Assert.False(Engine.QuitRequested);
				EtceteraAndroidManager.ClickAlertButton("Ok");
				Assert.True(Engine.QuitRequested);
				// Only a quit request follows the answer; the scene does not change.
				Assert.Equal("Entry", SceneManager.GetActiveScene().name);
			}
			finally { Console.SetOut(console); }
		}
	}
}
