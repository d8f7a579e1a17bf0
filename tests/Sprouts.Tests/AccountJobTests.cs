using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

// The player's account jobs: logging in with the server down, changing the name, the settings.
public class AccountJobTests
{
	// From a fresh start to the lobby, the greeting closed.
	const string Lobby = LobbyTests.ToLobby + "press GreetingPopup.OnClosePressed\n";

	static string LastScreen(string output) { return output.Substring(output.LastIndexOf("[screen] scene:")); }

	// Job 1: with the API server down, or answering with something else than its JSON, a new account can't be created: the login
	// screen shows the connection warning.
	// An account that logged in before goes on offline to the lobby with what it saved; "play online" then fails with a warning.
	[Fact]
	public void LoginWithTheServerDownWarnsANewAccountAndTakesAReturningOneOffline()
	{
		string fresh = HostRun.Run("wait 6\nscreen\nquit\n", 120, "--no-servers");
		Assert.Contains("[screen] scene: 1.Login\n[screen] popups: WarningPopup\n", fresh.Replace("\r", ""));
		Assert.Contains("[screen] text WarningPopup/msg: Your account could not be created. Check your connection and try again.", fresh);

		// An API address that answers with a web page in place of the server's JSON warns the same way.
		int port = World.FreePort();
		var page = new HttpListener();
		page.Prefixes.Add($"http://127.0.0.1:{port}/");
		page.Start();
		new Thread(() =>
		{
			while (page.IsListening)
			{
				HttpListenerContext c;
				try { c = page.GetContext(); } catch (Exception) { return; }
				byte[] body = Encoding.UTF8.GetBytes("<html><body>Service unavailable</body></html>");
				c.Response.OutputStream.Write(body, 0, body.Length);
				c.Response.Close();
			}
		}) { IsBackground = true }.Start();
		string paged;
		try { paged = HostRun.Run("wait 6\nscreen\nquit\n", 120, "--api-port", port.ToString(), "--no-servers"); }
		finally { page.Stop(); }
		Assert.Contains("[screen] text WarningPopup/msg: Your account could not be created. Check your connection and try again.", paged);

		string data = Path.Combine(Path.GetTempPath(), "sprouts-test-" + Guid.NewGuid().ToString("N"));
		HostRun.Run(LobbyTests.ToLobby + "quit\n", 120, "--data", data);
		string offline = HostRun.Run("wait 6\nscreen\npress GreetingPopup.OnClosePressed\npress UICheckInternet.OnPlayOnlinePressed\nwait 1\nscreen\nquit\n",
			120, "--data", data, "--no-servers");
		Assert.Contains("Login ERR_NETWORK", offline);
		Assert.Contains("[screen] scene: 2.Lobby\n[screen] popups: \n", offline.Replace("\r", ""));
		Assert.Contains("[screen] text LobbyStage/userName: Sprout1001", offline);
		Assert.Contains("[screen] text LobbyStage/nextPvEStage: Coming soon", offline);
		string retry = LastScreen(offline);
		Assert.Contains("[screen] popups: WarningPopup\n", retry.Replace("\r", ""));
		Assert.Contains("[screen] text WarningPopup/title: Connection error", retry);
	}

	// Job 3: the name from the settings refuses an empty name; from the lobby a name over 16 characters is cut to 16 by the
	// field (as ChangePopup sets it) and the server's answer renames the player in the lobby.
	[Fact]
	public void ChangeNameRefusesAnEmptyNameAndCutsALongOne()
	{
		string output = HostRun.Run(Lobby + "press LobbyStage.OnSettingPressed\npress SettingPopup.OnChangeNamePressed\npress ChangePopup.inputAccount.set_text\n"
			+ "press ChangePopup.OnChangePressed\nscreen\npress WarningPopup.OnClosePressed\npress ChangePopup.OnClosePressed\npress SettingPopup.OnClosePressed\n"
			+ "press LobbyStage.OnNamePressed\npress ChangePopup.inputAccount.set_text Abcdefghijklmnopqrstu\npress ChangePopup.OnNameChanged\nscreen\n"
			+ "press ChangePopup.OnChangePressed\nwait 1\nscreen\nquit\n");
		string[] screens = output.Split("[screen] scene:");
		string empty = screens[screens.Length - 3], typed = screens[screens.Length - 2], renamed = screens[screens.Length - 1];
		Assert.Contains("[screen] popups: WarningPopup, ChangePopup, SettingPopup", empty);
		Assert.Contains("[screen] text WarningPopup/msg: Please type in your name...", empty);
		Assert.Contains("[screen] text LobbyStage/userName: Sprout1001", typed);
		Assert.Contains("[screen] text ChangePopup/inputAccount: Abcdefghijklmnop\n[screen] text ChangePopup/nameLength: (16/16)", typed.Replace("\r", ""));
		Assert.Contains("[screen] popups: \n", renamed.Replace("\r", ""));
		Assert.Contains("[screen] text LobbyStage/userName: Abcdefghijklmnop\n", renamed.Replace("\r", ""));
	}

	// Job 12: the settings switch music and sound off, change the language (the texts change), unlock all creatures and
	// reset: back to the login, and the next start logs in a new account.
	[Fact]
	public void SettingsSwitchSoundLanguageUnlockAllAndReset()
	{
		string data = Path.Combine(Path.GetTempPath(), "sprouts-test-" + Guid.NewGuid().ToString("N"));
		string output = HostRun.Run(Lobby + "press LobbyStage.OnSettingPressed\nscreen\n"
			+ "press SettingPopup.musicToggle.set_isOn False\npress SettingPopup.OnMusicChanged\npress SettingPopup.sfxToggle.set_isOn False\npress SettingPopup.OnFxChanged\n"
			+ "press SettingPopup.OnClosePressed\npress LobbyStage.OnSettingPressed\npress SettingPopup.OnLanguagePressed\npress LanguagePopup.OnFrenchPressed\n"
			+ "press LanguagePopup.OnClosePressed\npress SettingPopup.OnUlockAllCreatures\nwait 1\nscreen\npress SettingPopup.OnResetPressed\nwait 1\nscreen\nwait 8\nscreen\nquit\n",
			120, "--data", data);
		string[] screens = output.Split("[screen] scene:");
		string before = screens[screens.Length - 4], after = screens[screens.Length - 3], login = screens[screens.Length - 2], lobby = screens[screens.Length - 1];
		foreach (string s in new[] { "toggle SettingPopup/musicToggle: on", "toggle SettingPopup/sfxToggle: on", "text SettingPopup/language: English",
			"text LobbyStage/nextPvEStage: Coming soon", "text UICreatures/tfTexts/count: 0/2" })
			Assert.Contains("[screen] " + s, before);
		foreach (string s in new[] { "toggle SettingPopup/musicToggle: off", "toggle SettingPopup/sfxToggle: off", "text SettingPopup/language: Français" })
			Assert.Contains("[screen] " + s, after);
		Assert.Contains("Unlocked all creatures successfully", output);
		Assert.StartsWith(" 1.Login", login);
		Assert.StartsWith(" 2.Lobby", lobby);
		Assert.Equal(5, lobby.Split("[screen] text UICreatures/tfTexts/count: 1/2").Length - 1);
		Assert.Contains("[screen] text UICreatures/tfTexts/count: 2/2", lobby);

		string next = HostRun.Run("wait 6\nscreen\nquit\n", 120, "--data", data);
		Assert.Matches(@"User ID = 1002\s", next);
		Assert.Contains("[screen] text LobbyStage/userName: Sprout1002", next);
	}
}
