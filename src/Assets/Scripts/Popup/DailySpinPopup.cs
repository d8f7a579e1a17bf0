/*
 * Runs an ad-gated daily spin wheel. Start shows a video ad, and a successful view asks the server
 * to record the spin. The wheel then turns to the static SelectedIndex item, and the static Result
 * picks the reward animation. After each spin the wheel frame slides out and back in. When no ad
 * views remain, Update counts down to the next availability and reopens the popup state once it
 * arrives.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class DailySpinPopup : BasePopup<DailySpinPopup>
{
	[Header(" [ Daily Spin ] ")]
	public static bool WheelActive;

	public static int SelectedIndex;

	public RectTransform wheelFrame;

	public RectTransform wheel;

	public GameObject goFx;

	public AnimatedButton wheelButton;

	public UIWheelItem[] items;

	public TMPro.TextMeshProUGUI msg;

	public Transform chatBox;

	public GameObject goHelp;

	public UIDailySpinIndicator indicator;

	public GameObject goDisabled;

	public TMPro.TextMeshProUGUI remainTime;

	public float AngleTest = 22.5f;

	private Vector2 _defaultWheelPos;

	/// <summary>
	/// Read only after the spin finishes to choose gold, gem or gacha handling.
	/// </summary>
	public static DailySpinResult Result = DailySpinResult.Gold;

	private string _hourText;

	private string _minText;

	private string _secText;

	protected override void Init()
	{
		base.Init();
		// The frame's starting position is the home point that ShowNextWheel and OnOpen return it
		// to.
		_defaultWheelPos = wheelFrame.anchoredPosition;
	}

	protected override void OnOpen()
	{
		base.OnOpen();
		_hourText = LocalizationData.Get("LABEL_HOUR");
		_minText = LocalizationData.Get("LABEL_MINUTE");
		_secText = LocalizationData.Get("LABEL_SECOND");
		// The button is enabled only while ad views remain; otherwise the disabled panel is left
		// to Update's countdown.
		if (AccountManager.CurrentUser.AdViewCount > 0)
		{
			wheelButton.interactable = true;
			msg.text = LocalizationData.Get("POPUP_DAILY_SPIN_MSG1");
		}
		else
		{
			wheelButton.interactable = false;
		}
		goFx.SetActive(value: false);
		wheelButton.gameObject.SetActive(value: true);
		goDisabled.SetActive(value: false);
		indicator.gameObject.SetActive(value: true);
		wheelFrame.anchoredPosition = _defaultWheelPos;
	}

	protected override void ClosePopup()
	{
		base.ClosePopup();
		// The spin tween is killed on close, and smooth delta time, which is turned on for the
		// spin, is turned back off.
		if (DOTween.IsTweening(wheel))
		{
			DOTween.Kill(wheel);
		}
		DOTween.useSmoothDeltaTime = false;
	}

	public override void OnClosePressed()
	{
		int adViewCount = AccountManager.CurrentUser.AdViewCount;
		// Only with exactly one view left does closing first offer a last spin; confirming starts
		// it, declining closes.
		if (adViewCount > 0 && adViewCount < 2)
		{
			ConfirmPopup.Open(LocalizationData.Get("POPUP_DAILY_SPIN_ALERT_TITLE"), LocalizationData.Get("POPUP_DAILY_SPIN_ALERT_DEST"), LocalizationData.Get("BUTTON_SPIN_NOW"), LocalizationData.Get("BUTTOM_MISS_OUT"), delegate(bool confirm)
			{
				if (confirm)
				{
					OnStartPressed();
				}
				else
				{
					ClosePopup();
				}
			});
		}
		else
		{
			ClosePopup();
		}
	}

	public void OnStartPressed()
	{
		// Ignores presses while the wheel is still rotating.
		if (!DOTween.IsTweening(wheel))
		{
			wheelButton.interactable = false;
			wheelButton.gameObject.SetActive(value: false);
			chatBox.DOShakeScale(0.2f, 0.2f, 1, 0f, false).OnComplete(delegate
			{
				msg.text = LocalizationData.Get("POPUP_DAILY_SPIN_MSG2");
				msg.GetComponent<TextEffect>().ReStartTeletype(msg.text.Length);
			});
			// The spin is claimed only when the ad reports success; a failed ad leaves the button
			// hidden.
			Singleton<AdManager>.Instance.ShowVideoAd(delegate(bool result)
			{
				if (result)
				{
					ClaimDailySpin();
				}
			});
		}
	}

	private void ClaimDailySpin()
	{
		BasePopup<LoadingPopup>.Open();
		Singleton<ApiSender>.Instance.P_USER_SET_DAILY_SPIN(delegate(JSONObject recv)
		{
			BasePopup<LoadingPopup>.Close();
			if ((int)recv["errno"].n == 0)
			{
				indicator.gameObject.SetActive(value: true);
				goFx.SetActive(value: true);
				DOTween.useSmoothDeltaTime = true;
				WheelActive = true;
				wheel.localEulerAngles = Vector3.zero;
				// Three full clockwise turns plus the item's angle, minus a random offset. E.g.
				// angle 45 and offset 10 give -1080 + 45 - 10 = -1045 degrees over 9 seconds.
				// FastBeyond360 makes the full turns actually happen.
				wheel.DOLocalRotate(new Vector3(0f, 0f, -1080f + items[SelectedIndex].angle - UnityEngine.Random.Range(-6f, 32.9f)), 9f, RotateMode.FastBeyond360).SetEase(Ease.OutQuad).OnComplete(delegate
				{
					WheelActive = false;
					Vector3 sourcePos = items[SelectedIndex].icon.transform.position;
					chatBox.DOShakeScale(0.2f, 0.2f, 1, 0f, false).OnComplete(delegate
					{
						// One remaining view shows the "spin again" text; otherwise the other
						// message is shown.
						if (AccountManager.CurrentUser.AdViewCount == 1)
						{
							msg.text = LocalizationData.Get("POPUP_DAILY_SPIN_MSG3");
							msg.GetComponent<TextEffect>().ReStartTeletype(msg.text.Length);
						}
						else
						{
							msg.text = LocalizationData.Get("POPUP_DAILY_SPIN_MSG4");
							msg.GetComponent<TextEffect>().ReStartTeletype(msg.text.Length);
						}
					});
					// For gold, the icon grows and gold flies from the icon's pre-scale position.
					// Once the icon shrinks back, openGachaGold is cleared and the next wheel is
					// shown.
					if (Result == DailySpinResult.Gold)
					{
						UITopCurrency.Reload();
						items[SelectedIndex].icon.transform.DOScale(Vector3.one * 2f, 0.8f).SetEase(Ease.OutBack).OnComplete(delegate
						{
							SceneSingleton<LobbyStage>.Instance.SetFrontTopMenu();
							SceneSingleton<UICollectCurrency>.Instance.AddGold(sourcePos, AccountManager.CurrentUser.openGachaGold, 4f);
							items[SelectedIndex].icon.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutCubic).SetDelay(1.3f)
								.OnComplete(delegate
								{
									SceneSingleton<LobbyStage>.Instance.SetBackTopMenu();
									AccountManager.CurrentUser.openGachaGold = 0;
									ShowNextWheel();
								});
						});
					}
					else if (Result == DailySpinResult.Gem)
					{
						UITopCurrency.Reload();
						items[SelectedIndex].icon.transform.DOScale(Vector3.one * 2f, 0.8f).SetEase(Ease.OutBack).OnComplete(delegate
						{
							SceneSingleton<LobbyStage>.Instance.SetFrontTopMenu();
							SceneSingleton<UICollectCurrency>.Instance.AddGem(sourcePos, AccountManager.CurrentUser.openGachaGem, 4f);
							items[SelectedIndex].icon.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutCubic).SetDelay(1.3f)
								.OnComplete(delegate
								{
									SceneSingleton<LobbyStage>.Instance.SetBackTopMenu();
									AccountManager.CurrentUser.openGachaGem = 0;
									ShowNextWheel();
								});
						});
					}
					else
					{
						// For items, the gacha stage is shown after the icon grows, but
						// ShowNextWheel starts at once rather than after the animation.
						items[SelectedIndex].icon.transform.DOScale(Vector3.one * 2f, 0.8f).SetEase(Ease.OutBack).OnComplete(delegate
						{
							GachaStage.Show("item_gacha_wheel");
							items[SelectedIndex].icon.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutCubic).SetDelay(1.3f);
						});
						ShowNextWheel();
					}
				});
			}
		});
	}

	private void ShowNextWheel()
	{
		// The frame slides 2000 units down after 1 second, is reset while off screen, then enters
		// from 2000 units above.
		wheelFrame.DOAnchorPos(_defaultWheelPos + Vector2.down * 2000f, 0.5f).SetDelay(1f).OnComplete(delegate
		{
			wheel.eulerAngles = Vector3.forward * 25f;
			wheelButton.interactable = true;
			wheelButton.gameObject.SetActive(value: true);
			// With no views left, the button is replaced by the disabled panel and the indicator
			// is hidden.
			if (AccountManager.CurrentUser.AdViewCount < 1)
			{
				wheelButton.gameObject.SetActive(value: false);
				goDisabled.SetActive(value: true);
				indicator.gameObject.SetActive(value: false);
			}
			wheelFrame.anchoredPosition = _defaultWheelPos + Vector2.up * 2000f;
			wheelFrame.DOAnchorPos(_defaultWheelPos, 0.5f);
		});
	}

	private void Update()
	{
		// The countdown runs only while all ad views are used up.
		if (AccountManager.CurrentUser.AdViewCount >= 1)
		{
			return;
		}
		DateTime adViewAvailableTime = AccountManager.CurrentUser.AdViewAvailableTime;
		TimeSpan remaining = adViewAvailableTime - DateTime.UtcNow;
		if ((int)remaining.TotalSeconds > 0)
		{
			// Minutes are total minutes and seconds are padded to two digits; e.g. 90 seconds left
			// reads "1 min 30 sec", and 5 seconds reads "05".
			remainTime.text = string.Concat((int)remaining.TotalMinutes, " ", _minText, " ", remaining.Seconds.ToString("d2"), " ", _secText);
		}
		else
		{
			// When the wait ends, two views are restored and OnOpen resets the wheel UI.
			AccountManager.CurrentUser.AdViewCount = 2;
			OnOpen();
		}
	}
}
