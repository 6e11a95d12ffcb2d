/// <summary>
/// A ModeDescription subclass that declares no members of its own.
/// </summary>
public class FlagDescription : ModeDescription
{
}
