/*
 * Shows the pre-match intro with both players' names and creatures, then dismisses itself on a
 * timer. Open fills the two team slots before opening the popup. OnOpen schedules Hide for 4.5
 * seconds later. Hide reverses every assigned closing tween and schedules ClosePopup 0.5 seconds
 * after that, so the popup closes about 5 seconds after it opens.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class IntroPlayPopup : BasePopup<IntroPlayPopup>
{
    [Header("[ Play Info]")]
    public UIIntroTeamSlot myTeam;

    public UIIntroTeamSlot opponentTeam;

    public GameObject goVS;

    [Header("[ Tween Closing ]")]
    public TweenPosition twMyTeam;
    public TweenPosition twOppTeam;
    public TweenScale twVS;

    public TweenScale twMyBanner;
    public TweenScale twOppBanner;

    public static void Open(SproutCharacter myChar, SproutCharacter oppChar, OnPopupClose callback)
    {
        if(_popup != null)
        {
            _popup.ReloadInfo(myChar, oppChar);
            _popup.OpenPopup(callback);
        }
    }

    void ReloadInfo(SproutCharacter myChar, SproutCharacter oppChar)
    {
        myTeam.userName.text = myChar.userName;
        opponentTeam.userName.text = oppChar.userName;

        myTeam.SetCreatures(myChar.userCreatures);
        // Only the opponent slot passes the extra true argument to SetCreatures.
        opponentTeam.SetCreatures(oppChar.userCreatures, true);
    }

    void Hide()
    {
        // Each tween is optional; unassigned ones are skipped and the rest still reverse.
        if(twMyTeam != null)
        {
            twMyTeam.PlayReverse();
        }

        if(twOppTeam != null)
        {
            twOppTeam.PlayReverse();
        }

        if(twMyBanner != null)
        {
            twMyBanner.PlayReverse();
        }

        if(twOppBanner != null)
        {
            twOppBanner.PlayReverse();
        }

        if(twVS != null)
        {
            twVS.PlayReverse();
        }

        Invoke("ClosePopup", 0.5f);
    }

    protected override void OnOpen()
    {
        base.OnOpen();

        Invoke("Hide", 4.5f);
    }
}
