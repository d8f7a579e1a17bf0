using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
	// Issue 12: a fresh data folder shows the login splash, logs in a new account on the API stand-in (its id kept in
	// PlayerPrefs) and, the account being new, moves to the tutorial; a second start logs in the same account.
	[Fact]
	public void FreshStartLogsInANewAccountAndTheSecondStartTheSame()
	{
		string data = Path.Combine(Path.GetTempPath(), "sprouts-test-" + Guid.NewGuid().ToString("N"));
		string first = HostRun.Run("screen\nwait 5\nscreen\nquit\n", 120, "--data", data);
		Assert.Contains("[screen] scene: 1.Login\n[screen] popups: \n[screen] text LoginStage/systemMsg: Loading information...", first.Replace("\r", ""));
		Assert.Contains("[screen] text LoginStage/version: Ver 1.0.0", first);
		string sn = Regex.Match(first, @"RequestLogin=0,(\w+)").Groups[1].Value;
		Assert.Matches(@"User ID = 1001\s", first);
		Assert.Contains("\"SPROUTS_ACCOUNT_SN\":{\"t\":\"string\",\"v\":\"" + sn + "\"}", File.ReadAllText(Path.Combine(data, "playerprefs.json")));
		Assert.Contains("[screen] scene: 3.Play", first);
		Assert.Equal(0, HostRun.LastExitCode);

		string second = HostRun.Run("wait 3\nquit\n", 120, "--data", data);
		Assert.Contains("RequestLogin=0," + sn, second);
		Assert.Matches(@"User ID = 1001\s", second);
	}
}
