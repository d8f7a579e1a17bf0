using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;

// Runs the start (the host) as a process with a script and a fresh data folder, and returns what it printed.
public static class HostRun
{
	/// <summary>
	/// Per thread, so tests running in parallel don't read each other's exit code.
	/// </summary>
	[ThreadStatic] static int s_ExitCode;

	// The exit code of the last run on this thread.
	public static int LastExitCode { get { return s_ExitCode; } }

	public static string Run(string script, int timeoutSeconds = 120, params string[] options)
	{
		return Run(null, script, timeoutSeconds, options);
	}

	// The same with environment variables for the host process (e.g. the Facebook stand-in's test identity).
	public static string Run(IDictionary<string, string> environment, string script, int timeoutSeconds = 120, params string[] options)
	{
		// A fresh folder per run, so no saved state carries over from another test.
		string dir = Path.Combine(Path.GetTempPath(), "sprouts-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		string scriptFile = Path.Combine(dir, "script.txt");
		File.WriteAllText(scriptFile, script);
		string hostDll = Path.Combine(AppContext.BaseDirectory, "Host.dll");
		var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = AppContext.BaseDirectory };
		if (environment != null) foreach (var pair in environment) psi.Environment[pair.Key] = pair.Value;
		psi.ArgumentList.Add(hostDll);
		psi.ArgumentList.Add("--data"); psi.ArgumentList.Add(Path.Combine(dir, "data"));
		psi.ArgumentList.Add("--script"); psi.ArgumentList.Add(scriptFile);
		// servers on free ports unless the test names them
		if (Array.IndexOf(options, "--api-port") < 0) { psi.ArgumentList.Add("--api-port"); psi.ArgumentList.Add("0"); }
		if (Array.IndexOf(options, "--pvp-port") < 0) { psi.ArgumentList.Add("--pvp-port"); psi.ArgumentList.Add("0"); }
		// The test's own options come after the defaults.
		foreach (string option in options) psi.ArgumentList.Add(option);
		using var p = Process.Start(psi);
		// Stderr is read asynchronously while stdout is read to the end, so neither pipe fills and
		// blocks the host.
		var err = p.StandardError.ReadToEndAsync();
		string output = p.StandardOutput.ReadToEnd();
		// On timeout the whole process tree is killed and the output so far goes into the
		// exception.
		if (!p.WaitForExit(timeoutSeconds * 1000)) { p.Kill(true); throw new TimeoutException(output); }
		s_ExitCode = p.ExitCode;
		// Stderr is appended after stdout, not interleaved with it.
		return output + err.Result;
	}

	// A fresh data folder with an account taken to the lobby (by LobbyTests.ToLobby, or the script given), then its account on the API
	// server (the saved state) changed, for the runs that follow; where the game has no way to get there in a test's time.
	public static string LobbyAccount(Action<JsonNode> change, string toLobby = LobbyTests.ToLobby)
	{
		string data = Path.Combine(Path.GetTempPath(), "sprouts-test-" + Guid.NewGuid().ToString("N"));
		Run(toLobby + "quit\n", 120, "--data", data);
		string file = Path.Combine(data, "api-server.json");
		JsonNode state = JsonNode.Parse(File.ReadAllText(file));
		// 1001 is the account a fresh run creates (its name shows as Sprout1001).
		change(state["accounts"]["1001"]);
		File.WriteAllText(file, state.ToJsonString());
		return data;
	}
}
