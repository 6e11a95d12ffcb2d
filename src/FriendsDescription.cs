/// <summary>
/// Adds nothing to ModeDescription; it is only a separate type.
/// </summary>
public class FriendsDescription : ModeDescription
{
}
