/// <summary>
/// Adds no members of its own to ModeDescription; a distinct type.
/// </summary>
public class BombCarriersDescription : ModeDescription
{
}
