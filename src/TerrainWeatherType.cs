/// <summary>
/// The terrain's weather look; SmartFoxManager.terrain starts at Sun.
/// </summary>
public enum TerrainWeatherType { Rain, Sun, Snow }
