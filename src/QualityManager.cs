/*
 * Holds one graphics preset, a Level, in a lazily created singleton and keeps it in PlayerPrefs
 * under qualityKey as eight comma-separated numbers. The qualityLevel getter parses that string
 * once and caches the result, or falls back to a copy of preset Four when the key is absent. The
 * setter and the three Set methods change the cached level and then write all eight fields back. A
 * preset is copied before it is cached, so editing the current level leaves the shared static
 * presets unchanged.
 */
using UnityEngine;

/// <summary>
/// The calibrated graphics preset that drives sky, terrain, trees, clouds, shadows, water and
/// particles, kept in PlayerPrefs.
/// </summary>
public class QualityManager : MonoBehaviour
{
	public enum SkyType { Basic, NoClouds, Huge, UnicloudDetailed }
	public enum TerrainType { Fastest, Super }
	public enum ShadowType { OFF, Projector, Hard, Soft }
	// OFF is the simple water.
	public enum WaterType { High, Medium, Low, OFF }

	public class Level
	{
		public SkyType sky;
		public TerrainType terrain;
		public bool trees;
		public bool clouds;
		public ShadowType shadows;
		public WaterType detailedWater;
		public bool highQualityParticles;
		public bool detailedExplosions;

		public Level(SkyType sky, TerrainType terrain, bool trees, bool clouds, ShadowType shadows, WaterType detailedWater, bool highQualityParticles, bool detailedExplosions)
		{
			this.sky = sky;
			this.terrain = terrain;
			this.trees = trees;
			this.clouds = clouds;
			this.shadows = shadows;
			this.detailedWater = detailedWater;
			this.highQualityParticles = highQualityParticles;
			this.detailedExplosions = detailedExplosions;
		}

		/// <summary>
		/// A shallow copy is fully independent, because every field is an enum or a bool.
		/// </summary>
		public Level Copy()
		{
			return (Level)MemberwiseClone();
		}
	}

	// The presets the calibration tries, cheapest first.
	public static readonly Level One = new Level(SkyType.NoClouds, TerrainType.Fastest, false, false, ShadowType.OFF, WaterType.OFF, false, false);
	public static readonly Level Two = new Level(SkyType.Basic, TerrainType.Fastest, false, true, ShadowType.OFF, WaterType.Low, false, false);
	public static readonly Level Three = new Level(SkyType.Basic, TerrainType.Fastest, true, true, ShadowType.OFF, WaterType.Medium, false, false);
	public static readonly Level Four = new Level(SkyType.Basic, TerrainType.Super, true, true, ShadowType.Projector, WaterType.Medium, true, false);
	public static readonly Level Five = new Level(SkyType.Huge, TerrainType.Super, true, true, ShadowType.Projector, WaterType.High, true, true);
	public static readonly Level Six = new Level(SkyType.Huge, TerrainType.Super, true, true, ShadowType.Hard, WaterType.High, true, true);
	public static readonly Level Seven = new Level(SkyType.UnicloudDetailed, TerrainType.Super, true, true, ShadowType.Soft, WaterType.High, true, true);

	public const string qualityKey = "qualityLevel";

	private static QualityManager instance;
	private Level level;

	public static QualityManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("QualityManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<QualityManager>();
			}
			return instance;
		}
	}

	/// <summary>
	/// Until a level is calibrated, the middle preset stands in.
	/// </summary>
	public Level qualityLevel
	{
		get
		{
			if (level == null)
			{
				level = Four.Copy();
				if (isCalibrated())
				{
					// The field order matches Save: sky, terrain, trees, clouds, shadows, water,
					// particles, explosions. For example, "2,1,1,1,1,0,1,1" rebuilds Five. Fewer
					// than eight parts, or a part that is not a number, throws.
					string[] v = PlayerPrefs.GetString(qualityKey).Split(',');
					level = new Level((SkyType)int.Parse(v[0]), (TerrainType)int.Parse(v[1]), v[2] == "1", v[3] == "1",
						(ShadowType)int.Parse(v[4]), (WaterType)int.Parse(v[5]), v[6] == "1", v[7] == "1");
				}
			}
			return level;
		}
		set
		{
			// Copying keeps the caller's Level, such as a static preset, untouched by later Set
			// calls.
			level = value.Copy();
			Save();
		}
	}

	public bool isCalibrated()
	{
		return PlayerPrefs.HasKey(qualityKey);
	}

	public void SetShadow(bool on)
	{
		// This goes through the getter, so the level is loaded first if needed. Turning shadows on
		// always picks Hard, even if the level had Projector or Soft.
		qualityLevel.shadows = on ? ShadowType.Hard : ShadowType.OFF;
		Save();
	}

	public void SetDetailedWater(bool on)
	{
		qualityLevel.detailedWater = on ? WaterType.High : WaterType.OFF;
		Save();
	}

	public void SetHighQualityParticles(bool on)
	{
		qualityLevel.highQualityParticles = on;
		Save();
	}

	private void Save()
	{
		Level l = qualityLevel;
		// Enums are stored as their int values and bools as 1 or 0.
		PlayerPrefs.SetString(qualityKey, (int)l.sky + "," + (int)l.terrain + "," + (l.trees ? 1 : 0) + "," + (l.clouds ? 1 : 0) + ","
			+ (int)l.shadows + "," + (int)l.detailedWater + "," + (l.highQualityParticles ? 1 : 0) + "," + (l.detailedExplosions ? 1 : 0));
		PlayerPrefs.Save();
	}
}
