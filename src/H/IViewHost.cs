using System;
using System.Collections.Generic;
using System.Linq;
using Ads;
using App.Configuration;
using Core;
using ProtoBuf;
using Startup;

namespace H
{
	/// <summary>
	/// Base of the platform inventories. It owns the saved InAppInventory, the products the store
	/// listed and the store session, and turns store answers into inventory changes and root events.
	/// Subclasses talk to their store through RequestProducts and RequestPurchase and answer
	/// through OnProductsReceived and OnPurchaseFinished.
	/// </summary>
	public abstract class IViewHost : SceneState
	{
		public enum SessionState
		{
			/// <summary>Store connected, products listed.</summary>
			aMi,
			/// <summary>Connecting or listing products.</summary>
			aMI,
			/// <summary>Not connected: failed or cancelled.</summary>
			aMJ
		}

		public enum IabResult
		{
			OK,
			ERROR_INITIALIZING_FAILED,
			ERROR_GET_PRODUCTS,
			ERROR_PURCHASE,
			ERROR_PURCHASE_CANCELLED,
			ERROR_ITEMS_ALREADY_RECEIVED,
			ERROR_CONSUME
		}

		public enum PurchaseState
		{
			NOT_REDEEMED,
			REDEEMED
		}

		/// <summary>
		/// A paid purchase as saved in the inventory.
		/// </summary>
		[ProtoContract]
		public class Purchase
		{
			[ProtoMember(1)]
			public string Sku;
			[ProtoMember(2)]
			public string TransactionId;
			[ProtoMember(3)]
			public string Receipt;
			[ProtoMember(4)]
			public XmlInAppProduct.InAppType Type;
			[ProtoMember(5)]
			public PurchaseState State;

			public Purchase()
			{
			}

			public Purchase(string sku, string transactionId, string receipt)
			{
				Sku = sku;
				TransactionId = transactionId;
				Receipt = receipt;
			}

			/// <summary>The product id.</summary>
			public string aMN
			{
				get { return Sku; }
			}

			public bool IsConsumable()
			{
				return Type == XmlInAppProduct.InAppType.CONSUMABLE;
			}

			public bool a()
			{
				return IsConsumable();
			}

			public override string ToString()
			{
				return "Sku: " + Sku + " TransactionId: " + TransactionId + " Type: " + Type + " State: " + State;
			}
		}

		/// <summary>
		/// A product as the store lists it: aMl id, aMM title, aMK description, aML price text.
		/// </summary>
		public class StoreProduct
		{
			public string Sku;
			public string Title;
			public string Description;
			public string Price;
			public bool Owned;
			public XmlInAppProduct.InAppType Type;

			public string aMl
			{
				get { return Sku; }
			}

			public string aMM
			{
				get { return Title; }
			}

			public string aMK
			{
				get { return Description; }
			}

			public string aML
			{
				get { return Price; }
			}

			public bool IsConsumable()
			{
				return Type == XmlInAppProduct.InAppType.CONSUMABLE;
			}

			public bool a()
			{
				return IsConsumable();
			}

			public override string ToString()
			{
				return Sku + " " + Price + " " + Type + (Owned ? " owned" : string.Empty);
			}
		}

		/// <summary>
		/// A move of items as the achievements read it: CostAmount of CostType for GainAmount of
		/// GainType.
		/// </summary>
		public class Transaction
		{
			public string CostType;
			public int CostAmount;
			public string GainType;
			public int GainAmount;
		}

		/// <summary>The store listed its products.</summary>
		public class ProductsReceivedEvent
		{
		}

		/// <summary>A store request ended; A() is true when it failed.</summary>
		public class PurchaseResultEvent
		{
			public IabResult aMj;

			public bool A()
			{
				return aMj != IabResult.OK;
			}
		}

		/// <summary>A paid purchase (aMS) entered the inventory.</summary>
		public class InventoryChangedEvent
		{
			public Purchase aMS;
		}

		/// <summary>An item was bought with coins; ItemId names it.</summary>
		public class InventoryEmptyEvent
		{
			public string ItemId;
		}

		/// <summary>A consumable purchase (aMs) was redeemed into items, or items were moved (aMs null).</summary>
		public class ItemConsumedEvent
		{
			public Purchase aMs;
		}

		/// <summary>The inventory recorded a transfer.</summary>
		public class TransferEvent
		{
			public InAppInventory.InventoryTransfer Transfer;
		}

		/// <summary>A recorded transfer, as a transaction.</summary>
		public class TransactionEvent
		{
			public Transaction Transaction;
		}

		/// <summary>The server inventory was applied to the local one.</summary>
		public class hc
		{
		}

		/// <summary>The store session started connecting.</summary>
		public class ProgressChangedEvent
		{
		}

		/// <summary>The store session failed or was cancelled.</summary>
		public class WarningChangedEvent
		{
		}

		/// <summary>
		/// The device storage the inventory and the economy state are kept in.
		/// </summary>
		public class InventoryStorage : LocalStorage
		{
			public T Read<T>(string key) where T : class
			{
				return LoadObject<T>(key);
			}

			public void Write<T>(string key, T value)
			{
				SaveObject<T>(key, value);
			}

			public void Delete(string key)
			{
				SerializeObject(key);
			}

			public string Serialize<T>(T value)
			{
				return SerializeObject<T>(value);
			}

			public T Deserialize<T>(string text) where T : class
			{
				return DeserializeObject<T>(text);
			}
		}

		private const string InventoryKey = "inventory";

		protected InAppInventory inventory;
		protected List<StoreProduct> products = new List<StoreProduct>();
		private SessionState session = SessionState.aMJ;
		// Answers of requests made before the last Cancel carry an older number and are dropped.
		private int requestNumber;
		private InventoryStorage storage;

		public InventoryStorage Storage
		{
			get { return storage ?? (storage = new InventoryStorage()); }
		}

		public InventoryStorage Serializer
		{
			get { return Storage; }
		}

		public InAppInventory GetInventory()
		{
			return inventory;
		}

		public InAppInventory aF()
		{
			return inventory;
		}

		public InAppInventory GetStore()
		{
			return inventory;
		}

		public List<StoreProduct> af()
		{
			return products;
		}

		public SessionState aG()
		{
			return session;
		}

		public void SaveInAppInventory(string text)
		{
			Storage.SaveObject(InventoryKey, text);
		}

		/// <summary>
		/// Loads the saved inventory; nothing saved gives an empty one.
		/// </summary>
		public virtual void aE()
		{
			inventory = InAppInventory.Load(this, Storage.ReadValue(InventoryKey));
		}

		/// <summary>
		/// Starts the store session once the manager is in the tree.
		/// </summary>
		public void Y()
		{
			if (session != SessionState.aMi)
			{
				aI();
			}
		}

		/// <summary>
		/// (Re)connects to the store and lists the products of this application, unless connected
		/// or connecting.
		/// </summary>
		public void aI()
		{
			if (session == SessionState.aMI || session == SessionState.aMi)
			{
				return;
			}
			SetSession(SessionState.aMI);
			RequestProducts(GetConfigProducts());
		}

		/// <summary>
		/// Gives up the pending connection.
		/// </summary>
		public void ag()
		{
			if (session == SessionState.aMI)
			{
				requestNumber++;
				SetSession(SessionState.aMJ);
			}
		}

		/// <summary>
		/// Lists the products again, which also brings back owned purchases.
		/// </summary>
		public void ah()
		{
			requestNumber++;
			SetSession(SessionState.aMI);
			RequestProducts(GetConfigProducts());
		}

		/// <summary>
		/// Buys a product; the answer comes as a PurchaseResultEvent and, when paid, an
		/// InventoryChangedEvent.
		/// </summary>
		public void j(string productId)
		{
			Logger.Log(LogCat.IN_APP_PURCHASE, "purchasing " + productId);
			RequestPurchase(productId);
		}

		/// <summary>
		/// Drops the answers of pending store requests.
		/// </summary>
		public void Cancel()
		{
			requestNumber++;
			if (session == SessionState.aMI)
			{
				SetSession(SessionState.aMJ);
			}
		}

		/// <summary>
		/// Forgets every purchase record (debug).
		/// </summary>
		public void ResetPurchases()
		{
			if (inventory == null)
			{
				return;
			}
			inventory.Purchases().Clear();
			inventory.Save();
		}

		public override void OnEvent(object eventArg, ref bool handled)
		{
			base.OnEvent(eventArg, ref handled);
			TransferEvent transfer = eventArg as TransferEvent;
			if (transfer != null)
			{
				ControlNode.RaiseRootEvent(new TransactionEvent
				{
					Transaction = new Transaction
					{
						CostType = transfer.Transfer.SourceId,
						CostAmount = transfer.Transfer.SourceCount,
						GainType = transfer.Transfer.DestId,
						GainAmount = transfer.Transfer.DestCount
					}
				}, true);
				ControlNode.RaiseRootEvent(new ItemConsumedEvent(), true);
			}
		}

		/// <summary>
		/// Asks the store to list the given products; answered through OnProductsReceived.
		/// </summary>
		protected abstract void RequestProducts(List<XmlInAppProduct> configProducts);

		/// <summary>
		/// Asks the store to sell a product; answered through OnPurchaseFinished.
		/// </summary>
		protected abstract void RequestPurchase(string productId);

		protected int CurrentRequest()
		{
			return requestNumber;
		}

		/// <summary>
		/// The store listed its products (null when it failed).
		/// </summary>
		protected void OnProductsReceived(int request, List<StoreProduct> listed)
		{
			if (request != requestNumber)
			{
				return;
			}
			if (listed == null)
			{
				SetSession(SessionState.aMJ);
				RaiseResult(IabResult.ERROR_GET_PRODUCTS);
				return;
			}
			products = listed;
			if (inventory != null)
			{
				inventory.AddMissingPurchases(products);
			}
			SetSession(SessionState.aMi);
			ControlNode.RaiseRootEvent(new ProductsReceivedEvent(), true);
		}

		/// <summary>
		/// The store answered a purchase: a paid one (purchase not null) goes into the inventory,
		/// vouchers are redeemed and bundles grant their contents.
		/// </summary>
		protected void OnPurchaseFinished(int request, Purchase purchase, IabResult result)
		{
			if (request != requestNumber)
			{
				return;
			}
			if (purchase == null || result != IabResult.OK)
			{
				RaiseResult(result == IabResult.OK ? IabResult.ERROR_PURCHASE : result);
				return;
			}
			XmlInAppProduct product = GetConfigProducts().Find(p => p.Id == purchase.Sku);
			purchase.Type = product != null ? product.Type : XmlInAppProduct.InAppType.NON_CONSUMABLE;
			purchase.State = PurchaseState.NOT_REDEEMED;
			if (!inventory.AddPurchase(purchase, true))
			{
				RaiseResult(IabResult.ERROR_ITEMS_ALREADY_RECEIVED);
				return;
			}
			if (product != null && product.Type == XmlInAppProduct.InAppType.BUNDLE_NON_CONSUMABLE)
			{
				GrantBundle(product);
			}
			XmlInAppVoucher voucher = product as XmlInAppVoucher;
			if (voucher != null)
			{
				if (!inventory.RedeemPurchase(voucher, purchase))
				{
					RaiseResult(IabResult.ERROR_CONSUME);
					return;
				}
				ControlNode.RaiseRootEvent(new ItemConsumedEvent { aMs = purchase }, true);
			}
			StoreProduct listed = products.Find(p => p.Sku == purchase.Sku);
			if (listed != null && !purchase.IsConsumable())
			{
				listed.Owned = true;
			}
			// The paid purchase is answered by the inventory change alone: the purchase screen shows
			// it until the player closes the message.
			ControlNode.RaiseRootEvent(new InventoryChangedEvent { aMS = purchase }, true);
		}

		protected List<XmlInAppProduct> GetConfigProducts()
		{
			string productIdentifier = SceneState.TickGuarded<AppConfig>().Ws.ProductIdentifier;
			return AppConfigLoader.GetSection<XmlInAppBilling>().GetProductsForApplication(productIdentifier);
		}

		protected static StoreProduct CreateProduct(XmlInAppProduct config, string title, string description, string price, bool owned)
		{
			return new StoreProduct
			{
				Sku = config.Id,
				Type = config.Type,
				Title = title,
				Description = description,
				Price = price,
				Owned = owned
			};
		}

		private void GrantBundle(XmlInAppProduct bundle)
		{
			List<string> ids = new List<string>();
			if (bundle.ItemRefs != null)
			{
				ids.AddRange(bundle.ItemRefs.Select(r => r.Id));
			}
			if (bundle.ProductRefs != null)
			{
				ids.AddRange(bundle.ProductRefs.Select(r => r.Id));
			}
			foreach (string id in ids)
			{
				if (inventory.Items().GetCount(id) == 0)
				{
					inventory.AddItem(string.Empty, 0, id, 1, false);
				}
			}
			inventory.Save();
		}

		private void RaiseResult(IabResult result)
		{
			ControlNode.RaiseRootEvent(new PurchaseResultEvent { aMj = result }, true);
		}

		private void SetSession(SessionState state)
		{
			if (session == state)
			{
				return;
			}
			session = state;
			if (state == SessionState.aMI)
			{
				ControlNode.RaiseRootEvent(new ProgressChangedEvent(), true);
			}
			else if (state == SessionState.aMJ)
			{
				ControlNode.RaiseRootEvent(new WarningChangedEvent(), true);
			}
		}
	}
}
