/*
 * Holds the tutorial parts shown as child objects of this popup and tracks the active one in the
 * static Current. The Reload methods pick Current for the game, lobby, gacha, upgrade or arena
 * context. Open then asks Current for the step group of that context, and Continue advances it.
 * Available and Save compare and store the player's progress within the current part.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class FTUEPopup : BasePopup<FTUEPopup>
{
	public static FTUEPart Current;

	[Header("[ Lobby ]")]
	public bool lobbyFTUE;

	[Header("[ Non-Stage Based FTUE ]")]
	public FTUEPart gachaFTUE;

	public FTUEPart upgradeFTUE;

	public FTUEPart arenaFTUE;

	[Header("[ Configure ]")]
	public bool ignoreFTUE;

	private List<FTUEPart> _ftueParts = new List<FTUEPart>();

	private static FTUEStep _currentStep;

	public static int CURRENTPART
	{
		get
		{
			// With no active part the stage reads as 0.
			if (Current == null)
			{
				return 0;
			}
			return Current.stage;
		}
	}

	public static bool AvailableUpgradeFTUE
	{
		get
		{
			if (BasePopup<FTUEPopup>._popup == null)
			{
				return false;
			}
			if (BasePopup<FTUEPopup>._popup.upgradeFTUE != null)
			{
				return true;
			}
			return false;
		}
	}

	public static bool Available(int steps)
	{
		if (Current == null)
		{
			return false;
		}
		// True only for the step right after the saved one; e.g. saved step 2 makes only
		// Available(3) true.
		if (Current.currentStep + 1 == steps)
		{
			return true;
		}
		return false;
	}

	public static void Save(int steps)
	{
		if (Current != null)
		{
			Current.currentStep = steps;
		}
	}

	public static void ReloadOnGame()
	{
		if (PvEData.Current != null)
		{
			// Current becomes null when no part matches the stage being played.
			Current = BasePopup<FTUEPopup>._popup._ftueParts.Find((FTUEPart x) => x.stage == PvEData.Current.stage_no);
		}
	}

	public static void ReloadOnLobby()
	{
		if (AccountManager.CurrentUser != null)
		{
			Current = BasePopup<FTUEPopup>._popup._ftueParts.Find((FTUEPart x) => x.stage == AccountManager.CurrentUser.PvEStageNo);
		}
		// If no lobby tutorial step opens, the stage greeting is shown instead.
		if (!Open(FTUEStepGroup.Lobby, delegate
		{
		}))
		{
			GreetingPopup.Open(AccountManager.CurrentUser.PvEStageNo);
		}
	}

	public static void ReloadOnGacha()
	{
		Current = BasePopup<FTUEPopup>._popup.gachaFTUE;
		if (Open(FTUEStepGroup.Gacha, delegate
		{
		}))
		{
			BasePopup<GreetingPopup>.Close();
		}
	}

	public static void ReloadOnUpgrade()
	{
		// Only the first slot that can be upgraded right now is recorded; -1 means none, and then
		// no upgrade tutorial starts.
		UIMyTeam.FtueUpgradableSlotIndex = -1;
		if (SceneSingleton<UIMyTeam>.Instance != null)
		{
			for (int i = 0; i < SceneSingleton<UIMyTeam>.Instance.myTeams.Length; i++)
			{
				if (SceneSingleton<UIMyTeam>.Instance.myTeams[i].IsUpgradableNow)
				{
					UIMyTeam.FtueUpgradableSlotIndex = i;
					break;
				}
			}
		}
		if (UIMyTeam.FtueUpgradableSlotIndex >= 0)
		{
			Current = BasePopup<FTUEPopup>._popup.upgradeFTUE;
			if (Open(FTUEStepGroup.Upgrade, delegate
			{
			}))
			{
				BasePopup<GreetingPopup>.Close();
			}
		}
	}

	public static void ReloadOnArena()
	{
		Current = BasePopup<FTUEPopup>._popup.arenaFTUE;
	}

	public static void Front()
	{
		if (BasePopup<FTUEPopup>._popup != null)
		{
			BasePopup<FTUEPopup>._popup.SetFront();
		}
	}

	protected override void Init()
	{
		// Current is cleared first, so ignoreFTUE leaves no active part and no collected parts.
		Current = null;
		if (ignoreFTUE)
		{
			return;
		}
		for (int i = 0; i < base.transform.childCount; i++)
		{
			FTUEPart part = base.transform.GetChild(i).GetComponent<FTUEPart>();
			// In lobby mode, parts whose stage is already flagged as done in saved prefs are
			// skipped; stage 0 parts are never collected.
			if (lobbyFTUE)
			{
				if (SecurityPlayerPrefs.GetInt($"SPROUTS_FTUE_LOBBY_STAGE_{part.stage}", 0) != 0)
				{
					continue;
				}
			}
			if (part.stage != 0 && part != null)
			{
				_ftueParts.Add(part);
			}
		}
		// Completed one-off tutorials are nulled here, so the matching Reload sets Current to null
		// and Open reports false.
		if (AccountManager.CurrentUser.CompletedFTUEGacha)
		{
			gachaFTUE = null;
		}
		if (AccountManager.CurrentUser.CompletedFTUEUpgade)
		{
			upgradeFTUE = null;
		}
		if (AccountManager.CurrentUser.CompletedFTUEArena)
		{
			arenaFTUE = null;
		}
	}

	/// <summary>
	/// Reports through closeCallback(false) and a false return when there is no active part or the
	/// part lacks the requested group; true means a step opened.
	/// </summary>
	public static bool Open(FTUEStepGroup group, OnFTUEClose closeCallback)
	{
		if (Current != null)
		{
			BasePopup<FTUEPopup>._popup.OnOpen();
			_currentStep = Current.GetGroup(group);
			if (_currentStep != null)
			{
				_currentStep.Open(closeCallback);
				return true;
			}
			closeCallback(success: false);
			return false;
		}
		closeCallback(success: false);
		return false;
	}

	public static void Continue()
	{
		if (_currentStep != null)
		{
			_currentStep.OnContinued();
		}
	}
}
