/*
 * Fills the lobby team slots from the current user's team list, then lifts each active slot's
 * icons and texts into one shared container. Loading runs on init and on every Reload and always
 * ends with ReloadInfo(true), which relies on LoadTeams having switched goNormal on first. A
 * static accessor exposes the slot chosen for the upgrade tutorial.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMyTeam : SceneSingleton<UIMyTeam>
{
    /// <summary>
    /// Reads the live singleton's slot at FtueUpgradableSlotIndex; with the default of -1 the array
    /// access throws, so the index must be set before use.
    /// </summary>
    public static UITeamSlot FTUEUpgradeSlot
    {
        get
        {
            return _instance.myTeams[FtueUpgradableSlotIndex];
        }
    }

    public static int FtueUpgradableSlotIndex = -1;
    
    public Transform tfTexts;
    public UITeamSlot[] myTeams;
    public Text totalHP;

    protected override void OnInit()
    {
        base.OnInit();

        LoadTeams();
    }

    public override void Reload()
    {
        LoadTeams();
    }

    /// <summary>
    /// Does nothing unless bInit is true. Each element kind gets its own pass, and SetParent
    /// appends it as the last child of tfTexts, so all creature icons come first, then gem icons,
    /// active icons, attack layouts, stars, counts, and last levels with attack counts; later
    /// siblings draw over earlier ones. Slots whose normal view is inactive move only their equip
    /// object, if any.
    /// </summary>
    public void ReloadInfo(bool bInit = false)
    {
        if (!bInit)
            return;

        for (int i = 0; i < myTeams.Length; i++)
        {
            if (myTeams[i].goNormal.activeInHierarchy) myTeams[i].iconCreature.transform.SetParent(tfTexts);
        }

        for (int i = 0; i < myTeams.Length; i++)
        {
            if (myTeams[i].goNormal.activeInHierarchy) myTeams[i].iconGem.transform.SetParent(tfTexts);
        }

        for (int i = 0; i < myTeams.Length; i++)
        {
            if (myTeams[i].goNormal.activeInHierarchy) myTeams[i].iconActive.transform.SetParent(tfTexts);
        }

        for (int i = 0; i < myTeams.Length; i++)
        {
            if (myTeams[i].goNormal.activeInHierarchy) myTeams[i].attackLayout.transform.SetParent(tfTexts);
        }

        for (int i = 0; i < myTeams.Length; i++)
        {
            if (myTeams[i].goNormal.activeInHierarchy) myTeams[i].goStars.transform.SetParent(tfTexts);
        }

        for (int i = 0; i < myTeams.Length; i++)
        {
            if (myTeams[i].goNormal.activeInHierarchy) myTeams[i].count.transform.SetParent(tfTexts);
        }

        for (int i = 0; i < myTeams.Length; i++)
        {
            if (myTeams[i].goNormal.activeInHierarchy)
            {
                myTeams[i].creatureLevel.transform.SetParent(tfTexts);
                myTeams[i].atkCount.transform.SetParent(tfTexts);
            }
            else if(myTeams[i].goEquip != null)
            {
                myTeams[i].goEquip.transform.SetParent(tfTexts);
            }
        }
    }

    /// <summary>
    /// Clears the static equip selection first. Slots past the end of the team list are emptied; a
    /// team entry without creature data leaves its slot as it was.
    /// </summary>
    private void LoadTeams()
    {
        UITeamSlot.SelectedEquip = null;
        List<UserCreature> teams = AccountManager.CurrentUser.GetTeams();

        for (int i = 0; i < myTeams.Length; ++i)
        {
            if (i >= teams.Count)
            {
                myTeams[i].SetEmpty();
            }
            else
            {
                CreatureData cData = teams[i].cData;
                if (cData != null)
                {
                    myTeams[i].goNormal.SetActive(true);
                    if(myTeams[i].goEquip != null)
                        myTeams[i].goEquip.SetActive(false);
                    myTeams[i].title.text = cData.Title;
                    myTeams[i].creatureName = cData.name;

                    // Icons are stored as SpriteRenderer prefabs under Resources; only their
                    // sprite is copied.
                    var copiedIconCreature = Resources.Load<SpriteRenderer>(cData.icon);
                    myTeams[i].iconCreature.sprite = copiedIconCreature.sprite;

                    // The gem icon is replaced only when a sprite exists for the creature type;
                    // otherwise the previous one stays.
                    var copiedIconGem = Configure.DataToSprite(cData.type);
                    if (copiedIconGem != null)
                    {
                        myTeams[i].iconGem.overrideSprite = copiedIconGem;
                    }

                    myTeams[i].creatureLevel.text = teams[i].level.ToString();
                    myTeams[i].Reload(teams[i]);
                    myTeams[i].atkCount.text = string.Format("x{0}",cData.attack);
                    myTeams[i].defCount.text = string.Format("x{0}",cData.defense);

                    // The attack layout key is looked up in HPData to find the icon to show.
                    HPData hpdata = HPData.Get(cData.attack_layout);
                    var copiedAttackLayout = Resources.Load<SpriteRenderer>(hpdata.icon);
                    myTeams[i].attackLayout.overrideSprite = copiedAttackLayout.sprite;
                }
            }
        }

        // Runs after the loop so activeInHierarchy reflects the goNormal state just set.
        ReloadInfo(true);
    }
}
