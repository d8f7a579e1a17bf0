/*
 * Plays a timed reveal of a newly obtained creature: a coin shakes while rarity stars pop in, then
 * the coin flips and shrinks away and the creature's 3D model scales up with its title, typed
 * description and ability panel. Open hands the close callback to the base popup and calls
 * ReloadInfo, which hides and resets every animated element, destroys the model from any previous
 * reveal and starts the RunInfo coroutine. RunInfo drives the whole sequence with waits and
 * DOTween tweens, and calls SetupRarityStarDestination to lay out the slots the stars fly to. The
 * _showModel flag, set at the end of RunInfo, lets OnTabPressed first finish the description
 * typing and then close.
 */
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewCreaturePopup : BasePopup<NewCreaturePopup>
{
    [Header("[ Transitions Texts ]")]
    public TextEffect descEffect;
    public GameObject moveTextTop;
    public GameObject moveTextBottom;
    public GameObject goBanner;

    public GameObject goClose;
    public GameObject ability;

    [Header("[ Creature Item ]")]
    public TextMeshProUGUI title;
    public TextMeshProUGUI desc;
    public TextMeshProUGUI abilityDesc;
    public TextMeshProUGUI abilityName;
    public Image abilityIcon;
    public Image abilityIconBG;
    public MeshRenderer meshCoinCreature;
    public GameObject[] rarityStars;
    public Transform[] rarityStarsPos;

    [Header("[ 3D Creature Dock ]")]
    public GameObject goCreature;
    public GameObject goCreatureFrom;

    [Header("[ Particles ]")]
    public GameObject fxApear;
    public GameObject fxSpeedlines;

    GameObject _goModel;
    string _creatureName;
    bool _showModel;

    public NewCreaturePopup() {}

    public static void Open(string creatureName, OnPopupClose callback)
    {
        // Nothing happens when no popup instance is held in _popup, so in that case the callback
        // is never passed on.
        if (_popup != null)
        {
            _popup.OpenPopup(callback);
            _popup.ReloadInfo(creatureName);
        }
    }

    private void ReloadInfo(string cName)
    {
        // Switches the background to the showroom look; OnClose switches it back to gacha.
        UnityEventManager.TriggerStringEvent(EVENT_TYPE.ChangeBackground.ToString(), "showroom");

        goClose.SetActive(false);

        moveTextTop.SetActive(false);
        // A zero-duration tween snaps each text bar off screen at once (top to -1500, bottom to
        // +1500) so RunInfo can slide both in to 0.
        moveTextTop.transform.DOLocalMoveX(-1500, 0);
        moveTextBottom.SetActive(false);
        moveTextBottom.transform.DOLocalMoveX(1500, 0);
        // The ability panel starts at zero scale and is grown to 1 only by the completion callback
        // in RunInfo.
        ability.transform.localScale = Vector3.zero;
        abilityIcon.gameObject.SetActive(false);
        goBanner.SetActive(false);
        goBanner.transform.DOLocalMoveY(1500, 0);
        goClose.SetActive(false);

        for (int i = 0; i < rarityStars.Length; i++)
        {
            rarityStars[i].SetActive(false);
        }

        title.enabled = false;
        desc.enabled = false;

        _creatureName = cName;
        fxApear.SetActive(false);
        fxSpeedlines.SetActive(true);

        // Creature Model
        meshCoinCreature.enabled = false;
        // Clearing _showModel makes OnTabPressed ignore input until RunInfo reaches its end for
        // the new reveal.
        _showModel = false;
        // Removes the model from a previous reveal so only one creature sits in the dock.
        if (_goModel != null)
        {
            Destroy(_goModel);
        }

        StartCoroutine(RunInfo());
    }

    IEnumerator RunInfo()
    {
        // For the first second only the speed lines are shown, before the coin appears.
        yield return new WaitForSeconds(1.0f);

        // Creature Model
        meshCoinCreature.enabled = true;
        // The coin is shown at scale 1100 and turned -90 degrees about X, the pose the shake and
        // flip tweens start from.
        meshCoinCreature.transform.localScale = Vector3.one * 1100;
        meshCoinCreature.transform.localEulerAngles = Vector3.left * 90;

        moveTextTop.SetActive(true);
        moveTextBottom.SetActive(true);

        moveTextTop.transform.DOLocalMoveX(0, 1.0f).SetEase(Ease.OutQuint);
        moveTextBottom.transform.DOLocalMoveX(0, 1.0f).SetEase(Ease.OutQuint);

        #region Calculate time
        float shakeDuration = 1.5f;
        float revealDuration = 0.5f;
        float starAnticipationDelay = 1.0f;
        float perStarDuration = 0.5f;
        float perStarDelay = 0.4f;
        #endregion

        // A UserCreature is built here to read the creature's data and rarity for the rest of the
        // sequence.
        UserCreature uCreature = new UserCreature(_creatureName, 0, 1);
        MeshRenderer r = Resources.Load<MeshRenderer>(uCreature.cData.coin);
        // Copies the texture of the second material on the creature's coin prefab onto the second
        // material of the popup's coin.
        meshCoinCreature.materials[1].mainTexture = r.sharedMaterials[1].mainTexture;

        int rarity = uCreature.rarity;

        // Ability panel content comes from the power-up data named by the creature's active field;
        // it stays hidden until the model finishes scaling.
        var pData = PowerUpData.Get(uCreature.cData.active);

        Image objBg = Resources.Load<Image>(pData.iconBg);
        abilityIconBG.overrideSprite = objBg.sprite;

        Image objIcon = Resources.Load<Image>(pData.iconSymbol);
        abilityIcon.overrideSprite = objIcon.sprite;

        abilityName.text = pData.Title;
        abilityDesc.text = pData.Desc;

        // Shake length grows with rarity: rarity 2 gives 2 * 0.4 + 1.0 + 0.5 = 2.3 seconds of
        // rotation and position shake.
        float additionalRarityDelay = ((float)rarity * perStarDelay) + starAnticipationDelay + perStarDuration;
        meshCoinCreature.transform.DOShakeRotation(additionalRarityDelay, 30f, 50, 90, false);
        meshCoinCreature.transform.DOShakePosition(additionalRarityDelay, 30f, 50, 90, false, false);

        // rarity star appear animation
        yield return new WaitForSeconds(starAnticipationDelay);

        // Shows rarity + 1 stars, each dropped from scale 10 to 1 with a bounce and started
        // perStarDelay apart, so rarity 2 reveals three stars over 1.2 seconds.
        for (int i = 0; i <= rarity; i++)
        {
            rarityStars[i].transform.localScale = Vector3.one * 10;
            rarityStars[i].SetActive(true);
            rarityStars[i].transform.DOScale(1.0f, perStarDuration).SetEase(Ease.OutBounce);

            yield return new WaitForSeconds(perStarDelay);
        }

        // Slots are positioned before the stars fly to them further down.
        SetupRarityStarDestination(rarity);

        yield return new WaitForSeconds(perStarDuration);

        // next creature
        fxApear.SetActive(true);

        // Flips the coin half a turn about its local Z axis in 0.2 seconds.
        meshCoinCreature.transform.DORotate(Vector3.forward * 180, 0.2f, RotateMode.LocalAxisAdd);
        
        // hide
        moveTextTop.transform.DOLocalMoveX(1500, 1.0f).SetEase(Ease.OutQuint).SetDelay(1.0f);
        // Both text bars leave toward the side opposite to where they came in, after a one-second
        // delay, while the coin shrinks to nothing starting after revealDuration.
        moveTextBottom.transform.DOLocalMoveX(-1500, 1.0f).SetEase(Ease.OutQuint).SetDelay(1.0f);
        meshCoinCreature.transform.DOScale(Vector3.zero, 1.5f).SetEase(Ease.OutQuint).SetDelay(revealDuration);

        yield return new WaitForSeconds(revealDuration);

        // Without creature data the model, stars, banner, title and completion callback are all
        // skipped, but _showModel is still set below.
        if (uCreature.cData != null)
        {
            _goModel = goCreature.AddChild(Resources.Load<GameObject>(uCreature.cData.model));

            _goModel.transform.localPosition = Vector3.zero;

            // The prefab's own scale is kept as the target so the model can grow from zero back to
            // it.
            var targetScale = _goModel.transform.localScale;
            _goModel.transform.localScale = Vector3.zero;

            // Puts the model and its children on layer 0, Unity's Default layer.
            NGUITools.SetChildLayer(_goModel.transform, 0);
            _goModel.GetComponent<Animator>().Play("Idle");

            CreatureShadow cs = _goModel.GetComponent<CreatureShadow>();

            if (cs != null)
            {
                cs.activated = false;
            }

            // Matches SetupRarityStarDestination: with an odd rarity slot 0 is hidden, so star i
            // flies to slot i + 1; rarity 1 sends stars 0 and 1 to slots 1 and 2, copying each
            // slot's position, scale and rotation over 0.5 seconds.
            int oddStarCount = rarity % 2;
            for (int i = 0; i <= rarity; i++)
            {
                rarityStars[i].transform.DOMove(rarityStarsPos[i + oddStarCount].position, 0.5f).SetEase(Ease.OutQuad);
                rarityStars[i].transform.DOScale(rarityStarsPos[i + oddStarCount].localScale, 0.5f);
                rarityStars[i].transform.DORotate(rarityStarsPos[i + oddStarCount].eulerAngles, 0.5f, RotateMode.Fast);
            }

            goBanner.SetActive(true);
            // The banner drops from local Y 1500, set in ReloadInfo, to 783.
            goBanner.transform.DOLocalMoveY(783, 0.5f).SetEase(Ease.OutQuad);

            title.text = uCreature.cData.Title;
            title.enabled = true;

            // Turns the model -28 degrees around the world up axis through the dock's position.
            _goModel.transform.RotateAround(goCreature.transform.position, Vector3.up, -28.0f);
            // Once the model reaches full scale the callback plays the celebration, reveals the
            // description and ability panel, and only then shows the close button.
            _goModel.transform.DOScale(targetScale, 1.0f).SetEase(Ease.OutQuint).OnComplete(() =>
            {
                _goModel.GetComponent<Animator>().SetTrigger("Celebration");
                fxSpeedlines.SetActive(false);

                desc.text = uCreature.cData.Desc;
                desc.textInfo.characterCount = desc.text.Length;
                desc.enabled = true;

                // The first reveal starts the typing by enabling the effect; later reveals restart
                // it with the new text length.
                if (descEffect.enabled == false)
                {
                    descEffect.enabled = true;
                }
                else
                {
                    descEffect.ReStartTeletype(desc.text.Length);
                }

                ability.SetActive(true);
                abilityIcon.gameObject.SetActive(true);
                abilityIconBG.gameObject.SetActive(true);
                abilityDesc.gameObject.SetActive(true);
                abilityName.gameObject.SetActive(true);

                ability.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBack);

                goClose.SetActive(true);

            });
        }

        // Set as soon as the model tween starts, but OnTabPressed also needs desc.enabled, which
        // only the completion callback turns on.
        _showModel = true;
    }


    /// <summary>
    /// Activates the slots the stars will use and spaces them horizontally. An odd rarity (an even
    /// star count) hides slot 0 and uses slots 1 to rarity + 1 at ±46 and ±126.5; an even rarity
    /// uses slots 0 to rarity at ±100 and ±180, leaving slot 0's position as it is. Rarity 2 shows
    /// slots 0, 1 and 2, with 1 and 2 at -100 and 100.
    /// </summary>
    void SetupRarityStarDestination(int rarity)
    {
        int oddStarCount = 0;
        if ((rarity % 2) == 1)
        {
            oddStarCount = 1;
            rarityStarsPos[0].gameObject.SetActive(false);
        }
        int i;
        for (i = oddStarCount; i < 5; i++)
        {
            if (i <= (rarity + oddStarCount))
            {
                rarityStarsPos[i].gameObject.SetActive(true);
            }
            else
            {
                rarityStarsPos[i].gameObject.SetActive(false);
            }
        }

        float basePosX = 0;
        float outPosX = 0;

        if (oddStarCount == 1)
        {
            basePosX = 46.0f;
            outPosX = 126.5f;
        }
        else
        {
            basePosX = 100.0f;
            outPosX = 180.0f;
        }
        rarityStarsPos[1].transform.DOLocalMoveX(-basePosX, 0.0f);
        rarityStarsPos[2].transform.DOLocalMoveX(basePosX, 0.0f);
        rarityStarsPos[3].transform.DOLocalMoveX(-outPosX, 0.0f);
        rarityStarsPos[4].transform.DOLocalMoveX(outPosX, 0.0f);
    }

    #region Actions
    public void OnTabPressed()
    {
        // Reacts only once the description is shown: the first press finishes the typing, and a
        // press after it is complete closes the popup.
        if (_showModel && (desc.enabled))
        {
            if (descEffect.TeleTypeComplete == false)
            {
                descEffect.CompleteTeletype();
            }
            else
            {
                ClosePopup();
            }
        }
    }

    protected override void OnClose()
    {
        base.OnClose();
        // Restores the gacha background that ReloadInfo swapped for the showroom.
        UnityEventManager.TriggerStringEvent(EVENT_TYPE.ChangeBackground.ToString(), "gacha");
    }
    #endregion
}
