/// <summary>
/// Declares no members; it inherits everything from ModeDescription.
/// </summary>
public class DogfightDescription : ModeDescription
{
}
