// Stand-in for the UniStorm weather asset: it keeps its settings and runs the clock of the day,
// from which the cloud colour is taken (a game addition, as is the plane it follows).
using UnityEngine;

public class UniStormWeatherSystem_C : MonoBehaviour
{
	public float startTimeNumber;
	public bool staticWeather;
	public bool timeStopped;
	public float dayLength = 1;
	public int yearCounter, monthCounter, hourCounter, minuteCounter;
	public float temperature;
	public int weatherForecaster;
	public ParticleSystem rain, rainSplashes, rainMist, snow, snowMistFog;
	public GameObject mistFog;
	public Transform lightningSpawn;
	public GameObject cameraThing;
	public bool useUnityFog;
	public Light sun, moon, lightSource;
	// Fraction of the day, 0 = midnight.
	public float startTime;
	public MonoBehaviour movingAirplane;

	// The asset's prefab holds its sun, moon and lightning light.
	void Awake()
	{
		if (sun == null) sun = Light("Sun");
		if (moon == null) moon = Light("Moon");
		if (lightSource == null) lightSource = Light("Lightning");
	}
	Light Light(string name)
	{
		GameObject go = new GameObject(name, typeof(Light));
		go.transform.parent = transform;
		return go.GetComponent<Light>();
	}

	void Start()
	{
		startTime = startTimeNumber > 0 ? startTimeNumber / 24f : (hourCounter + minuteCounter / 60f) / 24f;
	}

	void Update()
	{
		if (timeStopped) return;
		startTime = (startTime + Time.deltaTime / (dayLength * 60f)) % 1f;
	}

	/// <summary>White at noon, dark at midnight.</summary>
	public Color getCurrentCloudColor()
	{
		float light = Mathf.Clamp01(0.2f + Mathf.Sin(startTime * Mathf.PI));
		return new Color(light, light, light, 1);
	}
}
