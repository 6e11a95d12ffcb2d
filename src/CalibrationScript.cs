/*
 * Benchmarks the device by stepping through quality presets and keeps the highest one that holds
 * at least 25 FPS. Start sets a baseline and schedules loadingDisplay; every 8 seconds
 * loadingDisplay shows a loading text and, 0.1 s later, calls the method named "quality" plus
 * nextLevel. Each step first checks the frame rate of the preset that just ran, stops through
 * qualityDone if it is too low, and otherwise saves the passed preset, applies the next one,
 * appends the measured FPS to strings and restarts the frame counter. qualityDone finally waits 4
 * seconds and loads the next scene.
 */
using UnityEngine;

public class CalibrationScript : MonoBehaviour {
	public AirplaneGun airplaneGun;
	public Transform redBaron,cameraPosition,myCamera;
	public GameObject pathCamera,pathCameraTarget;
	public TerrainManager terrainManager;
	public SpriteText messages;
	public GameObject snow;
	public WaterManager waterManager;
	public CloudC clouds;
	public TreesC trees;
	public GameObject parachuter,airplane;
	public ParticleSystem airplaneExplosion;
	public Light[] lights;
	public GameObject[] activateTrees;
	private MoveCloudC[] cloudsC;
	/// <summary>
	/// minFps is the pass mark each step checks; updateInterval is the length of the on-screen
	/// colour sample in seconds.
	/// </summary>
	private float minFps = 25f, updateInterval = 0.5f, fpsIn5Secs=50;
	private int framesIn5Secs; 
	/// <summary>
	/// timeBetweenLevels is both the delay before the next step and the divisor for the frame
	/// count.
	/// </summary>
	private float accum=0, timeleft,timeBetweenLevels=8f;
	private int frames=0;
	private string strings;
	private int lineHeight=20;
	/// <summary>
	/// Joined to "quality" to pick the next step method by name, so it must match a method such as
	/// qualityTwo.
	/// </summary>
	private string nextLevel="One";
	private float textHeight;
	private float timeInterval;
	
	/// <summary>
	/// Forces a low baseline of rain weather, basic sky and fastest terrain before the first step.
	/// </summary>
	void Awake(){
		SmartFoxManager.terrain=TerrainWeatherType.Rain;
		terrainManager.SetSkyQuality(QualityManager.SkyType.Basic);
		terrainManager.SetTerrainQuality(QualityManager.TerrainType.Fastest,TerrainWeatherType.Rain,false);
		textHeight = GetComponent<GUIText>().pixelOffset.y;
	}
	
	void Start () {
		strings=string.Empty;
		clouds.SetSunset();
		cloudsC=clouds.getClouds();
		timeleft = updateInterval;
		messages.Text=LanguageScript.Instance.getLanguage("Calibration1");
		waterManager.enableFastestWater();
		nextLevel="One";
		Invoke("loadingDisplay",timeBetweenLevels);
		startCounter(timeBetweenLevels);
	}
	/// <summary>
	/// First step has no FPS check; it stores preset One, turns on the airplane and starts the gun
	/// fire loop one second later.
	/// </summary>
	public void qualityOne(){
		QualityManager.Instance.qualityLevel=QualityManager.One;
		terrainManager.SetSkyQuality(QualityManager.Two.sky);
		messages.Text=LanguageScript.Instance.getLanguage("Calibration2");
		airplane.SetActive(true);
		nextLevel="Two";
		Invoke("loadingDisplay",timeBetweenLevels);
		startCounter(timeBetweenLevels);
		Invoke("FireAirplaneGun",1f);
	}
	public void qualityTwo(){
		// Example: 180 frames counted over the 8-second interval give 22.5 FPS, under 25, so
		// calibration ends here with the previous preset kept.
		if (this.getFpsInInterval() < minFps) {Debug.Log("fps under limit:"+this.getFpsInInterval());qualityDone();  return;}
		messages.Text=LanguageScript.Instance.getLanguage("Calibration3");
		parachuter.SetActive(true);
		// GameObject.Find only finds active objects, so all four terrain pieces must be active
		// here.
		GameObject.Find("terrain1").GetComponent<Renderer>().material.shader = Shader.Find ("Blend 2 Textures");
		GameObject.Find("terrain2").GetComponent<Renderer>().material.shader = Shader.Find ("Blend 2 Textures");
		GameObject.Find("terrain3").GetComponent<Renderer>().material.shader = Shader.Find ("Blend 2 Textures");
		GameObject.Find("terrain4").GetComponent<Renderer>().material.shader = Shader.Find ("Blend 2 Textures");
		terrainManager.SetSkyQuality(QualityManager.Two.sky);
		terrainManager.SetTerrainQuality(QualityManager.Two.terrain, TerrainWeatherType.Sun,QualityManager.Two.trees);
		trees.gameObject.SetActive(QualityManager.Two.trees && QualityManager.Two.terrain!=QualityManager.TerrainType.Super);
		waterManager.EnableWater(QualityManager.Two.detailedWater);
		nextLevel="Three";
		Invoke("loadingDisplay",timeBetweenLevels);
		// The FPS recorded here belongs to the level whose settings just ran.
		strings+="Level 1: "+this.getFpsInInterval()+" FPS\n";
		// Moves the text up by one line each time a line is added to strings.
		GetComponent<GUIText>().pixelOffset=new Vector2(GetComponent<GUIText>().pixelOffset.x,GetComponent<GUIText>().pixelOffset.y+lineHeight);
		startCounter(timeBetweenLevels);
	}
	public void FireAirplaneGun(){
		this.airplaneGun.Fire(this.redBaron.position,this.redBaron.forward);
		this.redBaron.GetComponent<AudioSource>().Play();
		// Reschedules itself at a random 0.2–0.6 s gap, so it keeps firing until
		// FireAirplaneGunStop cancels the pending call.
		this.Invoke("FireAirplaneGun",Random.Range(0.2f,0.6f));
	}
	public void FireAirplaneGunStop(){
		this.CancelInvoke("FireAirplaneGun");
	}
	public void qualityThree(){
		if (this.getFpsInInterval() < minFps) {Debug.Log("fps under limit:"+this.getFpsInInterval()); qualityDone();  return;}
		// Preset Two is stored only now, after it has passed the check, so qualityLevel always
		// holds the last preset that passed.
		QualityManager.Instance.qualityLevel=QualityManager.Two;
		messages.Text=LanguageScript.Instance.getLanguage("Calibration4");
		terrainManager.SetSkyQuality(QualityManager.Three.sky);
		terrainManager.SetTerrainQuality(QualityManager.Three.terrain, TerrainWeatherType.Sun,QualityManager.Three.trees);
		waterManager.EnableWater(QualityManager.Three.detailedWater);
		clouds.gameObject.SetActive(true);
		foreach(MoveCloudC cloud in cloudsC){cloud.GetComponent<ParticleEmitter>().Emit();}
		trees.gameObject.SetActive(QualityManager.Three.trees && QualityManager.Three.terrain!=QualityManager.TerrainType.Super);
		airplaneExplosion.enableEmission=true;
		airplaneExplosion.Play(true);
		nextLevel="Four";
		Invoke("loadingDisplay",timeBetweenLevels);
		strings+="Level 2: "+this.getFpsInInterval()+" FPS\n";
		GetComponent<GUIText>().pixelOffset=new Vector2(GetComponent<GUIText>().pixelOffset.x,GetComponent<GUIText>().pixelOffset.y+lineHeight);
		startCounter(timeBetweenLevels);
		// Ends the gun loop started in qualityOne half a second after this level begins.
		Invoke("FireAirplaneGunStop",0.5f);
	}
	public void qualityFour(){
		if (this.getFpsInInterval() < minFps) {Debug.Log("fps under limit:"+this.getFpsInInterval()); qualityDone();  return;}
		QualityManager.Instance.qualityLevel=QualityManager.Three;
		messages.Text=LanguageScript.Instance.getLanguage("Calibration5");
		terrainManager.SetSkyQuality(QualityManager.Four.sky);
		terrainManager.SetTerrainQuality(QualityManager.Four.terrain, TerrainWeatherType.Sun,QualityManager.Four.trees);
		trees.gameObject.SetActive(QualityManager.Four.trees && QualityManager.Four.terrain!=QualityManager.TerrainType.Super);
		waterManager.EnableWater(QualityManager.Four.detailedWater);
		nextLevel="Five";
		Invoke("loadingDisplay",timeBetweenLevels);
		strings+="Level 3: "+this.getFpsInInterval()+" FPS\n";
		GetComponent<GUIText>().pixelOffset=new Vector2(GetComponent<GUIText>().pixelOffset.x,GetComponent<GUIText>().pixelOffset.y+lineHeight);
		startCounter(timeBetweenLevels);
	}
	public void loadingDisplay(){
		messages.Text=LanguageScript.Instance.getLanguage("Loading...");
		Invoke("quality"+nextLevel,0.1f);
	}
	public void qualityFive(){
		if (this.getFpsInInterval() < minFps) {Debug.Log("fps under limit:"+this.getFpsInInterval()); qualityDone();  return;}
		QualityManager.Instance.qualityLevel=QualityManager.Four;
		messages.Text=LanguageScript.Instance.getLanguage("Calibration6");
		terrainManager.SetSkyQuality(QualityManager.Five.sky);
		terrainManager.SetTerrainQuality(QualityManager.Five.terrain, TerrainWeatherType.Rain,QualityManager.Five.trees);
		trees.gameObject.SetActive(QualityManager.Five.trees && QualityManager.Five.terrain!=QualityManager.TerrainType.Super);
		waterManager.EnableWater(QualityManager.Five.detailedWater);
		nextLevel="Six";
		Invoke("loadingDisplay",timeBetweenLevels);
		strings+="Level 4: "+this.getFpsInInterval()+" FPS\n";
		GetComponent<GUIText>().pixelOffset=new Vector2(GetComponent<GUIText>().pixelOffset.x,GetComponent<GUIText>().pixelOffset.y+lineHeight);
		startCounter(timeBetweenLevels);
	}
	public void qualitySix(){
		if (this.getFpsInInterval() < minFps) {Debug.Log("fps under limit:"+this.getFpsInInterval()); qualityDone();  return;}
		pathCamera.SetActive(false);
		pathCameraTarget.SetActive(false);
		// Hands the camera from the path camera to a fixed mount, with local position and rotation
		// reset so it sits on cameraPosition exactly.
		myCamera.parent=cameraPosition;
		myCamera.localPosition=Vector3.zero;
		myCamera.localRotation=Quaternion.identity;
		QualityManager.Instance.qualityLevel=QualityManager.Five;
		messages.Text=LanguageScript.Instance.getLanguage("Calibration7");
		terrainManager.SetSkyQuality(QualityManager.Six.sky);
		trees.gameObject.SetActive(QualityManager.Six.trees && QualityManager.Six.terrain!=QualityManager.TerrainType.Super);
		waterManager.EnableWater(QualityManager.Six.detailedWater);
		terrainManager.SetTerrainQuality(QualityManager.Six.terrain, TerrainWeatherType.Rain,QualityManager.Six.trees);
		this.SetShadow(QualityManager.Six.shadows);
		nextLevel="Seven";
		Invoke("loadingDisplay",timeBetweenLevels);
		strings+="Level 5: "+this.getFpsInInterval()+" FPS\n";
		GetComponent<GUIText>().pixelOffset=new Vector2(GetComponent<GUIText>().pixelOffset.x,GetComponent<GUIText>().pixelOffset.y+lineHeight);
		startCounter(timeBetweenLevels);
	}
	public void qualitySeven(){
		if (this.getFpsInInterval() < minFps) {Debug.Log("fps under limit:"+this.getFpsInInterval()); qualityDone();  return;}
		QualityManager.Instance.qualityLevel=QualityManager.Six;
		messages.Text=LanguageScript.Instance.getLanguage("Calibration8");
		terrainManager.uniStorm.weatherForecaster=3;
		terrainManager.SetSkyQuality(QualityManager.Seven.sky);
		trees.gameObject.SetActive(QualityManager.Seven.trees && QualityManager.Seven.terrain!=QualityManager.TerrainType.Super);
		terrainManager.SetTerrainQuality(QualityManager.Seven.terrain, TerrainWeatherType.Rain,QualityManager.Seven.trees);
		waterManager.EnableWater(QualityManager.Seven.detailedWater);
		this.snow.SetActive(true);
		this.SetShadow(QualityManager.Seven.shadows);
		nextLevel="Eight";
		Invoke("loadingDisplay",timeBetweenLevels);
		strings+="Level 6: "+this.getFpsInInterval()+" FPS\n";
		GetComponent<GUIText>().pixelOffset=new Vector2(GetComponent<GUIText>().pixelOffset.x,GetComponent<GUIText>().pixelOffset.y+lineHeight);
		startCounter(timeBetweenLevels);
	}
	/// <summary>
	/// Merges the UniStorm lights into lights without duplicates and writes the list back, so later
	/// calls reuse the combined set; Hard and Soft map to the Unity shadow types, any other value
	/// turns shadows off.
	/// </summary>
	private void SetShadow(QualityManager.ShadowType sh){
		System.Collections.Generic.List<Light> allLights=new System.Collections.Generic.List<Light>(lights);
		Light[] uniStormLights=this.terrainManager.getUniStormLights();
		for(int k=0;k<uniStormLights.Length;k++){if(!allLights.Contains(uniStormLights[k])){allLights.Add(uniStormLights[k]);}}
		lights=allLights.ToArray();
		
		LightShadows shadows=LightShadows.None;
		
		if(sh==QualityManager.ShadowType.Hard){shadows=LightShadows.Hard;}
		else if(sh==QualityManager.ShadowType.Soft){shadows=LightShadows.Soft;}
		for(int i=0;i<lights.Length;i++){lights[i].shadows=shadows;}
	}
	/// <summary>
	/// Last step: records level 7 and stores preset Seven, then finishes without timing another
	/// level.
	/// </summary>
	public void qualityEight(){
		if (this.getFpsInInterval() < minFps) {Debug.Log("fps under limit:"+this.getFpsInInterval()); qualityDone();  return;}
		strings+="Level 7: "+this.getFpsInInterval()+" FPS\n";
		GetComponent<GUIText>().pixelOffset=new Vector2(GetComponent<GUIText>().pixelOffset.x,GetComponent<GUIText>().pixelOffset.y+lineHeight);
		QualityManager.Instance.qualityLevel=QualityManager.Seven;
		qualityDone();
	}
	public void qualityDone(){
		messages.Text=LanguageScript.Instance.getLanguage("Calibration9");
		Invoke("LoadNext",4f);
	}
	public void LoadNext(){
		// The scene preferences are saved in both branches, though the TV path goes straight to
		// Dogfight and skips the video scene.
		PlayerPrefs.SetString("videotoplay","intro_final");
		PlayerPrefs.SetString("sceneaftervideo","Dogfight");
		PlayerPrefs.Save();
		if (!InputManager.isTV) {Application.LoadLevel("IntroVideo");}else{Application.LoadLevel("Dogfight");}
	}	
	/// <summary>
	/// Resets the frame count at the start of each level; the check runs about 0.1 s after
	/// timeInterval ends, so the count also includes that delay.
	/// </summary>
	private void startCounter(float timeInterval){
		this.timeInterval=timeInterval;
        this.framesIn5Secs=0;
	}
	/// <summary>
	/// Average frame rate since startCounter, from the frames counted in Update divided by the
	/// interval length.
	/// </summary>
	public float getFpsInInterval(){return this.framesIn5Secs/this.timeInterval;}
	
	void Update () {
		// Stops UniStorm's clock once startTime reaches 0.69, so the sky stays fixed during the
		// benchmark.
		if(this.terrainManager.uniStorm)
		if(!this.terrainManager.uniStorm.timeStopped && this.terrainManager.uniStorm.startTime>=0.69f)
			this.terrainManager.uniStorm.timeStopped=true;

		// Counted every frame, whether or not the GUIText exists, for getFpsInInterval.
		this.framesIn5Secs++;
		
		if(GetComponent<GUIText>()){
			if(GetComponent<GUIText>().enabled){
				timeleft -= Time.deltaTime;
				// Averages timeScale/deltaTime per frame; for example 30 frames at 60 FPS each add
				// 60, and 1800/30 gives 60, which shows green.
				accum += Time.timeScale/Time.deltaTime;
				++frames;
				// Interval ended - update text colour and start new interval
				if( timeleft <= 0.0 ){
					float fps = accum/frames;
					if(fps<10) GetComponent<GUIText>().material.color=Color.red; else
					if(fps<30) GetComponent<GUIText>().material.color=Color.yellow;
					else GetComponent<GUIText>().material.color=Color.green;
					timeleft = updateInterval;
					accum = 0.0f;
					frames = 0;
				}
			}
		}
	}
	
}
