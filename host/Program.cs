// The start: a console program that does the Unity player's part for the game.
using System;
using System.Collections.Generic;
using System.IO;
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
		Player.Setup(Path.Combine(resources ?? ".", "Resources"), Path.GetFullPath(data), Path.Combine(AppContext.BaseDirectory, "scenes.json"),
			new Dictionary<string, string> { { "{apiPort}", apiPort }, { "{pvpPort}", pvpPort } });
		Player.LoadScene("1.Login");
		TextReader input = script != null ? new StreamReader(script) : Console.In;
		string line;
		while ((line = input.ReadLine()) != null && Player.RunCommand(line))
		{
		}
		Player.Quit();
		return 0;
	}
}
