using System.Collections.Generic;
using System.Linq;
using Plugins.Store;

namespace H
{
	/// <summary>
	/// Drives the platform's app store. Owned non-consumables come back with the product list.
	/// </summary>
	public class StandaloneInventory : IViewHost
	{
		protected override void RequestProducts(List<XmlInAppProduct> configProducts)
		{
			int request = CurrentRequest();
			AppStore.RequestProducts(configProducts.Select(p => p.Id), delegate(List<AppStore.Product> listed) {
				OnProductsReceived(request, ToStoreProducts(configProducts, listed));
			});
		}

		protected override void RequestPurchase(string productId)
		{
			int request = CurrentRequest();
			Buy(GetConfigProducts(), productId, delegate(Purchase purchase, IabResult result) {
				OnPurchaseFinished(request, purchase, result);
			});
		}

		/// <summary>
		/// Buys from the app store; an unpaid answer gives a null purchase and its error.
		/// </summary>
		internal static void Buy(List<XmlInAppProduct> configProducts, string productId, System.Action<Purchase, IabResult> done)
		{
			XmlInAppProduct config = configProducts.Find(p => p.Id == productId);
			bool consumable = config != null && config.Type == XmlInAppProduct.InAppType.CONSUMABLE;
			AppStore.Purchase(productId, consumable, delegate(AppStore.PurchaseReply reply) {
				if (reply.Paid)
				{
					done(new Purchase(reply.ProductId, reply.TransactionId, string.Empty), IabResult.OK);
				}
				else
				{
					done(null, reply.Cancelled ? IabResult.ERROR_PURCHASE_CANCELLED : IabResult.ERROR_PURCHASE);
				}
			});
		}

		/// <summary>
		/// Products the store did not list are left out.
		/// </summary>
		internal static List<StoreProduct> ToStoreProducts(List<XmlInAppProduct> configProducts, List<AppStore.Product> listed)
		{
			if (listed == null)
			{
				return null;
			}
			List<StoreProduct> result = new List<StoreProduct>();
			foreach (AppStore.Product product in listed)
			{
				XmlInAppProduct config = configProducts.Find(p => p.Id == product.Id);
				if (config != null)
				{
					result.Add(CreateProduct(config, product.Title, product.Description, product.Price, product.Owned));
				}
			}
			return result;
		}
	}
}
