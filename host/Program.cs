// The start: a console program that does the Unity player's part for the game.
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		string script = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--script" && i + 1 < args.Length) script = args[++i];
		}
		TextReader input = script != null ? new StreamReader(script) : Console.In;
		string line;
		while ((line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line == "quit") break;
		}
		Console.WriteLine("quit");
		return 0;
	}
}
