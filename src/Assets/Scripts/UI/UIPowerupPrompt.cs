/*
 * Shows a power-up banner. SetInfo colours the frame by creature type and sets the 2D icon and
 * prompt text. Run slides the banner and creature image in, turns on the stage power-up effect and
 * schedules CloseRun. CloseRun slides both out, hides the object, turns the effect off and raises
 * "CompletePrompt".
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerupPrompt : MonoBehaviour
{
    public Image bgFrame;
    public TextMeshProUGUI prompt;

    public RectTransform rect;
    public RectTransform rectCreature;
    
    public float runPos_prompt = -2152f;
    public float closePos_prompt = 2152f;
    public float runPos_Creature = -446f;
    public float closePos_Creature = -909f;
    public float duration;

    public Image icon;
    
    private Color _mainColor;
    
    public void SetInfo(CreatureData pCreature)
    {
        if (pCreature == null)
        {
            return;
        }
        
        // Stored so that Run, which must follow SetInfo, can pass the same colour to the stage
        // effect.
        _mainColor = Configure.DataToChargeColor(pCreature.type);
            
        bgFrame.color = _mainColor;

        Image icon_main = Resources.Load<Image>(pCreature.model2d);
        if (icon_main != null)
        {
            icon.overrideSprite = icon_main.sprite;
        }
        
        PowerUpData powerUp_active_extract = PowerUpData.Get(pCreature.active);
        if (powerUp_active_extract != null)
        {
            prompt.text = powerUp_active_extract.Prompt;
            // Set only when a prompt exists; otherwise duration keeps its earlier or Inspector
            // value, and Run schedules CloseRun only if that value is positive.
            duration = 1.2f; 
        }
    }

    public void Run()
    {
        gameObject.SetActive(true);
        SceneSingleton<PlayStage>.Instance.ShowFxPowerUp(_mainColor);
        
        // A zero-length tween snaps the banner off-screen first, so each run slides in from the
        // same place.
        rect.DOAnchorPosX(runPos_prompt, 0.0f);
        rect.DOAnchorPosX(0.0f, 0.2f);                       
        rectCreature.DOAnchorPosX(runPos_Creature, 0.2f);

        if (duration > 0.0f)
        {
            Invoke("CloseRun", duration);
        }
    }

    public void CloseRun()
    {
        rectCreature.DOAnchorPosX(closePos_Creature, 0.2f);                       
        rect.DOAnchorPosX(closePos_prompt, 0.2f).OnComplete(()=>
        {
            gameObject.SetActive(false);
            SceneSingleton<PlayStage>.Instance.HideFxPowerUp();
            UnityEventManager.TriggerEvent("CompletePrompt");
        });        
    }
}
