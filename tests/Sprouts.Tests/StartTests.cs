using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
	// A fresh data folder shows the login splash, logs in a new account on the API stand-in (its id kept in
	// PlayerPrefs) and, the account being new, moves to the tutorial; a second start logs in the same account.
	[Fact]
	public void FreshStartLogsInANewAccountAndTheSecondStartTheSame()
	{
		string data = Path.Combine(Path.GetTempPath(), "sprouts-test-" + Guid.NewGuid().ToString("N"));
		// Seventy-five screens 0.02 seconds apart catch each loading message in turn.
		string first = HostRun.Run("screen\n" + string.Concat(Enumerable.Repeat("wait 0.02\nscreen\n", 75)) + "wait 4\nscreen\nquit\n", 120, "--data", data);
		// Carriage returns are removed so the multi-line check also holds with Windows line ends.
		Assert.Contains("[screen] scene: 1.Login\n[screen] popups: \n[screen] text LoginStage/systemMsg: Loading information...", first.Replace("\r", ""));
		Assert.Contains("[screen] text LoginStage/version: Ver 1.0.0", first);
		// The bar starts empty, so each step's message shows in turn
		int llamas = first.IndexOf("systemMsg: Searching for Llamas..."), waking = first.IndexOf("systemMsg: Waking up creatures...");
		Assert.True(llamas >= 0 && waking > llamas && first.IndexOf("systemMsg: Painting the landscape...") > waking);
		// The guest login has the form "RequestLogin=0,". StoreJobTests shows "1," followed by the
		// Facebook id.
		string sn = Regex.Match(first, @"RequestLogin=0,(\w+)").Groups[1].Value;
		Assert.Matches(@"User ID = 1001\s", first);
		Assert.Contains("\"SPROUTS_ACCOUNT_SN\":{\"t\":\"string\",\"v\":\"" + sn + "\"}", File.ReadAllText(Path.Combine(data, "playerprefs.json")));
		Assert.Contains("[screen] scene: 3.Play", first);
		Assert.Equal(0, HostRun.LastExitCode);

		// The same data folder, so the saved account id is reused.
		string second = HostRun.Run("wait 3\nquit\n", 120, "--data", data);
		Assert.Contains("RequestLogin=0," + sn, second);
		Assert.Matches(@"User ID = 1001\s", second);
	}
}
