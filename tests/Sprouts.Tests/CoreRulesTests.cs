using System;
using System.IO;
using UnityEngine;
using Xunit;

// The rules of the game's core classes that the jobs rest on: the popup stack and the back key, the managers'
// lifetime across scene loads, event delivery, and the seeded random sequence both sides of a match share.
[Collection("Player")]
public class CoreRulesTests
{
	[Fact]
	public void PopupsStackAndTheBackKeyClosesTheTopOne()
	{
		// The popup stack and its count are static and shared by every test in the collection, so
		// both are reset before anything is counted.
		BasePopup.OPENPOPUP.Clear();
		BasePopup.HASPOPUP = 0;
		ConfirmPopup confirm = new GameObject("ConfirmPopup").AddComponent<ConfirmPopup>();
		WarningPopup warning = new GameObject("WarningPopup").AddComponent<WarningPopup>();
		Assert.False(ConfirmPopup.IsOpen);
		// A popup just added to the scene starts closed, with its content hidden.
		Assert.False(confirm.goPopup.activeSelf);

		bool? answer = null;
		bool warningClosed = false;
		ConfirmPopup.Open("Title", "Leave the match?", ok => answer = ok);
		WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_MSG", () => warningClosed = true);
		Assert.True(ConfirmPopup.IsOpen && WarningPopup.IsOpen);
		Assert.Equal("Leave the match?", confirm.msg.text);
		Assert.Equal(2, BasePopup.HASPOPUP);
		// The popup opened last is on top: the warning, opened second.
		Assert.Same(warning.gameObject, BasePopup.OPENPOPUP.Peek());

		// Escape, as LobbyStage and PlayStage handle it: the top popup gets OnBackPressed and closes
		BasePopup.OPENPOPUP.Peek().SendMessage("OnBackPressed");
		Assert.True(warningClosed);
		Assert.False(WarningPopup.IsOpen);
		Assert.Equal(1, BasePopup.HASPOPUP);
		Assert.Same(confirm.gameObject, BasePopup.OPENPOPUP.Peek());
		BasePopup.OPENPOPUP.Peek().SendMessage("OnBackPressed");
		// Back on a confirm answers as cancel, so the callback gets false, not null.
		Assert.False(answer);
		Assert.False(ConfirmPopup.IsOpen);
		Assert.Equal(0, BasePopup.HASPOPUP);

		// re-opening a popup that is open moves it to the top instead of stacking it twice
		ConfirmPopup.Open("Title", "A", ok => { });
		WarningPopup.Open("T", "B");
		ConfirmPopup.Open("Title", "C", ok => { });
		// Re-opening the confirm keeps the count at 2 and only reorders the stack.
		Assert.Equal(2, BasePopup.HASPOPUP);
		Assert.Same(confirm.gameObject, BasePopup.OPENPOPUP.Peek());
		BasePopup<WarningPopup>.Close();
		BasePopup<ConfirmPopup>.Close();
		Assert.Equal(0, BasePopup.HASPOPUP);
	}

	[Fact]
	public void ManagersOutliveSceneLoadsAndSceneObjectsDoNot()
	{
		// Two empty scenes, so that loading the second unloads whatever belongs to the first.
		World.Setup("{\"scenes\":{\"CoreA\":[],\"CoreB\":[]}}");
		Player.LoadScene("CoreA");

		// a manager placed in the scene is the instance; one reached first through Instance is created
		LanguageManager language = new GameObject("LanguageManager").AddComponent<LanguageManager>();
		Assert.Same(language, LanguageManager.Instance);
		QuestManager quests = Singleton<QuestManager>.Instance;
		Assert.NotNull(quests);
		Assert.Same(quests, QuestManager.Instance);
		ApiSender api = Singleton<ApiSender>.Instance;   // private constructor
		Assert.NotNull(api);
		UIPageTabs tabs = new GameObject("UIPageTabs").AddComponent<UIPageTabs>();
		Assert.Same(tabs, UIPageTabs.Instance);

		// a second copy (a scene that holds one again) goes away, the first stays
		GameObject copy = new GameObject("LanguageManager");
		copy.AddComponent<LanguageManager>();
		// The second copy is destroyed at the end of a frame, so a frame runs before the check;
		// Unity's == null is true for a destroyed object.
		Player.RunFrame();
		Assert.True(copy == null);
		Assert.Same(language, LanguageManager.Instance);

		Player.LoadScene("CoreB");
		Assert.True(language != null && quests != null && api != null);
		Assert.Same(language, LanguageManager.Instance);
		Assert.Same(quests, QuestManager.Instance);
		Assert.Same(api, ApiSender.Instance);
		// UIPageTabs is a scene object: it goes with the scene load, and its Instance then reads
		// null.
		Assert.True(tabs == null);
		Assert.Null(UIPageTabs.Instance);
	}

	[Fact]
	public void EventsReachTheirListenersUntilTheyStopListening()
	{
		int score = 0, closed = 0;
		string filter = null;
		SCPacket received = null;
		Action<int> onScore = n => score += n;
		Action onClose = () => closed++;
		Action<SCPacket> onPacket = p => received = p;
		UnityEventManager.StartListeningIntEvent("CoreScore", onScore);
		// Int and string events under the same name are separate; the string trigger leaves score
		// at 5.
		UnityEventManager.StartListeningStringEvent("CoreScore", s => filter = s);
		UnityEventManager.StartListening("CoreClose", onClose);
		UnityEventManager.StartListeningPacketEvent("CorePacket", onPacket);

		UnityEventManager.TriggerIntEvent("CoreScore", 5);
		UnityEventManager.TriggerStringEvent("CoreScore", "all");
		UnityEventManager.TriggerEvent("CoreClose");
		SCPacket sent = new GC_PlayerWinNoti();
		UnityEventManager.TriggerPacketEvent("CorePacket", sent);
		// An event that nobody listens to is dropped without effect on the others.
		UnityEventManager.TriggerIntEvent("CoreOther", 7);
		Assert.Equal(5, score);
		Assert.Equal("all", filter);
		Assert.Equal(1, closed);
		Assert.Same(sent, received);

		// Stopping takes the same delegate that was registered, which is why these listeners are
		// kept in variables.
		UnityEventManager.StopListeningIntEvent("CoreScore", onScore);
		UnityEventManager.StopListening("CoreClose", onClose);
		UnityEventManager.StopListeningPacketEvent("CorePacket", onPacket);
		UnityEventManager.TriggerIntEvent("CoreScore", 5);
		UnityEventManager.TriggerEvent("CoreClose");
		UnityEventManager.TriggerPacketEvent("CorePacket", new GC_PlayerWinNoti());
		// After stopping, score stays 5, closed stays 1 and received is still the first packet.
		Assert.Equal(5, score);
		Assert.Equal(1, closed);
		Assert.Same(sent, received);
	}

	[Fact]
	public void BothSidesOfAMatchDrawTheSameNumbersFromTheStartTick()
	{
		// The same seed gives the same sequence; this is what keeps both sides of a match in step.
		IRandom local = RandomUtil.CreateRNG(123456), remote = RandomUtil.CreateRNG(123456), other = RandomUtil.CreateRNG(654321);
		bool differs = false;
		for (int i = 0; i < 100; i++)
		{
			// The upper bound is exclusive: Next(6) gives 0..5 and Next(3, 9) gives 3..8.
			int a = local.Next(6), b = local.Next(3, 9);
			Assert.Equal(a, remote.Next(6));
			Assert.Equal(b, remote.Next(3, 9));
			Assert.InRange(a, 0, 5);
			Assert.InRange(b, 3, 8);
			differs |= a != other.Next(6);
			// The second draw keeps other's sequence in step with the others, so only the seed
			// differs.
			other.Next(3, 9);
		}
		// A different seed must differ at least once in 100 draws.
		Assert.True(differs);
	}
}
