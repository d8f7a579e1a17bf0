/*
 * Fades the alert image out once, or pulses it without end, activating the object first if needed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIRedAlert : SceneSingleton<UIRedAlert>
{
    public Image alert;
    private object _tween;

    /// <summary>
    /// Stops the stored pulse when the object is disabled, which also happens when BlinkOnce's fade
    /// hides the object.
    /// </summary>
    private void OnDisable()
    {
        if (_tween is Tween t && t.IsActive())
        {
            t.Kill();
        }
        _tween = null;
    }

    public void BlinkOnce()
    {
        if (alert == null)
        {
            return;
        }
        
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }

        if (_tween is Tween t && t.IsActive())
        {
            return;
        }

        // The one-shot fade is not stored, so only a running pulse blocks it; after hiding, the
        // alpha is reset to 1 for the next blink.
        alert.DOFade(0, 0.5f).OnComplete(() =>
        {
            gameObject.SetActive(false);
            alert.DOFade(1.0f, 0.0f);
        });
    }

    public void BlinkContinuous()
    {
        if (alert == null)
        {
            return;
        }
        
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
        
        if (_tween is Tween t && t.IsActive() && t.IsPlaying())
        {
            return;
        }
        
        alert.DOFade(1.0f, 0f);
        _tween = alert.DOFade(0, 0.5f).SetLoops(-1, LoopType.Yoyo);
    }  
}
