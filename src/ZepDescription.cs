/// <summary>
/// A ModeDescription that adds no members of its own.
/// </summary>
public class ZepDescription : ModeDescription
{
}
