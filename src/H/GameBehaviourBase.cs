/*
 * Connects the in-app store flow to a Facebook store bridge: product and purchase requests go out
 * through storeBridge, and the bridge's semicolon-separated text answer comes back through a(),
 * which reports it against the request id saved when that request was made.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ads;

namespace H
{
	/// <summary>
	/// Sells through the Facebook store bridge. Subclasses set storeBridge when activated and load
	/// the inventory in Setup, which runs once on the first frame after activation.
	/// </summary>
	public class GameBehaviourBase : IViewHost, j.jR
	{
		internal FacebookStoreBridge storeBridge;
		private bool setUp;
		private bool purchasePending;
		private int productsRequest;
		private int purchaseRequest;

		/// <summary>
		/// Overrides must call this base, or setUp stays false and Tick calls Setup again every
		/// frame.
		/// </summary>
		public virtual void Setup()
		{
			setUp = true;
		}

		public override void Tick()
		{
			base.Tick();
			if (!setUp && storeBridge != null)
			{
				Setup();
			}
		}

		protected override void RequestProducts(List<XmlInAppProduct> configProducts)
		{
			// Saved before asking the bridge so a() can report the answer under this request; with
			// no bridge, no answer comes.
			productsRequest = CurrentRequest();
			if (storeBridge != null)
			{
				storeBridge.Z();
			}
		}

		protected override void RequestPurchase(string productId)
		{
			purchaseRequest = CurrentRequest();
			purchasePending = true;
			storeBridge.h(productId);
		}

		/// <summary>
		/// "getProducts;b64;..." (each "id;price;title;description;0"), "purchase;id;paymentId;time"
		/// or an error for the pending request.
		/// </summary>
		public void a(string answer)
		{
			string[] fields = answer.Split(';');
			if (fields[0] == "getProducts" && fields.Length > 1 && fields[1].Length > 0)
			{
				List<XmlInAppProduct> configProducts = GetConfigProducts();
				List<StoreProduct> listed = new List<StoreProduct>();
				for (int i = 1; i < fields.Length; i++)
				{
					// Each field is Base64 of UTF-8 text; products missing from the config, or
					// with fewer than four parts, are dropped.
					string[] product = Encoding.UTF8.GetString(Convert.FromBase64String(fields[i])).Split(';');
					XmlInAppProduct config = configProducts.Find(p => p.Id == product[0]);
					if (config != null && product.Length >= 4)
					{
						listed.Add(CreateProduct(config, product[2], product[3], product[1], false));
					}
				}
				OnProductsReceived(productsRequest, listed);
			}
			else if (fields[0] == "purchase" && fields.Length > 2)
			{
				purchasePending = false;
				OnPurchaseFinished(purchaseRequest, new Purchase(fields[1], fields[2], fields.Length > 3 ? fields[3] : string.Empty), IabResult.OK);
			}
			else if (purchasePending)
			{
				purchasePending = false;
				OnPurchaseFinished(purchaseRequest, null, IabResult.ERROR_PURCHASE);
			}
			else
			{
				OnProductsReceived(productsRequest, null);
			}
		}
	}
}
