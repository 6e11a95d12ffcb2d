/// <summary>
/// Sky weather; because None comes first, Rain is 1 here but 0 in TerrainWeatherType.
/// </summary>
public enum WeatherType { None, Rain, Sun, Snow }
