/*
 * Fades a canvas group in over 0.25 s and out over 2 s with an InExpo ease. A hide that arrives
 * during a running fade-in waits for that fade to complete, which is why Preview can call show and
 * then hide back to back.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SlotFTUETip : MonoBehaviour
{
    public CanvasGroup canvasGroup;

    private Tweener fadeIn;
    private Tweener fadeOut;
    public void ShowSlotFTUE()
    {
        fadeOut.Kill();

        fadeIn = canvasGroup.DOFade(1, 0.25f);
    }

    public void HideSlotFTUE()
    {
        if (fadeIn.IsActive())
        {
            fadeIn.OnComplete(() =>
            {
                fadeOut = canvasGroup.DOFade(0, 2).SetEase(Ease.InExpo);

                fadeIn.Kill();
            });
        }
        else
        {
            fadeOut = canvasGroup.DOFade(0, 2).SetEase(Ease.InExpo);

            fadeIn.Kill();
        }
    }
    public void Preview()
    {
        ShowSlotFTUE();
        HideSlotFTUE();
    }
}
