/*
 * Builds the sky and terrain for a scene from the quality settings. Awake works out whether the
 * scene is the hangar or a speed test, then, once QualityManager is calibrated, loads the weather
 * system prefab and the detailed terrain. The weather system receives the scene's particle
 * systems, lightning spawn and camera object, and its clock and weather are seeded from
 * SmartFoxManager data. ChangeWeather and SetShadow later act on it through the uniStorm field.
 * Assets come through LoadFromCache.
 */
using UnityEngine;

public class TerrainManager : MonoBehaviour
{
		public MovingAirplane movingAirplane;
		public GameObject waterLakes;
		public WaterManager waterManager;
		public Camera clearFlags;

		public ParticleSystem rain;
		public ParticleSystem rainSplashes;
		public GameObject mistFogRainStreaks;
		public ParticleSystem rainMist;

		public ParticleSystem snow;
		public ParticleSystem snowMistFogSnowDust;
		public Transform lightningSpawn;
		public GameObject cameraThing;

		public UniStormWeatherSystem_C uniStorm;

		string uniSkyPrefab = "preUniStorm";
		string meshTerrain = "terrainHolder";
		string detailedTerrain = "terrain1";

		private GameObject privUniStorm;
		private GameObject privMeshTerrain;
		public GameObject privDetailedTerrain;
		public GameObject[] terrains;

		private bool airplaneHangar;
		private bool speedTesting;

	void Awake ()
	{
		// A scene counts as the hangar when an object named "BaseTerritory" exists. It is a speed
		// test when neither "BaseGame" nor the hangar is present.
		airplaneHangar = GameObject.Find ("BaseTerritory") != null;
		speedTesting = GameObject.Find ("BaseGame") == null && !airplaneHangar;
		// Without calibration, Awake loads neither the sky nor the terrain.
		if (QualityManager.Instance.isCalibrated ()) {
			SetSkyQuality (QualityManager.Instance.qualityLevel.sky);
			SetTerrainQuality (QualityManager.Instance.qualityLevel.terrain, SmartFoxManager.terrain, QualityManager.Instance.qualityLevel.trees);
		}
	}

	public void SetSkyQuality (QualityManager.SkyType skyType)
	{
		bool hangar = airplaneHangar;
		// The hangar never gets the weather system, whatever the sky setting. An existing one is
		// destroyed at once.
		if (skyType == QualityManager.SkyType.Basic || hangar) {
			if (privUniStorm != null) {
				DestroyImmediate (privUniStorm);
			}
		} else {
			// The prefab is loaded only on the first call. Later calls with a non-basic sky go to
			// the else branch, which only re-applies the fog setting.
			if (privUniStorm == null) {
				if (clearFlags != null) {
					clearFlags.clearFlags = CameraClearFlags.Skybox;
				}
				privUniStorm = (GameObject)LoadFromCache (uniSkyPrefab);

				uniStorm = privUniStorm.GetComponentInChildren<UniStormWeatherSystem_C> ();
				// Speed tests get start time 2, static weather, a running clock and a day length
				// of 0.6. They skip the airplane link, weather and shadow settings below.
				if (speedTesting) {
					uniStorm.startTimeNumber = 2;
					uniStorm.staticWeather = true;
					uniStorm.timeStopped = false;
					uniStorm.dayLength = .6f;
				} else {
					uniStorm.movingAirplane = movingAirplane;
					// In multiplayer the start time number is 0, and the year, month, hour and
					// minute counters come from SmartFoxManager.cloudDate moved forward by
					// gameBegins. Day and second are not copied.
					if (SmartFoxManager.IsMultiplayer) {
						uniStorm.startTimeNumber = 0;
						// gameBegins is in milliseconds; 90000 moves the date on by 1.5 minutes.
						// cloudDate itself stays, so a rebuild does not shift it again.
						System.TimeSpan length = new System.TimeSpan (0, 0, 0, 0, SmartFoxManager.gameBegins);
						System.DateTime cloudDate = SmartFoxManager.cloudDate.Add (length);
						uniStorm.yearCounter = cloudDate.Year;
						uniStorm.monthCounter = cloudDate.Month;
						uniStorm.hourCounter = cloudDate.Hour;
						uniStorm.minuteCounter = cloudDate.Minute;
					}
					// Only rain and snow change values here. Any other weather keeps the prefab's
					// own temperature and forecaster, whereas ChangeWeather resets them.
					switch (SmartFoxManager.weather) {
					case WeatherType.Rain:
						uniStorm.temperature = 60;
						uniStorm.weatherForecaster = 3;
						break;
					case WeatherType.Snow:
						uniStorm.temperature = 25;
						uniStorm.weatherForecaster = 3;
						break;
					}
					// A shadow setting other than Hard or Soft leaves the lights' shadows as the
					// prefab has them.
					if (QualityManager.Instance.qualityLevel.shadows == QualityManager.ShadowType.Hard) {
						SetShadow (LightShadows.Hard);
					} else if (QualityManager.Instance.qualityLevel.shadows == QualityManager.ShadowType.Soft) {
						SetShadow (LightShadows.Soft);
					}
				}
				// Parenting ties the weather system's lifetime and transform to this object.
				privUniStorm.transform.parent = transform;
				uniStorm.rain = rain;
				uniStorm.rainSplashes = rainSplashes;
				uniStorm.mistFog = mistFogRainStreaks;
				uniStorm.rainMist = rainMist;

				uniStorm.snow = snow;
				uniStorm.snowMistFog = snowMistFogSnowDust;
				uniStorm.lightningSpawn = lightningSpawn;
				uniStorm.cameraThing = cameraThing;
				// Fog is turned on only for the detailed cloud sky. Other sky types do not turn it
				// off.
				if (QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.UnicloudDetailed) {
					RenderSettings.fog = true;
					uniStorm.useUnityFog = true;
				}
				// Activation comes last, after every reference above has been assigned.
				privUniStorm.SetActive (true);
			} else {
				if (QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.UnicloudDetailed) {
					RenderSettings.fog = true;
					uniStorm.useUnityFog = true;
				}
			}
		}
	}

	private void SetShadow (LightShadows shadow)
	{
		// Null entries are skipped because any of the three lights may be unassigned.
		Light[] lights = getUniStormLights ();
		for (int i=0; i<lights.Length; i++) {
			if (lights [i] != null) {
				lights [i].shadows = shadow;
			}
		}
	}

	public Light[] getUniStormLights ()
	{
		// Before the weather system exists this returns an empty array, so SetShadow does nothing.
		if (uniStorm == null) {
			return new Light[0];
		}
		// Always three entries in the order sun, moon, light source, and any of them can be null.
		return new Light[3]{ uniStorm.sun, uniStorm.moon, uniStorm.lightSource };
	}

	public void ChangeWeather (WeatherType weatherType)
	{
		// The global weather is stored even when no weather system exists yet. SetSkyQuality reads
		// it in its own switch when it builds one later.
		SmartFoxManager.weather = weatherType;
		if (uniStorm != null) {
			switch (SmartFoxManager.weather) {
			case WeatherType.Rain:
				uniStorm.temperature = 60;
				uniStorm.weatherForecaster = 3;
				break;
			case WeatherType.Snow:
				uniStorm.temperature = 25;
				uniStorm.weatherForecaster = 3;
				break;
			// Any weather other than rain or snow resets the system to temperature 60 with
			// forecaster 4.
			default:
				uniStorm.temperature = 60;
				uniStorm.weatherForecaster = 4;
				break;
			}
		}
	}

	public void SetTerrainQuality (QualityManager.TerrainType terrainType, TerrainWeatherType weatherType, bool trees)
	{
		if (waterLakes != null) {
			// Lakes are switched on only for rain or snow. For other weather their active state is
			// left as it was.
			if (weatherType == TerrainWeatherType.Rain || weatherType == TerrainWeatherType.Snow) {
				waterLakes.SetActive (true);
			}
		}

		// The detailed terrain is loaded only once. Before that, every object in the terrains
		// array is destroyed and its slot set to null.
		if (privDetailedTerrain == null) {
			for (int i=0; i<terrains.Length; i++) {
				if (terrains [i] != null) {
					DestroyImmediate (terrains [i]);
					terrains [i] = null;
				}
			}
			privDetailedTerrain = (GameObject)LoadFromCache (detailedTerrain);
			privDetailedTerrain.transform.parent = transform;
		}
		
		Terrain terrain = privDetailedTerrain.GetComponent<Terrain> ();
		// Tree draw distance is 2000 when trees are enabled and 0 otherwise, which hides them.
		terrain.treeDistance = trees ? 2000 : 0;
	}

	private Texture2D LoadTerrainFromCache (string weather, string terrainName)
	{
		// The path is the terrain name and weather joined by an underscore, for example terrain
		// "hills" with weather "rain" loads "terraintextures/hills_rain".
		return Resources.Load<Texture2D> ("terraintextures/" + terrainName + "_" + weather);
	}

	/// <summary>
	/// First tries Resources.Load on the path as given. Next it tries the main asset bundle by the
	/// path's last segment, using type t if one is given. Finally it tries the same path under
	/// "assetBund/", "assetBund/assetBund/" and "assetBund/assetBund/airplanes/". The first
	/// non-null result wins; if every step fails, an error is logged and null is returned.
	/// </summary>
	public Object LoadFromCache (string resource, System.Type t)
	{
		Object asset = Resources.Load (resource);

		if ((asset == null) && (SmartFoxManager.wwwMainAssetBundle != null)) {

			if (t == null) {
				asset = SmartFoxManager.wwwMainAssetBundle.LoadAsset (LastWord (resource));
			} else {
				asset = SmartFoxManager.wwwMainAssetBundle.LoadAsset (LastWord (resource), t);
			}
		}

		if (asset == null) {
			asset = Resources.Load ("assetBund/" + resource);
		}

		if (asset == null) {
			asset = Resources.Load ("assetBund/assetBund/" + resource);
		}

		if (asset == null) {
			asset = Resources.Load ("assetBund/assetBund/airplanes/" + resource);
		}

		if (asset == null) {
			Debug.LogError ("resource loading failed:" + resource);
		}

		return asset;
	}

	public Object LoadFromCache (string resource)
	{
		// Returns an instantiated copy rather than the asset itself, and callers cast it to
		// GameObject. If every lookup failed, Instantiate is given null and throws.
		return Instantiate (LoadFromCache (resource, null));
	}

	private string LastWord (string path)
	{
		// "a/b/prefab" gives "prefab". A path with no slash is returned whole.
		string[] words = path.Split ('/');
		return words [words.Length - 1];
	}

}
