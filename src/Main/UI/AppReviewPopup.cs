/*
 * Runs a rating prompt as a small state machine over which buttons are visible. Opening shows the
 * review and decline buttons and pops the stars in. Review opens the store page and leaves only
 * the close button. Decline shrinks the stars and offers feedback and remind, and both of those
 * just close the popup.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class AppReviewPopup : BasePopup<AppReviewPopup>
{
    // ----------------------------------------------
    // App Review Popup
    // ----------------------------------------------
    [Header("[ App Review Objects ]")]
    public GameObject goStars;
    public TextMeshProUGUI desc;
    public GameObject goReview;
    public GameObject goDecline;
    public GameObject goFeedback;
    public GameObject goRemind;
    public GameObject goClose;

    protected override void OnOpen()
    {
        base.OnOpen();
        goReview.SetActive(true);
        goDecline.SetActive(true);
        goClose.SetActive(false);
        goFeedback.SetActive(false);
        goRemind.SetActive(false);
        // Scale is zeroed first so the tween grows the stars from nothing to full size, starting
        // half a second after opening with the slight overshoot of OutBack.
        goStars.transform.localScale = Vector3.zero;
        goStars.transform.DOScale(Vector3.one, 0.5f).SetDelay(0.5f).SetEase(Ease.OutBack);

        desc.text = LocalizationData.Get("POPUP_APP_REVIEW_DESC");
    }

    public static float iOSVersion
    {
        get
        {
            var iOSVersion = -1.0f;

            // The prefix is stripped from this fixed string and the rest is parsed, so with this
            // literal the property returns 11.3.
            var text = "OS VersioniOS 11.3";
            var nativeVersion = text.Replace("OS VersioniOS ", string.Empty);
            float.TryParse(nativeVersion, out iOSVersion);
            return iOSVersion;
        }
    }



    public void OnReviewPressed()
    {
        goStars.SetActive(false);
        desc.text = LocalizationData.Get("POPUP_APP_REVIEW_THANK_MSG");
        Debug.Log(Application.identifier);
        Application.OpenURL(StoreManager.STORE_URL);
        goReview.SetActive(false);
        goDecline.SetActive(false);
        goRemind.SetActive(false);
        goFeedback.SetActive(false);
        goClose.SetActive(true);
    }

    public void OnRemindPressed()
    {
        OnClosePressed();
    }

    public void OnNoPressed()
    {
        goStars.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InOutQuart);
        desc.text = LocalizationData.Get("POPUP_APP_REVIEW_IMPROVE_MSG");
        goReview.SetActive(false);
        goDecline.SetActive(false);
        goClose.SetActive(false);
        goFeedback.SetActive(true);
        goRemind.SetActive(true);
    }

    public void OnFeedbackPressed()
    {
        OnClosePressed();
    }
}
