/*
 * Shows the details of a shop item and handles buying it with gems. OpenChest and OpenGold fill
 * the singleton instance through ReloadInfo or ReloadInfoGold, then open it. Each reload records
 * the item kind in _itemType and the looked-up entry in _shopData. OnBuyPressed reads those two
 * fields to choose between the gacha-open request and the plain buy request. It then maps the
 * server's errno to a localized warning and closes the popup. The chest and gold views share
 * iconChest, title, price and buyButton, while goChest and goGold toggle the parts that belong to
 * only one view.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopItemInfoPopup : BasePopup<ShopItemInfoPopup>
{
    // Chest Info
    [Header("[ Chest Info ]")]
	public Image iconChest;
    public TextMeshProUGUI tier;
    public TextMeshProUGUI title;
    public TextMeshProUGUI gold;
    public TextMeshProUGUI creature;
    public TextMeshProUGUI price;
    public GameObject goChest;

    // Gold Info
    [Header("[ Gold Info ]")]
    public TextMeshProUGUI goldOnly;
    public GameObject goGold;

    public AnimatedButton buyButton;
    public UIDropRate dropRate;

    /// <summary>
    /// Set by the last reload; OnBuyPressed uses it to pick which request to send.
    /// </summary>
    private ShopItemType _itemType = ShopItemType.CHEST;

    /// <summary>
    /// Entry found by the last reload, supplying name, icon, title, quantity and sale_price; it is
    /// null when that lookup found nothing.
    /// </summary>
    private ShopData _shopData = null;

    public static void OpenChest(string shopItemName, int currentTier)
    {
        // Does nothing if no instance is registered. Info is reloaded before OpenPopup, so the
        // popup appears already filled.
        if (_popup != null)
        {
            _popup.ReloadInfo(shopItemName, currentTier);
            _popup.OpenPopup(null, null);
        }
    }

    public static void OpenGold(string shopItemName)
    {
        if (_popup != null)
        {
            _popup.ReloadInfoGold(shopItemName);
            _popup.OpenPopup(null, null);
        }
    }

    void ReloadInfo(string shopItemName, int currentTier)
    {
        _itemType = ShopItemType.CHEST;

        _shopData = ShopData.Get(shopItemName);
        // When the lookup fails, the widgets keep whatever the previous item put there, and
        // OpenChest still opens the popup.
        if(_shopData == null)
        {
            return;
        }

        // The icon path names a prefab holding an Image; only its sprite is copied.
        Image img = CachedResources.Load<Image>(_shopData.icon);
        if(img != null)
        {
            iconChest.sprite = img.sprite;
        }

        goChest.SetActive(true);
        goGold.SetActive(false);

        tier.gameObject.SetActive(true);

        // Chest details are keyed by the shop item's name plus the player's current tier. If
        // nothing matches, the tier, title, gold and creature texts keep their old values and
        // dropRate is left as it was.
        ChestData data = ChestData.Get(_shopData.name, currentTier);
        if(data != null)
        {
            string intro = LocalizationData.Get("LABEL_RANK");
            // A tierbonus of 0 or less shows rank 1; a tierbonus of 3 shows the rank label
            // followed by 3.
            if (data.tierbonus > 0)
                tier.text = string.Format("{0} {1}", intro, data.tierbonus);
            else
                tier.text = string.Format("{0} {1}", intro, 1);
            title.text = LocalizationData.Get(data.title);
            gold.text = string.Format("{0}", data.gold_max);
            creature.text = string.Format("{0}", data.card_max);

            // The gold view hides dropRate, so the chest view must switch it back on here.
            dropRate.chestName = data.name;
            dropRate.gameObject.SetActive(true);
        }

        // TextMeshPro renders the gem sprite tag inline after the number.
        price.text = string.Format("{0}<sprite name=gem>", _shopData.sale_price);
        // Re-enabled on every reload because OnBuyPressed disables it.
        buyButton.interactable = true;
    }

    void ReloadInfoGold(string shopItemName)
    {
        _itemType = ShopItemType.GOLD;

        _shopData = ShopData.Get(shopItemName);
        if (_shopData == null)
        {
            return;
        }

        Image img = CachedResources.Load<Image>(_shopData.icon);
        if (img != null)
        {
            iconChest.sprite = img.sprite;
        }

        // Hides the chest-only parts, including the drop-rate panel and tier label, that an
        // earlier chest view may have shown.
        goChest.SetActive(false);
        dropRate.gameObject.SetActive(false);

        tier.gameObject.SetActive(false);
        goGold.SetActive(true);
        title.text = LocalizationData.Get(_shopData.title);
        // The #,### pattern adds group separators, so 12500 shows as 12,500; a quantity of 0
        // formats to an empty string.
        goldOnly.text = string.Format("{0:#,###}", _shopData.quantity);

        price.text = string.Format("{0}<sprite name=gem>", _shopData.sale_price);
        buyButton.interactable = true;
    }

    public void OnBuyPressed()
    {
        // Disabled at once so repeated taps cannot send a second request; it becomes interactable
        // again only on the next reload.
        buyButton.interactable = false;
        // This is a local balance check made before contacting the server, and the server can
        // still reply -3003.
        if(AccountManager.CurrentUser.CurrentGem >= _shopData.sale_price)
        {
            if(_itemType == ShopItemType.CHEST)
            {
                LoadingPopup.Open();
                // The loading overlay stays up until this callback runs. errno 0 means success,
                // the listed negative codes map to localized warnings, and any other code shows
                // nothing. The popup closes after every reply.
                ApiSender.Instance.P_USER_GACHA_OPEN_SHOP(_shopData.name, (recv) =>
                {
                    LoadingPopup.Close();
                    int result = (int)recv["errno"].n;
                    if (result == 0)
                    {
                        GachaStage.Show(_shopData.name);
                        QuestManager.Instance.Complete(102);
                    }
                    else
                    {
                        switch (result)
                        {
                            case -2013:
                                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_INVALID_CHEST");
                                break;
                            case -3001:
                                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_SHOP_NOT_FOR_SALE");
                                break;
                            case -3002:
                                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_SHOP_OUT_OF_STOCK");
                                break;
                            case -3003:
                                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_NOT_ENOUGH_GEM");
                                break;
                            case -1:
                                WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_CHEST");
                                break;
                        }
                    }

                    ClosePopup();
                });
            }
            else
            {
                LoadingPopup.Open();
                // Non-chest items go through the buy request, where success is only logged; -3004
                // is handled on this path and -2013 is not.
                ApiSender.Instance.P_USER_BUY_ITEM(_shopData.name, (recv) =>
                {
                    LoadingPopup.Close();
                    int result = (int)recv["errno"].n;
                    if (result == 0)
                    {
                        Debug.Log("Buy Item Success");
                    }
                    else
                    {
                        switch (result)
                        {
                            case -3001:
                                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_SHOP_NOT_FOR_SALE");
                                break;
                            case -3002:
                                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_SHOP_OUT_OF_STOCK");
                                break;
                            case -3003:
                                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_NOT_ENOUGH_GEM");
                                break;
                            case -3004:
                                WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_SHOP_INVALID_ITEM_TYPE");
                                break;
                            case -1:
                                WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_CHEST");
                                break;
                        }
                    }

                    ClosePopup();
                });
            }
        }
        else
        {
            WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_NOT_ENOUGH_GEM");
        }
    }
}
