/*
 * Shows one of the current user's creatures with its rarity, stats, powerups and next-level gains,
 * and drives its upgrade. Opening by name looks the creature up and fills every widget. The same
 * pass sets the cost fields and the _CanUpgrade, _enoughCreature and _enoughGold flags that
 * OnUpgradePressed reads later. It also fills _upgradeChanges, which goes to UpgradePopup once the
 * server accepts an upgrade. When UpgradePopup finishes, the creature is reloaded so flags and
 * widgets match its new level, and the team, creature list and currency displays are refreshed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// One before/after row for the upgrade result popup; ReloadInfo adds an attack row holding an icon
/// path and both values as rich text.
/// </summary>
public class ChangeItem
{
	public string iconName;			// prev->new 의 icon
	public string iconBg;			// prev->new 의 bg가 다를때
	public string gemType;
	public string prevValue;
	public string newValue;
}

public class CreaturePopup : BasePopup<CreaturePopup>
{
	// [1] 타이틀
	[Header("[ Creature Info ]")]
	public Image		gemIcon;
	public TextMeshProUGUI	levelText;
	public TextMeshProUGUI creatureName;
	public Image[]		rarityStars;
	public TextMeshProUGUI arcType;

	public Image iconObstacle;
	public GameObject iconObstacleLock;
	public TextMeshProUGUI obstacleCount;
	public GameObject lvlUpObstacle;
	public Animator lvlUpObsAnimator;
	public UIPowerupIcon obsToolTip;

	public Image avatarCreature;
	public GameObject bestForDuel;
	public UIPowerupDesc activePowerup;
	public UIPowerupDesc passivePowerup;

	public TextMeshProUGUI atKCount;
	public GameObject lvlUpAtk;
	public Animator lvlUpAtkAnimator;

	public TextMeshProUGUI defCount;
	public GameObject lvlUpDef;
	public Animator lvlUpDefAnimator;

	public TextMeshProUGUI tileCount;
	public GameObject lvlUpTile;
	public Animator lvlUpTileAnimator;	

	public Image attackLayout;

	// 업그레이드 비용
	public GameObject goGoldCount;
	public TextMeshProUGUI goldCount;

	public GameObject goUpgradeButton;		// update 조건이 안되었을 때는 inative.
	[Header("[ Qty & Lv]")]
	public GameObject goProgressBase;
	public Image activeProgress;
	public TextMeshProUGUI count;
	public Image creatureCoin;

	/// <summary>
	/// Upgrade gates that every reload recomputes: _CanUpgrade allows the request, and the other
	/// two choose the feedback shown when it is refused.
	/// </summary>
	private bool  _CanUpgrade = true;
	private bool  _enoughCreature = true;
	private bool  _enoughGold = true;
	/// <summary>
	/// Card and gold cost of going from the current level to the next, read from UpgradeData.
	/// </summary>
	private int   _costCard;
	private int   _costGold;

	private UserCreature _userCreature;
	/// <summary>
	/// The same list object is shared with both powerup widgets and UpgradePopup; only the reload
	/// by name empties it.
	/// </summary>
	private List<ChangeItem> _upgradeChanges = new List<ChangeItem>();

	public static void Open(string  cName, OnPopupClose cb = null)
	{
		if (_popup != null)
		{
			_popup.OpenPopup(cb, null);
			_popup.ReloadInfo(cName);
		}
    }

	/// <summary>
	/// Lets tutorial code press upgrade, going through the same checks as the button.
	/// </summary>
	public static void OnFTUEUpgrade()
	{
		if (_popup != null)
		{
			_popup.OnUpgradePressed();
		}
	}

	/// <summary>
	/// Returns Vector3.zero when no popup instance exists.
	/// </summary>
	public static Vector3 GetUpgradeButtonPos()
	{
		if (_popup != null)
		{
			return _popup.goUpgradeButton.transform.position;
		}

		return Vector3.zero;
	}

    private void ReloadInfo(string cName)
	{
		// Starts the change list empty before the reload below adds this creature's next-level
		// gains.
		_upgradeChanges.Clear();

		_userCreature = AccountManager.CurrentUser.GetCreature(cName);
		ReloadInfo(_userCreature);
	}

	public void SetUpgradable(bool isUpgradable, bool upgradeNow = false)
	{
		// Both upgradable cases pick the active bar, so upgradeNow never changes the sprite; only
		// a non-upgradable creature gets the base bar.
		if (isUpgradable && upgradeNow == true)
		{
			activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_active").sprite;
		}
		else if (isUpgradable)
        {
			activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_active").sprite;
		}
		else
        {
			activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_base").sprite;
		}
    }

	private void ReloadInfo(UserCreature uCreature)
    {
		if (uCreature != null)
		{
			uCreature.SetNew(false);
            SceneSingleton<UICreatures>.Instance.ReloadInfo(false);

            // Null when there is no next level; the stat gains, powerup previews and the active
            // upgrade button all depend on it.
            CreatureData nextData = CreatureData.Get(uCreature.name, uCreature.level + 1);

            Sprite cSprite = Configure.DataToSprite(uCreature.cData.type);
            if (cSprite != null)
			{
				gemIcon.sprite = cSprite;
			}
			levelText.text = uCreature.level.ToString();

			int nOffset = 0;

			// The number of stars shown is rarity + 1. Odd rarity gives an even count, so centre
			// star 0 is hidden and indexing starts at 1: rarity 1 shows stars 1 and 2, rarity 3
			// shows 1 to 4, and rarity 2 shows 0 to 2.
			if (uCreature.rarity % 2 == 1)
			{
				nOffset = 1;
				rarityStars[0].gameObject.SetActive(false);
			}

			for (int i = nOffset; i < 5; ++i)
			{
				if (i <= uCreature.rarity + nOffset)
				{
					rarityStars[i].gameObject.SetActive(true);
				}
				else
				{
					rarityStars[i].gameObject.SetActive(false);
				}
			}

			// 별 크기에 따라, X 위치 다름.
			float xStar = 0;
			float xStarName = 0;

			// Without the centre star the pairs sit closer: stars 1 and 2 at ±40 and stars 3 and 4
			// at ±110, against ±86 and ±156 when star 0 shows. The zero-duration tweens below set
			// these positions at once.
			if (nOffset == 1)
			{
				xStar = 40;	xStarName = 110;
			}
			else
            {
				xStar = 86;	xStarName = 156;
            }
			rarityStars[1].transform.DOLocalMoveX(-xStar, 0);
			rarityStars[2].transform.DOLocalMoveX(xStar, 0);

			rarityStars[3].transform.DOLocalMoveX(-xStarName, 0);
			rarityStars[4].transform.DOLocalMoveX(xStarName, 0);

			if (uCreature.cData.is_pvp == 1)
			{
				bestForDuel.SetActive(true);
			}
			else
            {
				bestForDuel.SetActive(false);
            }
			creatureName.text = uCreature.cData.Title;
			GameObject avatar = Resources.Load<GameObject>(uCreature.cData.model2d);
            avatarCreature.overrideSprite = avatar.GetComponent<Image>().sprite;

            SpriteRenderer coinRenderer = Resources.Load<SpriteRenderer>(uCreature.cData.icon);
			creatureCoin.sprite = coinRenderer.sprite;

			// The flags start true on every reload, and whichever check below fails clears them.
			_costCard = UpgradeData.GetNextCostCard(uCreature.level);
			_costGold = UpgradeData.GetNextCostGold(uCreature.level);
			_CanUpgrade = true;
            _enoughCreature = true;
            _enoughGold = true;

			int lGold = AccountManager.CurrentUser.CurrentGold;

			// Level 13 acts as the cap. At the cap both enough flags stay true while _CanUpgrade
			// is false, so pressing upgrade there takes none of the refusal branches and does
			// nothing.
			if (uCreature.level < 13)
			{
				count.text = string.Format("{0}/{1}", uCreature.count, _costCard);
				// For example, 6 of 10 cards reads "6/10" and fills the bar to 0.6.
				activeProgress.fillAmount = (float)uCreature.count / (float)_costCard;
				count.gameObject.SetActive(true);
				if (uCreature.count >= _costCard)
				{
                    activePowerup._enoughCreature  = true;
                    passivePowerup._enoughCreature = true;
                    // This check uses strict >, while _enoughGold below uses >=; either way
                    // SetUpgradable picks the same sprite.
                    if (AccountManager.CurrentUser.CurrentGold > _costGold)
					{
						SetUpgradable(true, true);
					}
                    else
					{
						SetUpgradable(true, false);
					}
				}
				else
				{
					_enoughCreature = false;
					_CanUpgrade = false;
                    activePowerup._enoughCreature = false;
                    passivePowerup._enoughCreature = false;

                    SetUpgradable(false, false);
				}

				goldCount.gameObject.SetActive(true);
				// {0:#,0} adds thousands separators, so 1500 shows as 1,500. The cost turns red
				// when gold is the only shortfall and grey when cards are short too.
				if (lGold >= _costGold)
				{
					goldCount.text = string.Format("<color=#FFFFC6FF>{0:#,0}</color><sprite name=\"gold\">", _costGold);
					_enoughGold = true;
				}
				else
				{
					if (_enoughCreature)
					{
						goldCount.text = string.Format("<color=#ff0000ff>{0:#,0}</color><sprite name=\"gold\">", _costGold);
					}
					else
					{
						goldCount.text = string.Format("<color=#B0B0B0FF>{0:#,0}</color><sprite name=\"gold\">", _costGold);
					}
					_enoughGold = false;
					_CanUpgrade = false;
				}
			}
			else
			{
				count.text = string.Format("<color=#29F6FFFF>MAX</color>");
				goldCount.text = string.Format("<color=#29F6FFFF>MAX</color>");
				activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_base").sprite;
				goUpgradeButton.GetComponent<Image>().overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_base").sprite;
				activeProgress.fillAmount = 1;
                _CanUpgrade = false;
			}

			int atk = uCreature.cData.attack;
			int atk1 = -1;
			if (nextData != null) atk1 = nextData.attack;

            // A gain is shown only when a next level exists (otherwise atk1 stays -1), there are
            // enough cards and attack rises. With atk 10 and atk1 12 this shows a white 10
            // followed by +2, because the +#;-#;0 format puts a plus before positive values.
            if (atk1 > atk && _enoughCreature && atk1 >= 0)
            {
				lvlUpAtk.SetActive(true);
				atKCount.text = string.Format("<color=white>{0}</color><color={2}>{1:+#;-#;0}</color>", atk, atk1-atk, atk1-atk <= 0 ? "red" : "yellow");

				// Only attack adds a ChangeItem here; the defence gain below is shown on this
				// popup but not added to the list.
				ChangeItem item = new ChangeItem();
				item.iconName = "Prefabs/Sprites/UI/icon_sword";
				item.iconBg = null;
				item.gemType = null;
				item.prevValue = string.Format("{0}", atk);
				item.newValue = string.Format("<color={1}>{0}</color>", atk1, atk1 - atk <= 0 ? "red" : "yellow");
				_upgradeChanges.Add(item);
                lvlUpAtkAnimator.Play("Jump");
			}
			else
			{
				lvlUpAtk.SetActive(false);
				// Without a shown gain the count reads like "x10".
				atKCount.text = string.Format("x{0}", atk.ToString());
			}

			int def = uCreature.cData.defense;
			int def1 = -1;
			if (nextData != null) def1 = nextData.defense;

            if (def1 > def && _enoughCreature && def1 >= 0)
            {
                lvlUpDef.SetActive(true);
                defCount.text = string.Format("<color=white>{0}</color><color={2}>{1:+#;-#;0}</color>", def, def1-def, def1 - def <= 0 ? "red" : "yellow");

				lvlUpDefAnimator.Play("Jump");
			}
			else
			{
				lvlUpDef.SetActive(false);
				defCount.text = string.Format("x{0}", def.ToString());
			}

			// The layout image comes from the icon path of the HPData entry keyed by the
			// creature's attack_layout.
			HPData hpData = HPData.Get(uCreature.cData.attack_layout); // boardCursor_attack_1 (1~5) 스프라이트 name
			SpriteRenderer sr = Resources.Load<SpriteRenderer>(hpData.icon);
			attackLayout.overrideSprite = sr.sprite;

			// Both powerup widgets get the current and next powerup names, the level and the same
			// change list that UpgradePopup later receives.
			activePowerup.powerupName = uCreature.cData.active;
			activePowerup.powerupNext = null;
			if (nextData != null)
			{
				activePowerup.powerupNext = nextData.active;
			}
			activePowerup.creatureLv = uCreature.level;
			activePowerup.Reload(_upgradeChanges);

			passivePowerup.powerupName = uCreature.cData.passive;
			passivePowerup.powerupNext = null;
			if (nextData != null)
			{
				passivePowerup.powerupNext = nextData.passive;
			}
			passivePowerup.creatureLv = uCreature.level;
			passivePowerup.Reload(_upgradeChanges);

			// 업그레이드 버튼 눌
			if (_enoughCreature && nextData != null)
			{
				goUpgradeButton.GetComponent<Image>().overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/button_upgrade_active").sprite;
				goUpgradeButton.GetComponent<Image>().color = new Color(1, 1, 1, 1);
			}
			else
			{
				goUpgradeButton.GetComponent<Image>().overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/button_upgrade_base").sprite;
				goUpgradeButton.GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
			}
		}
    }

	protected override void OnClose()
	{
		SceneSingleton<LobbyStage>.Instance.EndRunExp();
	}
	
	// levelUP
	public void OnUpgradePressed()
	{
		// Presses are ignored while the experience star effect is active.
		if (SceneSingleton<UIGettingExpStars>.Instance.bStarActive)
		{
			return;
		}

		if (_CanUpgrade)
		{
			// Cleared before the request so further presses are ignored until the server replies.
			// On success it stays false until the reload after UpgradePopup recomputes it.
			_CanUpgrade = false;

			// Copied before the request goes out and passed to UpgradePopup together with the
			// change list.
			UserCreature srcCreature = _userCreature.Copy();
			
			BasePopup<LoadingPopup>.Open();
			Singleton<ApiSender>.Instance.P_USER_UPGRADE_CREATURE(_userCreature.cData.id, (JSONObject recv) =>
			{
				BasePopup<LoadingPopup>.Close();

				// errno 0 means success, -1 a connection failure and anything else a general
				// error; both failure branches allow another press.
				if ((int)recv["errno"].n == 0)
				{
					// 경험치 Star 
					SceneSingleton<LobbyStage>.Instance.EndRunExp();

					UpgradePopup.Open(srcCreature, _upgradeChanges, () =>
					{
						ReloadInfo(_userCreature);
		
						// MyTeam 
						SceneSingleton<UIMyTeam>.Instance.Reload();
						SceneSingleton<UICreatures>.Instance.Reload();
						UITopCurrency.Reload();

						SceneSingleton<UIGettingExpStars>.Instance.GetStar();
					});
				}
				else if ((int)recv["errno"].n == -1)
				{
					WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_UPGRADE");
					_CanUpgrade = true;
				}
                else
                {
					WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_UNKOWN");
					_CanUpgrade = true;
				}
            });
		}
		else
		{
			if (_enoughCreature == false)
			{
				// Pulses the card progress bar to 1.2x over 0.2 s and back. When gold is short
				// too, the last branch below also pulses the gold cost, so both shortfalls show at
				// once.
				LeanTween.scale(goProgressBase, Vector3.one * 1.2f, 0.2f).setEaseOutQuad().setOnComplete(() => {
                    LeanTween.scale(goProgressBase, Vector3.one, 0.2f).setEaseOutQuad();
                });
            }

			if (_enoughGold == false && _enoughCreature == true)
			{
				// Opens the buy-gold popup with the upgrade's gold cost. On confirm the same
				// upgrade request is sent and its reply is handled as in the path above, but
				// without the loading popup.
				CurrencyPopup.OpenBuyGold(_costGold, (bool confirm) =>
				{
					if (confirm)
					{
						UserCreature srcCreature = _userCreature.Copy();
						Singleton<ApiSender>.Instance.P_USER_UPGRADE_CREATURE(_userCreature.cData.id, (JSONObject recv) =>
						{
							if ((int)recv["errno"].n == 0)
							{
								UpgradePopup.Open(srcCreature, _upgradeChanges, () =>
								{
									ReloadInfo(_userCreature);
									// MyTeam
									SceneSingleton<UIMyTeam>.Instance.Reload();
									SceneSingleton<UICreatures>.Instance.Reload();
									UITopCurrency.Reload();
									SceneSingleton<UIGettingExpStars>.Instance.GetStar();
								});
							}
							else if ((int)recv["errno"].n == -1)
							{
								WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_UPGRADE");
							}
							else
							{
								WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_UNKOWN");
							}
						});
					}
					else
                    {
						Debug.Log(confirm);
                    }
				});
			}
			else if (_enoughGold == false && _enoughCreature == false)
			{
				LeanTween.scale(goGoldCount, Vector3.one * 1.2f, 0.2f).setEaseOutQuad().setOnComplete(() => {
                    LeanTween.scale(goGoldCount, Vector3.one, 0.2f).setEaseOutQuad();
                });
            }
		}
	}
	
	public void OnLayoutPressed()
	{
		LayoutPopup.Open(_userCreature.name);
	}

	// Click 3D character
	public void OnShow3DCreature()
	{
		if (SceneSingleton<UIGettingExpStars>.Instance.bStarActive)
		{
			return;
		}

		// Opens UpgradePopup for the current creature with an empty change list instead of the
		// pending gains.
		UpgradePopup.Open(_userCreature, new List<ChangeItem>());
	}

	public void OnPickAnotherPressed()
	{
		ClosePopup();
	}

	public void OnSelectPressed()
	{
		// Passes true to the confirm callback, if one is set, and then closes.
		if (_confirmCallback != null)
		{
			_confirmCallback(true);
		}

		ClosePopup();
	}
}
