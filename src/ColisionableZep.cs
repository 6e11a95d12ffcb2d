/// <summary>
/// A zeppelin whose hull is protected until both its fans are down.
/// </summary>
public interface ColisionableZep
{
	void OneDown();
	bool IsProtected();
}
