/*
 * Shows the player's lives as either a full panel or a refill panel. The refill panel has a
 * countdown and either a gem purchase button or a shop link, chosen by the current gem count.
 * OnOpen sizes the popup by PvE progress and reads the refill price. In this class, UpdatePopup is
 * reached only through the static OnUpdate. Purchase results are reported only through warning
 * popups for known error codes.
 */
using UnityEngine;
using TMPro;
using System;
using DG.Tweening;

public class LifeRefillPopup : BasePopup<LifeRefillPopup>
{
    public GameObject goBuy;
    public GameObject goComplete;

    public GameObject goBuyButton;
    public GameObject goShopButton;

    public GameObject goDuelButton;

    public TextMeshProUGUI lifeStatus;
    public TextMeshProUGUI buyText;
    public TextMeshProUGUI shopText;

    /// <summary>
    /// Fallback price compared against the gem count when the item_life_refill shop entry is
    /// missing.
    /// </summary>
    int _salePrice = 50;

    static OnApiCallBack amn;

    public static void OnUpdate()
    {
        _popup.UpdatePopup();
    }

    protected override void OnOpen()
    {
        base.OnOpen();
        RectTransform rectPop = goPopup.GetComponent<RectTransform>();
        Debug.Log("CURRENT PVE STAGE = " + AccountManager.CurrentUser.PvEStageNo);
        // Below stage 20 the duel button is hidden and the popup shrinks from 1400 to 1170 units
        // tall.
        if(AccountManager.CurrentUser.PvEStageNo < 20)
        {
            rectPop.sizeDelta = new Vector2(rectPop.sizeDelta.x, 1170);
            goDuelButton.SetActive(false);
        }
        else
        {
            rectPop.sizeDelta = new Vector2(rectPop.sizeDelta.x, 1400);
            goDuelButton.SetActive(true);
        }

        ShopData sData = ShopData.Get("item_life_refill");
        if(sData != null)
        {
            buyText.text = string.Format("{0}<sprite name=gem>", sData.sale_price);
            shopText.text = string.Format("{0}<sprite name=gem>", sData.sale_price);
            _salePrice = sData.sale_price;
        }
    }

    void UpdatePopup()
    {
        // Exactly 5 hearts shows the complete panel; any other count shows the refill panel.
        if(AccountManager.CurrentUser.Heart == 5)
        {
            goComplete.SetActive(true);
            goBuy.SetActive(false);
        }
        else
        {
            goComplete.SetActive(false);
            goBuy.SetActive(true);

            // Example: with a price of 50, a player holding 50 gems gets the buy button and one
            // holding 49 gets the shop button.
            if(AccountManager.CurrentUser.CurrentGem >= _salePrice)
            {
                goBuyButton.SetActive(true);
                goShopButton.SetActive(false);
            }
            else
            {
                goBuyButton.SetActive(false);
                goShopButton.SetActive(true);
            }

            DateTime nextUpdateTimeUTC = AccountManager.CurrentUser.LastHeartChargeTime;
            // Remaining time is 25 minutes minus the time since the last charge: 600 elapsed
            // seconds leaves 900, shown as 15m 00s.
            double remingSec = 25*60 - DateTime.UtcNow.Subtract(nextUpdateTimeUTC).TotalSeconds;

            int sec = (int)(remingSec);
            lifeStatus.text = string.Format("{0} {1}m {2:D2}s", LocalizationData.Get("MSG_TIME_REMINING_LIFE"), sec/60, sec%60);
        }
    }

    public void OnBuyPressed()
    {
        LoadingPopup.Open();

        Singleton<ApiSender>.Instance.P_USER_BUY_ITEM("item_fill_max_heart", (recv) =>
        {
            LoadingPopup.Close();

            // Zero falls through with no message. -1 and -3001 to -3004 map to warning texts, and
            // any other code is ignored.
            int nErrorCode = (int)recv["errno"].n;
            if(nErrorCode == 0)
            {

            }
            else if(nErrorCode == -3001) // USER_BUY_SHOP_ITEM
            {
                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_SHOP_NOT_FOR_SALE");
            }
            else if(nErrorCode == -3002) // USER_BUY_SHOP_ITEM
            {
                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_SHOP_OUT_OF_STOCK");
            }
            else if(nErrorCode == -3003) // USER_BUY_SHOP_ITEM
            {
                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_NOT_ENOUGH_GEM");
            }
            else if(nErrorCode == -3004) // USER_BUY_SHOP_ITEM
            {
                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_SHOP_INVALID_ITEM_TYPE");
            }
            else if(nErrorCode == -1)
            {
                WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_CHEST");
            }

            return;
        });
    }

    public void OnGoShopPressed()
    {
        UnityEventManager.TriggerIntEvent("PageScroll", 0);
        SceneSingleton<UIShopScroll>.Instance.ScrollGem();
        ClosePopup();
    }

    public void OnPlayPressed()
    {
        // Opens the stage numbered PvEStageNo + 1 if it exists; the popup closes in either case.
        PvEData pData = PvEData.GetStage(AccountManager.CurrentUser.PvEStageNo + 1);
        if(pData != null)
        {
            SelectPvEPopup.Open(pData, false);
        }
        ClosePopup();
    }
}
