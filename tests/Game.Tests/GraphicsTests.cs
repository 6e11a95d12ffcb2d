/*
 * Builds the calibration scene and a bare game world in code, and checks how the quality level
 * follows frame time and the settings panel. Calibration sets up terrain, water and a calibration
 * object; the tests then wait for the switch to IntroVideo and read the level QualityManager kept.
 * Engine.SetFrameTime simulates a device's speed and is set back to 0.02 in a finally block, so a
 * failing assertion cannot slow later tests.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class GraphicsTests : GameTest
	{
		public GraphicsTests(GameFixture fixture) : base(fixture) { }

		/// <summary>The calibration scene: no BaseGame; the four terrain meshes, the terrain manager, then the
		/// water, then the calibration with its clouds, trees, planes and texts.</summary>
		static CalibrationScript Calibration()
		{
			Scenes.LoadBundle();
			SceneManager.LoadScene("CalibrationScene");
			// The objects "terrain1" to "terrain4" are made at the scene root before the terrain
			// manager.
			for (int i = 1; i <= 4; i++) new GameObject("terrain" + i, typeof(MeshRenderer));
			TerrainManager terrain = Scenes.Child<TerrainManager>(null, "terrainManager");
			// Cleared here; the tests later read the Terrain on it, so the scene's own setup must
			// fill it in.
			terrain.privDetailedTerrain = null;
			WaterManager water = Scenes.Child<WaterManager>(null, "water");
			GameObject holder = new GameObject("calibration", typeof(GUIText));
			// The holder stays inactive while CalibrationScript is wired, and is switched on last.
			holder.SetActive(false);
			CalibrationScript calibration = Scenes.Wire(holder.AddComponent<CalibrationScript>());
			calibration.terrainManager = terrain;
			calibration.waterManager = water;
			calibration.clouds = Scenes.Clouds(holder, terrain, 1);
			calibration.trees = Scenes.Child<TreesC>(holder, "trees");
			calibration.airplaneGun = Scenes.Child<AirplaneGun>(holder, "redBaronGun");
			calibration.airplaneGun.bullet = Scenes.Prefab("bullet", b => b.AddComponent<BulletScript>());
			calibration.redBaron.gameObject.AddComponent<AudioSource>();
			// The calibration's airplane and parachuter start hidden.
			calibration.airplane.SetActive(false);
			calibration.parachuter.SetActive(false);
			holder.SetActive(true);
			return calibration;
		}

		[Fact]
		public void CalibrationKeepsTheLastLevelWhoseFramesHeldAndIsNotRunAgain()
		{
			CalibrationScript calibration = Calibration();
			// The first level is measured without trees.
			Assert.Equal(0, calibration.terrainManager.privDetailedTerrain.GetComponent<Terrain>().treeDistance);
			// At the default 0.02-second frames, calibration must end within 80 seconds with level
			// Seven's sky and water setting.
			Assert.True(Scenes.Wait(() => SceneManager.GetActiveScene().name == "IntroVideo", 80));
			Assert.Equal(QualityManager.Seven.sky, QualityManager.Instance.qualityLevel.sky);
			Assert.Equal(QualityManager.Seven.detailedWater, QualityManager.Instance.qualityLevel.detailedWater);
			Assert.True(QualityManager.Instance.isCalibrated());

			// A slow device (20 frames a second) keeps the first level.
			PlayerPrefs.DeleteAll();
			// Clearing the preferences and the QualityManager lets calibration run again from the
			// start; 0.05-second frames simulate 20 frames a second.
			Object.DestroyImmediate(QualityManager.Instance.gameObject);
			Engine.SetFrameTime(0.05f);
			try
			{
				calibration = Calibration();
				Assert.True(Scenes.Wait(() => SceneManager.GetActiveScene().name == "IntroVideo", 80));
			}
			finally { Engine.SetFrameTime(0.02f); }
			Assert.Equal(QualityManager.One.terrain, QualityManager.Instance.qualityLevel.terrain);
			Assert.Equal(QualityManager.One.sky, QualityManager.Instance.qualityLevel.sky);
		}

		[Fact]
		public void TheSettingsShowWhatIsSavedBackKeepsItAndSaveStoresTheChoices()
		{
			// These saved values are set before the menu opens, so the panel must show them.
			QualityManager.Instance.qualityLevel = QualityManager.Six;
			SmartFoxManager.Instance.EnabledWorldChat = false;
			SmartFoxManager.Instance.LabelSizes = 0.6f;
			Menu menu = Scenes.MenuScene();
			menu.game.DisplayPanelInMenu("Graphics");
			Assert.True(Scenes.Wait(() => menu.Showing("Graphics")));
			Engine.Frame();
			GraphicsMenu graphics = Scenes.Panel(menu.Live, "Graphics").GetComponent<GraphicsMenu>();
			Assert.Equal(0, graphics.shadow.StateNum);
			Assert.Equal(1, graphics.worldchat.StateNum);
			Assert.Equal(0, graphics.planechat.StateNum);
			// World chat turned off shows as toggle state 1, and the saved label size 0.6 shows as
			// slider value 0.5.
			Assert.Equal(0.5f, graphics.labelSizeSlider.Value, 3);

			// Back leaves everything as it was.
			graphics.shadow.SetToggleState(1);
			Input.SetKey("escape", true);
			Engine.Frame();
			Input.SetKey("escape", false);
			Assert.True(menu.Showing("Settings"));
			// After Back, shadows stay Hard even though the toggle was changed to 1.
			Assert.Equal(QualityManager.ShadowType.Hard, QualityManager.Instance.qualityLevel.shadows);

			// Save stores the toggles; an untouched size stays the size it was.
			menu.game.BringIn("Graphics");
			graphics.worldchat.SetToggleState(0);
			graphics.Save();
			Assert.True(menu.Showing("Settings"));
			Assert.Equal(QualityManager.ShadowType.OFF, QualityManager.Instance.qualityLevel.shadows);
			// Toggle state 0 saves world chat as on, the reverse of how false showed as 1 above.
			Assert.True(SmartFoxManager.Instance.EnabledWorldChat);
			Assert.Equal(0.6f, SmartFoxManager.Instance.LabelSizes, 3);

			menu.game.BringIn("Keyboard");
			Scenes.Panel(menu.Live, "Keyboard").GetComponent<KeyboardScreen>().OkPress();
			Assert.True(menu.Showing("Movement"));
		}

		[Fact]
		public void TheWorldIsBuiltAtTheSavedLevelAndDetailFollowsTheFrameRate()
		{
			// BaseGame is built inactive and switched on in one step, and a single frame then has
			// to build the level Six world.
			Scenes.LoadBundle();
			QualityManager.Instance.qualityLevel = QualityManager.Six;
			GameObject world = new GameObject("BaseGame");
			world.SetActive(false);
			TerrainManager terrain = Scenes.Child<TerrainManager>(world, "terrainManager");
			terrain.privDetailedTerrain = null;
			WaterManager water = Scenes.Child<WaterManager>(world, "water");
			HUDFPS fps = Scenes.Child<HUDFPS>(world, "fps");
			fps.terrainManager = terrain;
			CloudC clouds = Scenes.Clouds(world, terrain, 0);
			clouds.gameObject.SetActive(false);
			fps.clouds = clouds.gameObject;
			fps.trees.SetActive(false);
			world.SetActive(true);
			Engine.Frame();

			Assert.NotNull(terrain.uniStorm);
			// At level Six, the tree distance must be 2000 and a copy of "preWater4" must sit
			// under the water.
			Assert.Equal(2000, terrain.privDetailedTerrain.GetComponent<Terrain>().treeDistance);
			Assert.NotNull(water.transform.Find("preWater4(Clone)"));
			// On the super terrain the trees stay off.
			Assert.True(fps.clouds.activeSelf);
			Assert.False(fps.trees.activeSelf);

			// Ten frames a second: one detail goes each window, the particles first, then the clouds.
			Engine.SetFrameTime(0.1f);
			try
			{
				Assert.True(Scenes.Wait(() => !QualityManager.Instance.qualityLevel.highQualityParticles, 6));
				Assert.True(fps.clouds.activeSelf);
				Assert.True(Scenes.Wait(() => !fps.clouds.activeSelf, 6));
			}
			finally { Engine.SetFrameTime(0.02f); }
			// Fast again: the clouds come back, then the particles.
			Assert.True(Scenes.Wait(() => fps.clouds.activeSelf, 6));
			// Back at normal speed the clouds come back first; the particles have up to 11
			// seconds.
			Assert.True(Scenes.Wait(() => QualityManager.Instance.qualityLevel.highQualityParticles, 11));

			// Trees loaded on show, hidden and shown again at once, are there again.
			GameObject trees = new GameObject("grove");
			trees.SetActive(false);
			MemoryLoader grove = trees.AddComponent<MemoryLoader>();
			grove.treesPrefab = Scenes.Prefab("trees", t => { });
			// A 0.1-second load delay, after which a trees copy must appear within a second.
			grove.load = 0.1f;
			trees.SetActive(true);
			Assert.True(Scenes.Wait(() => grove.transform.Find("trees(Clone)") != null, 1));
			grove.gameObject.SetActive(false);
			grove.gameObject.SetActive(true);
			// The grove is switched off and on again at once; after a second the trees copy must
			// still be there.
			Scenes.Wait(() => false, 1);
			Assert.NotNull(grove.transform.Find("trees(Clone)"));
		}
	}
}
