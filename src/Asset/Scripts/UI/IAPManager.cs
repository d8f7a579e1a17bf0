using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

// In-app purchases: the store's products (the packages and the shop's gem packs), a purchase, and its receipt verified by the API server.
public class IAPManager : Singleton<IAPManager>, IStoreListener
{
	IStoreController _controller;
	List<Product> _pending = new List<Product>();

	protected override void OnInit()
	{
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (PackageData package in PackageData.GetAll())
		{
			builder.AddProduct(package.package, ProductType.Consumable);
		}
		JSONObject shop = new JSONObject(Resources.Load<TextAsset>("Data/item_shop").text);
		foreach (JSONObject item in shop["item_shop"].list)
		{
			if (item["type"].str == "gem")
			{
				builder.AddProduct(item["item_name"].str, ProductType.Consumable);
			}
		}
		UnityPurchasing.Initialize(this, builder);
	}

	public Product GetProduct(string productId)
	{
		return _controller == null ? null : _controller.products.WithID(productId);
	}

	public void Purchase(string productId)
	{
		Product product = GetProduct(productId);
		if (product == null)
		{
			WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_PURCHASE");
			return;
		}
		BasePopup<LoadingPopup>.Open();
		_controller.InitiatePurchase(product);
	}

	// Sends again the receipts the server has not answered yet.
	public void Restore()
	{
		foreach (Product product in _pending.ToArray())
		{
			SendReceipt(product);
		}
	}

	#region IStoreListener
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		_controller = controller;
		_initialized = true;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("IAP initialize failed : " + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		_pending.Add(e.purchasedProduct);
		SendReceipt(e.purchasedProduct);
		return PurchaseProcessingResult.Pending;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		Debug.Log("Purchase failed : " + product.id + " (" + reason + ")");
		BasePopup<LoadingPopup>.Close();
		WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_PURCHASE");
	}
	#endregion

	// Google Play: the purchase data and its signature; App Store: the receipt as it is.
	void SendReceipt(Product product)
	{
		JSONObject receipt = new JSONObject(product.receipt);
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Singleton<ApiSender>.Instance.P_SHOP_BUY_ITEM_APPLE(receipt["Payload"].str, product.id, recv => OnVerified(product, recv));
		}
		else
		{
			JSONObject payload = new JSONObject(receipt["Payload"].str);
			Singleton<ApiSender>.Instance.P_SHOP_BUY_ITEM_GOOGLE(payload["json"].str, payload["signature"].str, product.id, recv => OnVerified(product, recv));
		}
	}

	// AccountManager has credited the answer (gems, or the package's chest in GachaStage); a receipt the server answered is done with.
	void OnVerified(Product product, JSONObject recv)
	{
		BasePopup<LoadingPopup>.Close();
		int errno = (int)recv["errno"].n;
		if (errno != (int)ErrNo.ERR_NETWORK)
		{
			_pending.Remove(product);
			_controller.ConfirmPendingPurchase(product);
		}
		if (errno != (int)ErrNo.E_OK)
		{
			WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_PURCHASE");
		}
	}
}
