// Stand-in for Unity IAP's UnityEngine.Purchasing Product and ProductMetadata: a product and its store price as plain data.
namespace UnityEngine.Purchasing
{
	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}

		public string localizedPriceString { get; }
		public string localizedTitle { get; }
		public string localizedDescription { get; }
		public string isoCurrencyCode { get; }
		public decimal localizedPrice { get; }
	}

	public class Product
	{
		/// <summary>
		/// Public here, while Unity IAP's Product constructor is internal, so outside this stub
		/// only the store creates products.
		/// </summary>
		public Product(string id, ProductMetadata metadata)
		{
			this.id = id;
			this.metadata = metadata;
		}

		public string id { get; }
		public ProductMetadata metadata { get; }
		public string receipt { get; internal set; }
	}
}
