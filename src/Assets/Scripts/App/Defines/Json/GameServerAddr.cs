/*
 * Holds a game server's url and port as plain public fields.
 */
using UnityEngine;
using SimpleJSON;

public class GameServerAddr
{	
	public string url;
	public int port;
}
