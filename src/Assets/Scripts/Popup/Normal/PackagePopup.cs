/*
 * Presents the store package held in PackageData.Current: its creature art and coin, creature, gem
 * and gold counts, discount and localized store price. OnOpen fills all of this from that package
 * and stores its product id, which OnBuyPressed later passes to the IAP manager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class PackagePopup : BasePopup<PackagePopup>
{
    public TextMeshProUGUI creatureCount;
    public TextMeshProUGUI gemCount;
    public TextMeshProUGUI goldCount;
    public TextMeshProUGUI price;
    public TextMeshProUGUI title;
    public TextMeshProUGUI discout;
    public Image creature;
    public Image creatureCoin;
    public GameObject promoVisual1;
    public GameObject promoVisual2;


    string _shopItemName = string.Empty;
    protected override void OnOpen()
    {
        base.OnOpen();
        // With no current package the popup closes itself at once.
        if (PackageData.Current == null)
        {
            ClosePopup();
            return;
        }

        _shopItemName = PackageData.Current.package;

        var creatureData = CreatureData.Get(PackageData.Current.creature, 1);

        // Each of the two starter product ids shows its own promo visual; any other id leaves both
        // visuals as the last open set them.
        switch (_shopItemName)
        {
            case "com.belsalin.sprouts.starter1":
                promoVisual1.SetActive(true);
                promoVisual2.SetActive(false);
                break;

            case "com.belsalin.sprouts.starter2":
                promoVisual1.SetActive(false);
                promoVisual2.SetActive(true);
                break;
                
        }

        var creatureObject = Resources.Load<GameObject>(creatureData.model2d);
        creature.overrideSprite = creatureObject.GetComponent<Image>().sprite;

        var creatureCoinRenderer = Resources.Load<SpriteRenderer>(creatureData.icon);
        creatureCoin.sprite = creatureCoinRenderer.sprite;

        title.text = PackageData.Current.Title;
        creatureCount.text = string.Format("x{0}", PackageData.Current.creature_count);
        gemCount.text = string.Format("{0}", PackageData.Current.gem_count);
        // The #,### format groups thousands, so 12000 shows as 12,000 while 0 shows as an empty
        // string.
        goldCount.text = string.Format("{0:#,###}", PackageData.Current.gold_count);
        discout.text = string.Format("{0}%", PackageData.Current.price_off_rate);

        // The price is updated only when the IAP manager is initialized and finds the product;
        // otherwise the label keeps its earlier text.
        if (Singleton<IAPManager>.Initialized)
        {
            Product product = Singleton<IAPManager>.Instance.GetProduct(_shopItemName);
            if (product != null)
            {
                
                price.text = product.metadata.localizedPriceString;
            }
        }
    }

    #region UI Events
    public void OnBuyPressed()
    {
        // Buys the product id stored by the most recent OnOpen.
        Singleton<IAPManager>.Instance.Purchase(_shopItemName);
    }

    #endregion
}
