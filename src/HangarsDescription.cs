/// <summary>
/// Declares no members; everything comes from its base, ModeDescription.
/// </summary>
public class HangarsDescription : ModeDescription
{
}
