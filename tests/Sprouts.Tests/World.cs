using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The tests that run the game's classes in this process share the one player world: set up afresh on a new data folder,
// and run until a condition holds.
public static class World
{
	public static void Setup(string sceneTable = "{\"version\":\"1.0.0\",\"scenes\":{\"World\":[]}}")
	{
		string root = AppContext.BaseDirectory;
		// Walks up from the test output folder to the first one holding Resources/Data; if none
		// exists, root becomes null and Path.Combine throws.
		while (!Directory.Exists(Path.Combine(root, "Resources", "Data")))
			root = Path.GetDirectoryName(root);
		string dir = Path.Combine(Path.GetTempPath(), "sprouts-world-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "scenes.json"), sceneTable);
		Player.Setup(Path.Combine(root, "Resources"), Path.Combine(dir, "data"), Path.Combine(dir, "scenes.json"), null);
		// a scene of its own: what an earlier test left in its scene (a stage still listening to the game's events) goes
		if (sceneTable.Contains("\"World\""))
			Player.LoadScene("World");
	}

	public static void RunUntil(Func<bool> done, double seconds = 10)
	{
		var clock = Stopwatch.StartNew();
		while (!done() && clock.Elapsed.TotalSeconds < seconds)
		{
			Player.RunFrame();
			Thread.Sleep(5);
		}
		// Checks again after the time limit so an unmet condition fails the test rather than
		// passing quietly.
		Assert.True(done());
	}

	public static int FreePort()
	{
		// Port 0 asks the OS to pick an unused port.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}
