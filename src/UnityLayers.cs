/// <summary>
/// The project's physics layers.
/// </summary>
public enum UnityLayers { Default = 0, Water = 4, UI = 5, Enemy = 11 }
