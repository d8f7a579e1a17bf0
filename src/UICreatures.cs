/*
 * Builds and manages the creature list. The user's creatures are spawned as item prefabs under
 * goSelection, either all of them or only those of one type. The "FilterChanged" event rebuilds
 * the list, and "SelectCreature" opens a context menu or performs a team swap. Each rebuild
 * destroys the old items and the children of tfTexts. A frame later it resizes this rect,
 * refreshes every item and moves the items' overlay parts into tfTexts. _creatureItems indexes
 * must match the index given to each item, because selection events carry that index.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;


public class UICreatures : SceneSingleton<UICreatures>
{
    /// <summary>
    /// Count of items showing a "new" icon plus items whose level-up button is enabled; an item
    /// with both counts twice.
    /// </summary>
    public static int BadgeCount;

    public GameObject goSelection;
    public Transform tfTexts;
    public const float BOTTOM_MARGIN = 220;

    RectTransform _myRect;
    RectTransform _selectRect;
    RectTransform _bottomRect;

    bool _scrollup;
    float _startPosY;

    List<UICreatureItem> _creatureItems = new List<UICreatureItem>();
    string _lastFilter = string.Empty;

    /// <summary>
    /// Rebuilt only under the "all" filter, so after a type filter it still holds the last full
    /// list.
    /// </summary>
    public List<UserCreature> unlockedCreatures = new List<UserCreature>();

    public bool IsScrollUp
    {
        get { return _scrollup; }
    }

    protected override void OnInit()
    {
        _myRect = GetComponent<RectTransform>();
        _selectRect = goSelection.GetComponent<RectTransform>();
        // Records the resting Y before any scrolling; ScrollDown returns here.
        _startPosY = _myRect.anchoredPosition.y;

        UnityEventManager.StartListeningIntEvent("SelectCreature", OnCreaturSelected);
        UnityEventManager.StartListeningStringEvent("FilterChanged", OnFilterChanged);

        base.OnInit();

        // The list is built with every creature at startup.
        OnFilterChanged("all");

    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Listeners are removed here because they were added in OnInit and would otherwise outlive
        // this object.
        UnityEventManager.StopListeningIntEvent("SelectCreature", OnCreaturSelected);
        UnityEventManager.StopListeningStringEvent("FilterChanged", OnFilterChanged);

        
    }

    public override void Reload()
    {
        base.Reload();

        OnFilterChanged(_lastFilter);
    }

    public void ReloadInfo(bool bInit = false)
    {
        BadgeCount = 0;
        // Each pass over the items calls SetParent, which appends children in order. Each kind of
        // part (gem icons, stars, counts, labels) is therefore grouped in tfTexts, and later kinds
        // are drawn above earlier ones. The work happens only when bInit is true.
        for (int i = 0; i < _creatureItems.Count; i++)
        {
            if (bInit)
            {
                _creatureItems[i].goIcon.transform.SetParent(tfTexts);
            }
        }
        for (int i = 0; i < _creatureItems.Count; i++)
        {
            _creatureItems[i].ReloadInfo();

            // Counted after the item's own ReloadInfo, so the badge reflects the refreshed state.
            if (_creatureItems[i].goNewIcon.activeInHierarchy)
                BadgeCount++;

            if (_creatureItems[i].levelUpButton.interactable)
                BadgeCount++;

            if (bInit)
            {
                _creatureItems[i].iconGem.transform.SetParent(tfTexts);
            }
        }
        for (int i = 0; i < _creatureItems.Count; i++)
        {
            if (bInit)
            {
                for(int j =0; j< _creatureItems[i].rarityStars.Length;j++)
                {
                    _creatureItems[i].rarityStars[j].transform.SetParent(tfTexts);
                }
                _creatureItems[i].goNewIcon.transform.SetParent(tfTexts);
                _creatureItems[i].goEquipped.transform.SetParent(tfTexts);


            }
        }

        for (int i = 0; i < _creatureItems.Count; i++)
        {
            if (bInit) _creatureItems[i].count.transform.SetParent(tfTexts);

        }

        for (int i = 0; i < _creatureItems.Count; i++)
        {
            if (bInit)
            {
                _creatureItems[i].level.transform.SetParent(tfTexts);
                _creatureItems[i].newText.transform.SetParent(tfTexts);
            }
        }

        for (int i = 0; i < _creatureItems.Count; i++)
        {
            if (bInit)
            {
                _creatureItems[i].goAbility.transform.SetParent(tfTexts);
                _creatureItems[i].goTip.transform.SetParent(tfTexts);
            }
        }
    }

    public Vector3 GetCreaturePos(string cName)
    {
        UICreatureItem found = _creatureItems.Find(delegate (UICreatureItem item)
        {
            return item.creatureName.Equals(cName);
        });

        if (found != null)
        {
            return found.avatar.transform.position;
        }

        // If the name is not found, the first item's position is used, or the list container's
        // position when the list is empty.
        if (_creatureItems.Count == 0)
            return goSelection.transform.position;

        return _creatureItems[0].avatar.transform.position;
    }

    public UserCreature GetNextCreature(string creatureName)
    {
       

        for (int i = 0; i < unlockedCreatures.Count; i++)
        {
            if (unlockedCreatures[i].cData.name.Equals(creatureName))
            {
                // Cycles through the unlocked list. The last creature wraps to the first, and an
                // unknown name gives null.
                if (i + 1 < unlockedCreatures.Count)
                {
                    return unlockedCreatures[i + 1];
                }
                else
                {
                    return unlockedCreatures[0];
                }
            }
        }

        return null;
    }

    public void ScrollUp()
    {
        _scrollup = true;

        _myRect.DOAnchorPosY(SceneSingleton<UITeamScroll>.Instance.FolderingY, 0.5f);
    }

    public void ScrollDown()
    {
        _scrollup = false;

        _myRect.DOAnchorPosY(_startPosY, 0.5f);
    }

    void OnFilterChanged(string filter)
    {
        _lastFilter = filter;
        // 생성된 게 있으면 삭제
        for (int i = 0; i < _creatureItems.Count; i++)
        {
            Destroy(_creatureItems[i].gameObject);
        }

        // Destroy is deferred until the end of the frame, so childCount stays fixed while this
        // loop runs.
        for (int i = 0; i < tfTexts.childCount; i++)
        {
            Destroy(tfTexts.GetChild(i).gameObject);
        }

        _creatureItems.Clear();

        BadgeCount = 0;

        var index = 0;
        if (filter.Equals("all"))
        {
            unlockedCreatures.Clear();
            foreach(var creature in AccountManager.CurrentUser.hasCreatures)
            {
                // A creature counts as unlocked when its level is above 1 or it has a count above
                // zero. Items are created for every creature either way.
                if(creature.level >1 || creature.count >0)
                {
                    unlockedCreatures.Add(creature);
                }

                var go = Util.AddChild(goSelection, Resources.Load<GameObject>("Prefabs/UI/List/CreatureItem"));
                var creatureItem = go.GetComponent<UICreatureItem>();
                creatureItem.creatureName = creature.name;
                creatureItem.index = index++;

                _creatureItems.Add(creatureItem);

                // The equipped marker is shown when the creature belongs to the current team.
                if (AccountManager.CurrentUser.GetTeam(creature.name) != null)
                {
                    creatureItem.goEquipped.SetActive(true);
                }
                else
                {
                    creatureItem.goEquipped.SetActive(false);
                }
            }
        }
        else
        {
            foreach (var creature in AccountManager.CurrentUser.hasCreatures)
            {
                if (creature.cData.type.Equals(filter))
                {
                    var go = Util.AddChild(goSelection, Resources.Load<GameObject>("Prefabs/UI/List/CreatureItem"));
                    var creatureItem = go.GetComponent<UICreatureItem>();
                    creatureItem.creatureName = creature.name;
                    creatureItem.index = index++;

                    _creatureItems.Add(creatureItem);

                    if (AccountManager.CurrentUser.GetTeam(creature.name) != null)
                    {
                        creatureItem.goEquipped.SetActive(true);
                    }
                    else
                    {
                        creatureItem.goEquipped.SetActive(false);
                    }
                }
            }
        }

        // The resize and refresh wait one frame so the new items can affect the selection rect
        // first.
        StartCoroutine(UpdateRect());
    }

    IEnumerator UpdateRect()
    {
        yield return new WaitForEndOfFrame();

        // The height is at least 1600. For example, a selection rect of 2000 tall placed at Y -100
        // gives 2100, and the margin makes 2320. The width becomes zero.
        float height = Mathf.Max(1600, _selectRect.sizeDelta.y - _selectRect.anchoredPosition.y);
        _myRect.sizeDelta = Vector2.up * (height + BOTTOM_MARGIN);

        /* 용병 info 업데이트 */
        ReloadInfo(true);
        SceneSingleton<UITeamScroll>.Instance.UpdateScrollRect();
    }

    void OnCreaturSelected(int selectedIndex)
    {
        /* 종족 선택시  -1로 선택*/
        if (selectedIndex == -1)
            return;

        // selectedIndex is used directly as a list index, so it must come from an item in the
        // current list.
        UICreatureItem.Selected = _creatureItems[selectedIndex];
        /* 팀에 용병 스롯 선택한 상태에서 */
        if (UITeamSlot.Selected != null)
        {
            /* 용병을 선택 */
            if (UICreatureItem.Selected.goEquipped.activeInHierarchy)
            {
                SwapModePopup.SwapInTeams(UITeamSlot.Selected.creatureName, UICreatureItem.Selected.creatureName);
            }
            else
            {
                SwapModePopup.Swap(UITeamSlot.Selected.creatureName, UICreatureItem.Selected.creatureName);
            }
        }
        else
        /* 상세보기 팝업 하단에 :상세정보 / 교체 팝업 있음 */
        {
            ContextMenuPopup.Open(_creatureItems[selectedIndex].buttonPos.position, delegate (ContextMenuResult result)
            {
                if (result == ContextMenuResult.NONE)
                {
                    UICreatureItem.Selected = null;
                    /* 상세보기 */
                }
                else if (result == ContextMenuResult.INFO)
                {
                    OnInfoPressed();
                    /* 교체 */
                }
                else if (result == ContextMenuResult.SWAP)
                {
                    OnSwapPressed();
                }

            });
        }
    }

    public void OnInfoPressed()
    {
        if(UICreatureItem.Selected != null)
        {
            CreaturePopup.Open(UICreatureItem.Selected.creatureName);
            UICreatureItem.Selected = null;

            if (SwapModePopup.IsOpen)
            {
                SwapModePopup.Close();
            }
        }
    }

    public void OnSwapPressed()
    {
        /* 팀에 용병이 선택되어있음 */
        if (UITeamSlot.Selected != null)
        { // UITeamSlot 선택되어 있으면 
            SwapModePopup.Swap(UITeamSlot.Selected.creatureName, UICreatureItem.Selected.creatureName);
        }
        else
        {
            // Without a chosen team slot, swap mode opens for this creature, scrolls to the team
            // section and shows the arrows.
            SwapModePopup.Open(UICreatureItem.Selected.creatureName);
            SceneSingleton<UITeamScroll>.Instance.MoveTeamSection();
            SceneSingleton<UITeamScroll>.Instance.goArrows.SetActive(true);

        }
    }
}
