using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// InitManager boots the game's data from Resources/Data and checks the app version against version.json.
[Collection("Player")]
public class DataTests
{
	[Fact]
	public void InitManagerLoadsTheTablesAndRefusesAnOlderVersion()
	{
		World.Setup();

		// version.json as the API server serves it, first with a newer version
		int port = World.FreePort();
		var http = new HttpListener();
		http.Prefixes.Add($"http://127.0.0.1:{port}/");
		http.Start();
		string required = "1.2.0";
		new Thread(() =>
		{
			while (http.IsListening)
			{
				HttpListenerContext c;
				// GetContext throws once the listener stops, which ends the thread.
				try { c = http.GetContext(); } catch (Exception) { return; }
				byte[] body = Encoding.UTF8.GetBytes("{\"version\":\"" + required + "\"}");
				c.Response.OutputStream.Write(body, 0, body.Length);
				c.Response.Close();
			}
		}) { IsBackground = true }.Start();
		AuthConfig.VERSION_URL = $"http://127.0.0.1:{port}/s3_1_0_0/version.json";

		// The default creatures are set before InitManager is first used; the new account's three
		// teams come from them.
		Singleton<Configure>.Instance.defaultCreatures = new[] { 101, 201, 301 };
		CheckInternet.SetOnline();
		InitManager manager = InitManager.Instance;
		World.RunUntil(() => InitManager.Initialized);
		manager.Validate();
		// With 1.2.0 required, the running version is refused.
		World.RunUntil(() => !manager.IsAvailableVersion());

		// read back what the loaders built, in their order: PvE stages name AI, creatures and objectives
		PvEData stage = PvEData.GetStage(1);
		Assert.Equal("pve_stage_1", stage.name);
		Assert.Equal("ai_pve_easy", stage.aiData.name);
		Assert.Equal(3, stage.localCreatures.Count);
		Assert.Equal(OBJECTIVE_TYPE.GEM, stage.objectives[0].objective.type);
		Assert.NotNull(PvEData.Get("pve_qualifier_stage_5"));
		Assert.Equal("creature_llama", CreatureData.Get(101).name);
		Assert.NotNull(CreatureData.Get("creature_mole", UpgradeData.MAX_LEVEL));
		Assert.Equal("pvp_practice", PvPData.Get(0).name);
		Assert.Equal("Gold", LocalizationData.Get("LABEL_GOLD"));
		Assert.Equal(3, AccountManager.CurrentUser.GetTeams().Count);

		// Requiring exactly the app's own version is accepted.
		required = Application.version;
		manager.Validate();
		World.RunUntil(() => manager.IsAvailableVersion());
		http.Stop();
	}
}
