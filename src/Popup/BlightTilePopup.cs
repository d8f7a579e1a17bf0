/*
 * Turns on the play stage's attack-node tutorial mode while the popup is open; on close it sends
 * the popup back and turns that mode off.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class BlightTilePopup : BasePopup<BlightTilePopup>
{
    protected override void OnOpen()
    {
        base.OnOpen();

        SceneSingleton<PlayStage>.Instance.SetAttackNodeFTUE(true);
    }

    protected override void OnClose()
    {
        SetBack();
        SceneSingleton<PlayStage>.Instance.SetAttackNodeFTUE(false);
    }
    
}
