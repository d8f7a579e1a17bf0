/*
 * Shows a short floating message that rises and fades, then closes itself after the given
 * duration.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class CheerPopup : BasePopup<CheerPopup>
{
    public TextMeshProUGUI msg;

    float _duration = 0.0f;

    /// <summary>
    /// Requests that arrive while the message is visible are dropped. Otherwise the color, position
    /// and duration are reset, because the last run left the text faded and raised.
    /// </summary>
    public static void Open(string message, float duration)
    {
        if (_popup != null)
        {
            if (_popup.goPopup.activeInHierarchy == true)
            {
                return;
            }

            _popup.msg.text = message;
            _popup.msg.color = Color.white;
            _popup.msg.transform.localPosition = Vector3.zero;
            _popup._duration = duration;
            _popup.OpenPopup(null, null);
        }
    }

    protected override void OnOpen()
    {
        base.OnOpen();

        _popup.msg.transform.DOLocalMoveY(230, 2f).SetEase(Ease.InQuart);
        _popup.msg.DOColor(Color.clear, _duration).SetEase(Ease.InQuart);
        Invoke("ClosePopup", _duration);
    }
}
