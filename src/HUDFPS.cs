/*
 * Measures frame rate, lowers or restores visual features to keep play smooth, and can show the
 * rate in an attached GUIText. Every timeInterval seconds, Update averages the frames it has
 * counted. Below 15 it removes one feature per check, above 25 it brings one back, and in between
 * it changes nothing. Awake first enables clouds and trees according to the quality settings.
 */
using System.Collections.Generic;
using UnityEngine;

public class HUDFPS : MonoBehaviour
{
	public static HUDFPS Instance = null;
	
	public float fpsIn5Secs = 50;
	public TerrainManager terrainManager;
	private int framesIn5Secs = 0;
	public SetScreen screenManager;
	public float timeInterval = 5f;
	private float timeIntervalLeft;

	public GameObject clouds;
	public GameObject trees;
	public GameObject shadows;
	public Light[] lights;
	
	private float accum = 0;
	private int frames = 0;
	
	/// Update this often
	public float updateInterval = 0.5F;
	
	private float timeleft;
	
	private void Awake()
	{
		Instance = this;
		if(GameObject.Find("loadingmsg") != null)
		{
			GameObject.Find("loadingmsg").SetActiveRecursively(false);
		}
		
		Debug.Log("Hudfps begin");
		if(QualityManager.Instance.qualityLevel.clouds && clouds != null)
		{
			clouds.SetActive(true);
			clouds.GetComponent<CloudC>().LoadWeather();
		}
		
		if(QualityManager.Instance.qualityLevel.trees && QualityManager.Instance.qualityLevel.terrain != QualityManager.TerrainType.Super && trees != null)
		{
			trees.SetActive(true);
		}
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	/// <summary>
	/// Merges the terrain's UniStorm lights into lights without duplicates and keeps the merged
	/// array for later calls, then applies the shadow mode to each non-null light.
	/// </summary>
	private void SetShadow(LightShadows shadow)
	{
		List<Light> allLights = new List<Light>(lights);
		Light[] uniStormLights = terrainManager.getUniStormLights();
		for(int i = 0; i < uniStormLights.Length; i++)
		{
			if(!allLights.Contains(uniStormLights[i]))
			{
				allLights.Add(uniStormLights[i]);
			}
		}
		lights = allLights.ToArray();
		
		for(int i = 0; i < lights.Length; i++)
		{
			if(lights[i] != null)
			{
				lights[i].shadows = shadow;
			}
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		Debug.Log("hudfps starts");
		timeleft = updateInterval;
		timeIntervalLeft = timeInterval;
	}
	// Update is called once per frame
	private void Update ()
	{
		timeIntervalLeft -= Time.deltaTime;
		++framesIn5Secs;
		
		if(timeIntervalLeft <= 0)
		{
			// Divides by the current interval: 60 frames over 5 seconds gives 12, which is below
			// 15. After a restore sets the interval to 10, the count covers 10 seconds.
			fpsIn5Secs = framesIn5Secs / timeInterval;
			framesIn5Secs = 0;
			timeIntervalLeft = timeInterval;
			
			// The else-if chain drops only the first applicable feature per check, in this order:
			// particles, projector shadows, trees, clouds, then three fewer snow particles,
			// stopping at zero.
			if(fpsIn5Secs < 15)
			{
				// unload the particles
				if(QualityManager.Instance.qualityLevel.highQualityParticles)
				{
				QualityManager.Instance.SetHighQualityParticles(false);
				}
				// unload projectors
				else if(QualityManager.Instance.qualityLevel.shadows == QualityManager.ShadowType.Projector && 
					shadows != null && shadows.active)
				{
					shadows.SetActiveRecursively(false);
					SetShadow(LightShadows.None);
				}
				// unload terrain grass
				else if(QualityManager.Instance.qualityLevel.trees && QualityManager.Instance.qualityLevel.terrain != QualityManager.TerrainType.Super
					&& trees != null && trees.active)
				{
					trees.SetActive(false);
				}
				// unload skybox clouds
				else if(QualityManager.Instance.qualityLevel.clouds && 
					clouds != null && clouds.active)
				{
					
					clouds.SetActive(false);
				}
				// cut down on the # of snow particles
				else if(SmartFoxManager.weather == WeatherType.Snow && QualityManager.Instance.qualityLevel.sky == QualityManager.SkyType.Huge && screenManager != null)
				{
					screenManager.maxsnow = Mathf.Max(0, screenManager.maxsnow - 3);
				}
				
			}
			else if(fpsIn5Secs > 25)
			{
				
				// reload clouds
				if(QualityManager.Instance.qualityLevel.clouds && clouds != null && !clouds.active)
				{
					clouds.SetActive(true);
					timeInterval = 10f;
					timeIntervalLeft = timeInterval;
				}
				// reload trees
				else if(QualityManager.Instance.qualityLevel.trees && QualityManager.Instance.qualityLevel.terrain != QualityManager.TerrainType.Super
					&& trees != null && !trees.active)
				{
					trees.SetActive(true);
					timeInterval = 10f;
					timeIntervalLeft = timeInterval;
				}
				// reload particles
				else if(!QualityManager.Instance.qualityLevel.highQualityParticles)
				{
					QualityManager.Instance.SetHighQualityParticles(true);
					timeInterval = 5f;
					timeIntervalLeft = timeInterval;
				}
				
			}
		}
		
		// This is a separate, shorter readout. Each frame adds timeScale/deltaTime, so a 0.02 s
		// frame at scale 1 adds 50, and the sum is averaged over the frames each updateInterval.
		// Under 10 shows red, under 30 yellow, otherwise green.
		if (GetComponent<GUIText>() && GetComponent<GUIText>().enabled)
		{
			timeleft -= Time.deltaTime;
			accum += Time.timeScale / Time.deltaTime;
			++frames;
			
			// Interval ended - update GUI text and start new interval
			if( timeleft <= 0.0 )
			{
				// display two fractional digits (f2 format)
				float fps = accum / frames;
				string format = string.Format("{0:F2} FPS {1:F2} AVG",
					fps, fpsIn5Secs);
				GetComponent<GUIText>().text = format;
				
				if(fps < 10)
					GetComponent<GUIText>().material.color = Color.red;
				else if(fps < 30)
					GetComponent<GUIText>().material.color = Color.yellow;
				else
					GetComponent<GUIText>().material.color = Color.green;
				timeleft = updateInterval;
				accum = 0.0F;
				frames = 0;
			}
		}
	}
}
