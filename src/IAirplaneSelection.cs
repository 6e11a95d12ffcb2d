/// <summary>
/// The hangar menu an AirPlaneInfo belongs to.
/// </summary>
public interface IAirplaneSelection
{
	bool IsSinglePlayer { get; }
	SpriteText YouHaveLb { get; }
}
