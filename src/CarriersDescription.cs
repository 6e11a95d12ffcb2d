/// <summary>
/// A ModeDescription subclass with no members of its own.
/// </summary>
public class CarriersDescription : ModeDescription
{
}
