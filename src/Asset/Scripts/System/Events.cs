// The names of the network events NetworkManager triggers on UnityEventManager.
public class Events
{
	public const string OnPacket = "OnPacket";
	public const string NetworkClose = "NetworkClose";
}
