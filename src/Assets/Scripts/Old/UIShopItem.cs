/*
 * Displays one shop entry and routes presses by itemType. Chest and gold entries read ShopData by
 * shopItemName and open ShopItemInfoPopup, while in-app entries show the store's localized price
 * and start a purchase through IAPManager. Labels refresh on enable and whenever LanguageManager
 * raises LanguageChanged, and the handler is removed on disable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIShopItem : MonoBehaviour
{
    /// <summary>
    /// Static and shared by every entry; set on gold and in-app presses but not on chest presses.
    /// </summary>
    public static UIShopItem Current = null;
	
    [Header("[ Common ]")]
    public ShopItemType itemType;
    public AnimatedButton mainButton;
	public Image icon;
	public String shopItemName;	

	[Header("[ ChestShop ]")]
	public TextMeshProUGUI tier;
	public TextMeshProUGUI chestTitle;
	public TextMeshProUGUI price;

	[Header("[ GoldShop ]")]
	public TextMeshProUGUI goldTitle;
	public TextMeshProUGUI goldAmount;
	public TextMeshProUGUI goldPrice;

	[Header("[ Gem Shop ]")]
	public TextMeshProUGUI gemTitle;
	public TextMeshProUGUI gemAmount;
	public TextMeshProUGUI gemPrice;
    
    /// <summary>
    /// Tier read by the last chest Reload and passed to the chest popup by OnPressed.
    /// </summary>
    private Int32 _currentTier;

    // ------------------------------------------------------------

    private void OnEnable()
    {
        Reload();

        LanguageManager.LanguageChanged += OnLanguageChanged;
    }

    private void OnDisable()
    {
        LanguageManager.LanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged()
    {
        Reload();
    }

    /// <summary>
    /// <see cref="itemType"/>
    /// <see cref="shopItemName"/>
    /// </summary>
    private void Reload()
	{
        ShopData shopItem = ShopData.Get(shopItemName);

        switch (itemType)
        {
            case ShopItemType.CHEST:
            {
                // 유저가 보유한 티어의 정보를 가져오는 형태
                _currentTier = AccountManager.CurrentUser.PvpTier;

                if (shopItem == null)
                {
                    return;
                }

                String strLabelRank = LocalizationData.Get("LABEL_RANK");

                // A tier of zero or less is displayed as rank 1, but _currentTier keeps the raw
                // value that OnPressed passes on.
                if (_currentTier > 0)
                {
                    tier.text = String.Format("{0} {1}", strLabelRank, _currentTier);
                }
                else {
                    tier.text = String.Format("{0} {1}", strLabelRank, "1");
                }
                

                chestTitle.text = LocalizationData.Get(shopItem.title);
                price.text = String.Format("{0}<sprite name=gem>", shopItem.sale_price);

                break;
            }

            case ShopItemType.GOLD:
            {
                
                if (shopItem == null)
                {
                    return;
                }

                // The #,### format inserts the current culture's group separator, e.g. 25000 as
                // 25,000, and turns a quantity of zero into an empty string.
                goldAmount.text = String.Format("{0:#,###}", shopItem.quantity);
                goldPrice.text = String.Format("{0}<sprite name=gem>", shopItem.sale_price);

                break;
            }

		    case ShopItemType.INAPP:
            {
			    // The price text is left as it was until IAPManager is initialized and returns a
			    // product for this name.
			    if (IAPManager.Initialized == true)
			    {
				    UnityEngine.Purchasing.Product product = IAPManager.Instance.GetProduct(shopItemName);
				    if (product != null)
				    {
                        gemPrice.text = product.metadata.localizedPriceString;
				    }
			    }

			    break;
            }
        }
	}

	public void OnPressed()
	{
        switch(itemType)
        {
            case ShopItemType.CHEST:
                ShopItemInfoPopup.OpenChest(shopItemName, _currentTier);
                break;

            case ShopItemType.GOLD:
                ShopItemInfoPopup.OpenGold(shopItemName);
                Current = this;
                break;

            case ShopItemType.INAPP:  
                IAPManager.Instance.Purchase(shopItemName);
                Current = this;
                break;
        }
	}
}
