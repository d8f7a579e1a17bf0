// The start: a console program that does the Unity player's part for the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string script = null, data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sprouts");
		string apiPort = "17480", pvpPort = "17481";
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--script") script = args[++i];
			else if (args[i] == "--data") data = args[++i];
			else if (args[i] == "--api-port") apiPort = args[++i];
			else if (args[i] == "--pvp-port") pvpPort = args[++i];
		}
		// The game's Resources folder: beside Host.dll, or in a folder above it (the source tree).
		string resources = AppContext.BaseDirectory;
		while (resources != null && !Directory.Exists(Path.Combine(resources, "Resources")))
			resources = Path.GetDirectoryName(resources.TrimEnd(Path.DirectorySeparatorChar));
		if (apiPort == "0") apiPort = FreePort();
		if (pvpPort == "0") pvpPort = FreePort();
		Player.Setup(Path.Combine(resources ?? ".", "Resources"), Path.GetFullPath(data), Path.Combine(AppContext.BaseDirectory, "scenes.json"),
			new Dictionary<string, string> { { "{apiPort}", apiPort }, { "{pvpPort}", pvpPort } });
		// The game's two servers on loopback; a port already taken is taken by another start's servers, which this one shares.
		// --no-servers: the game is told the ports, but no server listens there (the servers are down).
		bool noServers = Array.IndexOf(args, "--no-servers") >= 0;
		PvPServer pvp = noServers ? null : new PvPServer();
		ApiServer api = null;
		try { if (pvp != null) pvp.Start(int.Parse(pvpPort)); }
		catch (SocketException) { pvp = null; Debug.Log("PvP server: port " + pvpPort + " in use, sharing it"); }
		try { if (!noServers) api = ApiServer.Start(int.Parse(apiPort), int.Parse(pvpPort), Application.version, Path.GetFullPath(data)); }
		catch (HttpListenerException) { Debug.Log("API server: port " + apiPort + " in use, sharing it"); }
		Player.LoadScene("1.Login");
		TextReader input = script != null ? new StreamReader(script) : Console.In;
		string line;
		while ((line = input.ReadLine()) != null && Player.RunCommand(line))
		{
		}
		Player.Quit();
		if (api != null) api.Stop();
		if (pvp != null) pvp.Stop();
		return 0;
	}

	static string FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port.ToString();
	}
}
