/*
 * Keeps a set of particle-emitter clouds around this object and drives their shared clock. New
 * spawns the clouds at random offsets. LoadWeather picks a day or sunset tint once, through the
 * static flag. In single player it then emits each cloud's particles; in multiplayer it positions
 * the clouds and places their particles from the "clouds" text resource. Update sets the
 * material's render queue and colour, then pushes one elapsed time to every MoveCloudC, which
 * computes its own position from it.
 */
using UnityEngine;
using System.Globalization;

public class CloudC : MonoBehaviour {

	public TerrainManager terrainManager;
	public Transform airplane;
	public Transform cloud;
	public Material cloudMaterial;
	public int dist = 0;
	public int amount = 0;

	/// <summary>
	/// True when no "BaseGame" object exists; textures then come from Resources instead of the
	/// GameManager cache.
	/// </summary>
	bool speedTesting;

	[SerializeField]
	MoveCloudC[] clouds;
	public float heightRandom = 100;
	public float randomMovement = 4;

	bool isSunset = true;
	public MoveCloudC[] getClouds () {
		return clouds;
	}
	/// <summary>
	/// Static, so the tint is chosen once and shared by every CloudC instance, not once per object.
	/// </summary>
	static bool weatherSet = false;
	
	/// <summary>
	/// Reference point for the elapsed time sent to clouds; MoveTimeForward shifts it earlier.
	/// </summary>
	System.DateTime timeStart = System.DateTime.Now;

	private Texture2D LoadFromCache(string resourcePath) {

		if (speedTesting) {
			return (Texture2D) Resources.Load (resourcePath);
		} else {
			return (Texture2D) GameManager.Instance().LoadFromCache (resourcePath);
		}
	}

	public void SetSunset () {
		speedTesting = GameObject.Find ("BaseGame") == null;
		cloudMaterial.SetColor("_Color", new Color(253f/255, 216f/255, 180f/255));
		
		if (QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.NoClouds) {
		}
		
	}
	public void SetDayTime () {
		cloudMaterial.SetColor("_Color", Color.white);
		
		if (QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.NoClouds) {
		}
		
	}
	public void LoadWeather(){
		if (!SmartFoxManager.IsMultiplayer) {

			if (!weatherSet) {
				weatherSet = true;
				// Single player is sunset unless the weather is None.
				if (SmartFoxManager.weather == WeatherType.None) {
					isSunset = false;
				}
				if(!isSunset){
					SetDayTime ();
				}else{
					SetSunset ();
				}
			}
			for (int i = 0; i < clouds.Length; i++) {
				clouds [i].GetComponent<ParticleEmitter>().Emit();
			}
		} else {// multi player
			if (!weatherSet) {
				weatherSet = true;
				// Rain keeps the default sunset; any other weather turns to day when
				// Random.Range(0,2), which returns 0 or 1, gives 0.
				if (SmartFoxManager.weather != WeatherType.Rain) {
					if(Random.Range (0,2) == 0) isSunset = false;
				}

				cloudMaterial.mainTexture = (Texture)LoadFromCache ("DayCloud");

				if(!isSunset){
					SetDayTime ();
				}else{
					SetSunset ();
				}
				
			}

			// "emit" lines give a cloud's x y z in parts 1 to 3, its dist in part 5 and its speed
			// in part 6; part 4 is not read. Any other line is "x y z size" and emits one particle
			// with energy 3 into clouds[cloudNr], the cloud the next "emit" line will position.
			TextAsset txt = (TextAsset) GameManager.Instance().LoadFromCache("clouds");

			string[] lines = txt.text.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
			int cloudNr = 0;
			bool exceedsArraySize = false;
			foreach (string line in lines) {
				if(!exceedsArraySize){
					string[] parts = line.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
					if(parts[0] == "emit"){
						clouds [cloudNr].transform.position = new Vector3(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
						clouds [cloudNr].dist = int.Parse(parts[5]);
						clouds [cloudNr].randomSpeed = float.Parse(parts[6], CultureInfo.InvariantCulture);
						// With three clouds, the third "emit" line fills slot 2 and sets the flag,
						// so every later line is ignored.
						if(cloudNr < clouds.Length -1 )cloudNr++; else  {
							Debug.Log ("this was out of bound, skip");
							exceedsArraySize = true;
						}
					}else{

						float size = float.Parse(parts[3], CultureInfo.InvariantCulture);
						clouds [cloudNr].GetComponent<ParticleEmitter>().Emit(new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture)), Vector3.zero, size, 3, Color.white);
						
					}
				}
			}
		}
		Debug.Log ("clouds generated");
	}
	void Start() {
		speedTesting = GameObject.Find ("BaseGame") == null;

		MoveTimeForward (SmartFoxManager.gameBegins);
	}

	public void New () {
		DeleteClouds ();

		clouds = new MoveCloudC[amount];
		for (int i = 0; i < clouds.Length; i++) {
			// The int overload of Random.Range excludes its upper bound horizontally; heightRandom
			// uses the float overload, which includes it.
			Transform spawnedCloud = (Transform) ObjectInstantiator.Instantiate (cloud, transform.position + new Vector3 (Random.Range (-dist, dist), Random.Range (-heightRandom, heightRandom), Random.Range (-dist, dist)), transform.rotation);
			spawnedCloud.parent = transform;
			MoveCloudC mCloud = (MoveCloudC) spawnedCloud.GetComponent( "MoveCloudC" );
			mCloud.GetComponent<ParticleEmitter>().Emit();
			mCloud.dist = dist;
			// Speed lies between 0.1 and randomMovement, in units per second of shared time.
			mCloud.randomSpeed = Random.Range (0.1f, randomMovement);
			clouds[i] = mCloud;
		}
	}

	public void DeleteClouds () {
		for (int i = 0; i < clouds.Length; i++) {
			// DestroyImmediate removes the objects within this call, so New can repopulate right
			// away.
			DestroyImmediate (clouds[i].gameObject);
		}
		clouds = new MoveCloudC[0];
	}
	public void MoveTimeForward(int timeAgoMilliseconds){
		// Backdating by 5000 ms makes the first reported time about 5 seconds.
		System.TimeSpan diff = new System.TimeSpan (0,0,0,0,timeAgoMilliseconds);
		timeStart = timeStart.Subtract(diff);
	}
	void Update() {
		if (!speedTesting && QualityManager.Instance.qualityLevel.terrain == QualityManager.TerrainType.Super) {
			// Queue 4000 draws after the transparent range while the airplane is above a point 100
			// units below this object; otherwise 2800 draws before it.
			if(transform.position.y-100 < airplane.position.y){
				cloudMaterial.renderQueue = 4000;
			}else{
				cloudMaterial.renderQueue = 2800;
			}
		}
		if (terrainManager.uniStorm != null && QualityManager.Instance.qualityLevel.sky != QualityManager.SkyType.NoClouds) {
			// When UniStorm is present, its cloud colour replaces the day or sunset tint every
			// frame.
			cloudMaterial.SetColor("_Color", terrainManager.uniStorm.getCurrentCloudColor());
		}
    	// Wall-clock time rather than frame deltas, so positions depend only on the backdated
    	// start.
    	double timeInSeconds = (System.DateTime.Now - timeStart).TotalSeconds;
		for (int i = 0; i < clouds.Length; i++) {
			clouds[i].timeInSeconds = timeInSeconds;
		}
	}
}
