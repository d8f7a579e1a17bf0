/// <summary>
/// Connection states of the network client, from none to connected.
/// </summary>
public enum enNetworkState
{
	NoConnect,
	TryingConnect,
	Connected,
}
