/// <summary>
/// The quick-play entry of the server list: the servers outside the zones, as one row.
/// </summary>
public class ServerRandom : ServerInfo
{
}
