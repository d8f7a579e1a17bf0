/*
 * Shows the reveal sequence for a newly obtained creature: ReloadInfo puts every element back into
 * a hidden state, then the RunInfo coroutine shakes a coin, pops one star per rarity step, flips
 * the coin away and grows the 3D model, banner, description and ability panel in turn. The Open
 * overload without a name uses PlayManager.NewCreatureReward once and then clears it, or calls the
 * callback at once if no reward is pending. Tab input does nothing until RunInfo ends; closing
 * switches the background from the showroom back to the current map.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class LobbyNewCreaturePopup : BasePopup<LobbyNewCreaturePopup>
{
	[HeaderAttribute("[ Transitions Texts ]")]
	public TextEffect descEffect;
	public GameObject moveTextTop;
	public GameObject moveTextBottom;
	public GameObject goBanner;
	public GameObject goClose;
	public GameObject ability;

	[HeaderAttribute("[ Creature Info ]")]
	public TextMeshProUGUI title;
	public TextMeshProUGUI desc;
	public TextMeshProUGUI abilityDesc;
	public TextMeshProUGUI abilityName;
	public Image abilityIcon;
	public Image abilityIconBG;
	public MeshRenderer meshCoinCreature;
	public GameObject[] rarityStars;
	public Transform[] rarityStarsPos;

	[HeaderAttribute("[ 3D Creature Dock ]")]
	public GameObject goCreature;
	public GameObject goCreatureFrom;

	[HeaderAttribute("[ Particles ]")]
	public GameObject fxApear;
	public GameObject fxSpeedlines;


	GameObject _goModel;
	string _creatureName;
	bool _showModel;

	//------------------------------------------
	public static void Open(OnPopupClose callback)
	{
		// When no popup instance exists, nothing opens and the callback is not called.
		if (_popup != null)
		{
			if (!string.IsNullOrEmpty(PlayManager.NewCreatureReward))
			{
				_popup.ReloadInfo(PlayManager.NewCreatureReward);
				_popup.OpenPopup(callback);
				// Cleared after opening so the same reward is not shown again on the next call.
				PlayManager.NewCreatureReward = string.Empty;
			}
			else
			{
				callback();
			}
		}
	}

	//------------------------------------------
	public static void Open(string creatureName, OnPopupClose callback)
	{
		if (_popup != null)
		{
			_popup.ReloadInfo(creatureName);
			_popup.OpenPopup(callback);
		}
	}

	//------------------------------------------
	void ReloadInfo(string cName)
	{
		UnityEventManager.TriggerStringEvent("ChangeBackground", "showroom");

		moveTextTop.SetActive(false);
		// A zero duration snaps the text off-screen, so the slide-in in RunInfo always starts from
		// ±1500.
		moveTextTop.transform.DOLocalMoveX(-1500, 0);
		moveTextBottom.SetActive(false);
		moveTextBottom.transform.DOLocalMoveX(1500, 0);

		ability.SetActive(false);
		ability.transform.localScale = Vector3.zero;
		abilityIcon.gameObject.SetActive(false);

		goBanner.SetActive(false);
		goBanner.transform.DOLocalMoveY(1500, 0);
		goClose.SetActive(false);

		foreach (var obj in rarityStars)
			obj.SetActive(false);

		title.enabled = false;
		desc.enabled = false;

		_creatureName = cName;

		fxApear.SetActive(false);
		fxSpeedlines.SetActive(true);

		meshCoinCreature.enabled = false;
		_showModel = false;

		// Removes the model from a previous showing so reopening does not stack models under
		// goCreature.
		if (_goModel != null)
			GameObject.Destroy(_goModel);

		// The reveal runs on its own; _showModel stays false until it finishes.
		StartCoroutine(RunInfo());
	}

	//------------------------------------------
	IEnumerator RunInfo()
	{
		yield return new WaitForSeconds(1);
		meshCoinCreature.enabled = true;
		meshCoinCreature.transform.localScale = Vector3.one * 1100;
		meshCoinCreature.transform.localEulerAngles = Vector3.left * 90;

		moveTextTop.SetActive(true);
		moveTextBottom.SetActive(true);

		moveTextTop.transform.DOLocalMoveX(0, 1).SetEase(Ease.OutQuint);
		moveTextBottom.transform.DOLocalMoveX(0, 1).SetEase(Ease.OutQuint);

		float shakeDuration = 1.5f;
		float revealDuration = 0.5f;

		float starAnticipationDelay = 1f;
		float perStarDuration = 0.5f;
		float perStarDelay = 0.4f;

		var uCreature = new UserCreature(_creatureName, 0, 1);

		var objCoin = Resources.Load<MeshRenderer>(uCreature.cData.coin);
		meshCoinCreature.materials[1].mainTexture = objCoin.sharedMaterials[1].mainTexture;

		var rarity = uCreature.rarity;

		var pData = PowerUpData.Get(uCreature.cData.active);

		var objBg = Resources.Load<Image>(pData.iconBg);
		abilityIconBG.overrideSprite = objBg.sprite;

		var objIcon = Resources.Load<Image>(pData.iconSymbol);
		abilityIcon.overrideSprite = objIcon.sprite;

		abilityName.text = pData.Title;
		abilityDesc.text = pData.Desc;

		// The shake lasts until the last star finishes scaling. For rarity 2: 2 × 0.4 + 1 + 0.5 =
		// 2.3 s, which matches the last star starting at 1 + 2 × 0.4 s and scaling for 0.5 s.
		var additionalRarityDelay = rarity * perStarDelay + starAnticipationDelay + perStarDuration;
		meshCoinCreature.transform.DOShakeRotation(additionalRarityDelay, 30, 50, 90, false);
		meshCoinCreature.transform.DOShakePosition(additionalRarityDelay, 30, 50, 90, false, false);

		yield return new WaitForSeconds(starAnticipationDelay);

		// Rarity is zero-based, so rarity + 1 stars are shown; rarityStars needs at least that
		// many entries.
		for (int i = 0; i <= rarity; i++)
		{
			rarityStars[i].transform.localScale = Vector3.one * 10;
			rarityStars[i].SetActive(true);
			rarityStars[i].transform.DOScale(1, perStarDuration).SetEase(Ease.OutBounce);
			yield return new WaitForSeconds(perStarDelay);
		}

		// The target slots are arranged here, before the stars fly to them later in this
		// coroutine.
		SetupRarityStarDestination(rarity);

		yield return new WaitForSeconds(perStarDuration);
		fxApear.SetActive(true);
		meshCoinCreature.transform.DORotate(Vector3.forward * 180, 0.2f, RotateMode.LocalAxisAdd);
		moveTextTop.transform.DOLocalMoveX(1500, 1).SetEase(Ease.OutQuint).SetDelay(1);
		moveTextBottom.transform.DOLocalMoveX(-1500, 1).SetEase(Ease.OutQuint).SetDelay(1);

		meshCoinCreature.transform.DOScale(Vector3.zero, 1.5f).SetEase(Ease.OutQuint).SetDelay(revealDuration);

		yield return new WaitForSeconds(revealDuration);

		// The model, the star move, the banner and the final reveal run only when creature data is
		// present.
		if (uCreature.cData != null)
		{
			_goModel = Util.AddChild(goCreature, Resources.Load<GameObject>(uCreature.cData.model));
			_goModel.transform.localPosition = Vector3.zero;
			// The prefab scale is kept so the model can grow from zero back to its own size.
			var defaultScale = _goModel.transform.localScale;
			_goModel.transform.localScale = Vector3.zero;

			NGUITools.SetChildLayer(_goModel.transform, 0);
			_goModel.GetComponent<Animator>().Play("Idle");

			var shadow = _goModel.GetComponent<CreatureShadow>();
			if (shadow != null)
			{shadow.activated = false;}


			// For odd rarities SetupRarityStarDestination hides slot 0, so star i goes to slot i +
			// 1. For example, with rarity 1, stars 0 and 1 go to slots 1 and 2.
			var startFrom = rarity % 2;
			float showTime = 0.5f;
			for (int i = 0; i <= rarity; i++)
			{
				rarityStars[i].transform.DOMove(rarityStarsPos[i + startFrom].position, showTime).SetEase(Ease.OutQuad);
				rarityStars[i].transform.DOScale(rarityStarsPos[i + startFrom].localScale, showTime);
				rarityStars[i].transform.DORotate(rarityStarsPos[i + startFrom].eulerAngles, showTime);
			}

			goBanner.SetActive(true);
			goBanner.transform.DOLocalMoveY(783, 0.5f).SetEase(Ease.OutQuad);
			title.text = uCreature.cData.Title;
			title.enabled = true;

			_goModel.transform.RotateAround(goCreature.transform.position, Vector3.up, -28);
			// The description, ability panel and close button appear only after the model has
			// finished scaling up.
			_goModel.transform.DOScale(defaultScale, 1).SetEase(Ease.OutQuint).OnComplete(() =>
			{
				_goModel.GetComponent<Animator>().SetTrigger("Celebration");

				fxSpeedlines.SetActive(false);

				desc.text = uCreature.cData.Desc;
				desc.textInfo.characterCount = desc.text.Length;
				desc.enabled = true;

				// On the first showing this enables the effect; on later showings it restarts the
				// teletype for the new text length.
				if (!descEffect.enabled)
					descEffect.enabled = true;
				else
					descEffect.ReStartTeletype(desc.text.Length);

				ability.SetActive(true);
				abilityIcon.gameObject.SetActive(true);
				abilityIconBG.gameObject.SetActive(true);
				abilityDesc.gameObject.SetActive(true);
				abilityName.gameObject.SetActive(true);
				ability.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);

				goClose.SetActive(true);
			});
		}

		// Set without waiting for the scale-up callback, so tab input can act while the model is
		// still growing.
		_showModel = true;
	}

	//------------------------------------------
	void SetupRarityStarDestination(int rarity)
	{
		// For an odd rarity, count becomes 1, which hides slot 0 and shifts the used slots up by
		// one. Rarity 3 shows slots 1–4, and rarity 2 shows slots 0–2; slot 0 itself is never
		// moved.
		int count = 0;
		if (rarity % 2 == 1)
		{
			count = 1;
			rarityStarsPos[0].gameObject.SetActive(false);
		}

		for (int i = count; i < 5; i++)
		{
			if (i <= (rarity + count))
				rarityStarsPos[i].gameObject.SetActive(true);
			else
				rarityStarsPos[i].gameObject.SetActive(false);
		}

		var offsetFirst = 0f;
		var offsetSec = 0f;

		// Slots 1/2 and 3/4 mirror each other around x = 0. An even number of stars uses the
		// tighter 46 and 126.5 offsets, while an odd number uses 100 and 180 around slot 0.
		if (count == 1)
		{
			offsetFirst = 46;
			offsetSec = 126.5f;
		}
		else
		{
			offsetFirst = 100;
			offsetSec = 180;
		}

		rarityStarsPos[1].transform.DOLocalMoveX(-offsetFirst, 0);
		rarityStarsPos[2].transform.DOLocalMoveX(offsetFirst, 0);
		rarityStarsPos[3].transform.DOLocalMoveX(-offsetSec, 0);
		rarityStarsPos[4].transform.DOLocalMoveX(offsetSec, 0);
	}

	//------------------------------------------
	public void OnTabPressed()
	{
		// The first press finishes the teletype at once, and the next press closes the popup.
		if (_showModel)
		{
			if (!descEffect.TeleTypeComplete)
			{
				descEffect.CompleteTeletype();
			}
			else
			{
				ClosePopup();
			}
		}
	}

	//--------------------------------------
	protected override void OnClose()
	{
		// Undoes the "showroom" background set in ReloadInfo.
		base.OnClose();
		UnityEventManager.TriggerStringEvent("ChangeBackground", PvEMapData.Current.map);
	}
}
