/*
 * Lists the configured products through the app store, then asks it to restore past purchases and
 * adds those to the inventory. Both requests carry the request number taken when they start, and
 * purchases go through StandaloneInventory.Buy.
 */
using System.Collections.Generic;
using Plugins.Store;

namespace H
{
	/// <summary>
	/// Drives the iPhone app store, which does not mark owned products in its list: after listing,
	/// the paid purchases are restored into the inventory.
	/// </summary>
	public class MobileInventory : IViewHost
	{
		protected override void RequestProducts(List<XmlInAppProduct> configProducts)
		{
			// The number is taken before the store call, so if Cancel or ah increments it
			// meanwhile, OnProductsReceived drops this answer.
			int request = CurrentRequest();
			AppStore.RequestProducts(configProducts.ConvertAll(p => p.Id), delegate(List<AppStore.Product> listed) {
				List<StoreProduct> products = StandaloneInventory.ToStoreProducts(configProducts, listed);
				// A null list means listing failed. No restore starts, and OnProductsReceived ends
				// the session with ERROR_GET_PRODUCTS.
				if (products != null)
				{
					products.ForEach(p => p.Owned = false);
					AppStore.RestorePurchases(delegate(List<AppStore.PurchaseReply> restored) {
						RestorePurchases(configProducts, restored);
					});
				}
				OnProductsReceived(request, products);
			});
		}

		protected override void RequestPurchase(string productId)
		{
			int request = CurrentRequest();
			StandaloneInventory.Buy(GetConfigProducts(), productId, delegate(Purchase purchase, IabResult result) {
				OnPurchaseFinished(request, purchase, result);
			});
		}

		private void RestorePurchases(List<XmlInAppProduct> configProducts, List<AppStore.PurchaseReply> restored)
		{
			// Restored replies are dropped when no inventory has been loaded.
			if (inventory == null)
			{
				return;
			}
			List<Purchase> purchases = new List<Purchase>();
			foreach (AppStore.PurchaseReply reply in restored)
			{
				XmlInAppProduct config = configProducts.Find(p => p.Id == reply.ProductId);
				Purchase purchase = new Purchase(reply.ProductId, reply.TransactionId, string.Empty);
				// An id missing from the configuration counts as NON_CONSUMABLE, as in
				// OnPurchaseFinished.
				purchase.Type = config != null ? config.Type : XmlInAppProduct.InAppType.NON_CONSUMABLE;
				purchase.State = PurchaseState.NOT_REDEEMED;
				purchases.Add(purchase);
			}
			inventory.AddMissingPurchases(purchases);
		}
	}
}
