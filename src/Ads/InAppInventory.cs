/*
 * Keeps the player's in-app purchase records, a count per owned item and a log of item transfers,
 * and saves them through the host's serializer. Load restores an instance from a serialized string
 * and stores the host statically; Save later uses that host to serialize the object and hand the
 * text back. Purchases enter through AddPurchase, either directly or via CreatePurchase and the
 * two AddMissingPurchases overloads. A non-consumable purchase also grants one unit of its sku as
 * an item. Item counts change through AddItem, RedeemPurchase and MergeItems, and each of these
 * records an InventoryTransfer and raises a TransferEvent on the root node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace Ads
{
    [ProtoContract]
    public class InAppInventory
    {
        /// <summary>
        /// Source id written into the transfers that RedeemPurchase records when a voucher grants
        /// items.
        /// </summary>
        public const string StoreSourceId = "store";

        /// <summary>
        /// Source id written into the transfers that MergeItems records.
        /// </summary>
        public const string AdminSourceId = "admin";

        /// <summary>
        /// Set by RecordTransfer whenever a transfer is logged and never cleared in this class; it
        /// is serialized, so it survives Save and Load.
        /// </summary>
        [ProtoMember(4)]
        public bool IsDirty;

        /// <summary>
        /// Static, so all instances share it. Only Load sets it and Save reads it, so Save depends
        /// on Load having run first.
        /// </summary>
        private static H.IViewHost host;

        /// <summary>
        /// Null after construction, or after deserializing an inventory with no purchases.
        /// Purchases() creates it on demand, while IsEmpty reads the field directly.
        /// </summary>
        [ProtoMember(1)]
        private List<H.IViewHost.Purchase> purchases;

        /// <summary>
        /// Append-only log filled by RecordTransfer and created on demand by Transfers().
        /// </summary>
        [ProtoMember(3)]
        private List<InventoryTransfer> transfers;

        [ProtoMember(2)]
        private ItemCounts items = new ItemCounts();

        /// <summary>
        /// One movement of items: SourceCount of SourceId consumed to gain DestCount of DestId. A
        /// SourceCount of 0 means items were granted and nothing was consumed.
        /// </summary>
        [ProtoContract]
        public class InventoryTransfer
        {
            [ProtoMember(1)]
            public int DestCount;

            [ProtoMember(2)]
            public string DestId;

            [ProtoMember(3)]
            public int SourceCount;

            [ProtoMember(4)]
            public string SourceId;

            /// <summary>
            /// Milliseconds since the Unix epoch, set by RecordTransfer.
            /// </summary>
            [ProtoMember(5)]
            public long Timestamp;

            public override string ToString()
            {
                return string.Concat(new object[]
                {
                    "SourceId: ",
                    SourceId,
                    " SourceCount: ",
                    SourceCount,
                    " DestId: ",
                    DestId,
                    " DestCount: ",
                    DestCount,
                    " Timestamp: ",
                    Timestamp,
                });
            }
        }

        public ItemCounts Items()
        {
            return items;
        }

        public ItemCounts A()
        {
            return Items();
        }

        /// <summary>
        /// Creates the list on first use, so callers never get null. The stored list itself is
        /// returned, so callers who change it change the inventory.
        /// </summary>
        public List<H.IViewHost.Purchase> Purchases()
        {
            return purchases ?? (purchases = new List<H.IViewHost.Purchase>());
        }

        public List<InventoryTransfer> Transfers()
        {
            return transfers ?? (transfers = new List<InventoryTransfer>());
        }

        /// <summary>
        /// Builds a multi-line dump, one line per purchase and then one "Key = ... Value = ..."
        /// line per item. LogInventory uses it.
        /// </summary>
        public override string ToString()
        {
            string text = string.Empty;
            foreach (H.IViewHost.Purchase item in Purchases())
            {
                text += item;
                text += "\n";
            }

            foreach (string text2 in Items().Dictionary.Keys)
            {
                text = text + "Key = " + text2 + " Value = " + Items()[text2] + "\n";
            }

            return text;
        }

        /// <summary>
        /// Rejects a purchase whose TransactionId equals that of a stored purchase and returns
        /// false. Stored purchases with a null or empty TransactionId never match, so purchases
        /// without an id can be added repeatedly. A non-consumable purchase also grants one unit of
        /// its Sku, but only when that item's count is still 0. m controls whether the inventory is
        /// saved afterwards.
        /// </summary>
        public bool AddPurchase(H.IViewHost.Purchase l, bool m = true)
        {
            if (Purchases().Find(obj => !string.IsNullOrEmpty(obj.TransactionId) && obj.TransactionId.Equals(l.TransactionId)) != null)
            {
                Core.Logger.Log(LogCat.IN_APP_PURCHASE, "InAppInventory: can't add purchase " + l + "11");
                return false;
            }

            Core.Logger.Log(LogCat.IN_APP_PURCHASE, "adding to inventory purchases: " + l);
            Purchases().Add(l);
            if (!l.IsConsumable() && items.GetCount(l.Sku) == 0)
            {
                Core.Logger.Log(LogCat.IN_APP_PURCHASE, "adding non-consumable purchase to items: " + l.Sku);
                // A source count of 0 makes AddItem skip DecreaseItem. Passing false leaves saving
                // to the m check below.
                AddItem(string.Empty, 0, l.Sku, 1, false);
            }

            if (m)
            {
                Save();
            }

            return true;
        }

        /// <summary>
        /// Logs one admin transfer per incoming key, with nothing consumed, and then merges. A "*"
        /// key in l first wipes every existing count (see ItemCounts.MergeFrom).
        /// </summary>
        public void MergeItems(ItemCounts l)
        {
            foreach (string text in l.Dictionary.Keys)
            {
                int num = l[text];
                RecordTransfer(AdminSourceId, 0, text, num);
            }

            Items().MergeFrom(l);
        }

        /// <summary>
        /// For each owned, non-consumable store product whose sku has no stored purchase, creates a
        /// NOT_REDEEMED purchase with empty strings for its other fields. Saves once at the end if
        /// any purchase was added.
        /// </summary>
        public void AddMissingPurchases(List<H.IViewHost.StoreProduct> l)
        {
            bool flag = false;
            foreach (H.IViewHost.StoreProduct product in l)
            {
                if (Purchases().Find(obj => obj.Sku.Equals(product.Sku)) == null && product.Owned && !product.IsConsumable())
                {
                    Core.Logger.Log(LogCat.IN_APP_PURCHASE, "12" + product.Sku + " " + product.Type);
                    flag = true;
                    CreatePurchase(string.Empty, product.Type, product.Sku, string.Empty, false);
                }
            }

            if (flag)
            {
                Save();
            }
        }

        /// <summary>
        /// Adds each given purchase whose Sku has no stored purchase yet. Each goes through
        /// AddPurchase with saving on, so the TransactionId duplicate check still applies.
        /// </summary>
        public void AddMissingPurchases(List<H.IViewHost.Purchase> l)
        {
            bool flag = false;
            foreach (H.IViewHost.Purchase l2 in l)
            {
                if (Purchases().Find(obj => obj.Sku.Equals(l2.Sku)) == null)
                {
                    Core.Logger.Log(LogCat.IN_APP_PURCHASE, "13" + l2);
                    flag = true;
                    AddPurchase(l2, true);
                }
            }

            if (flag)
            {
                Save();
            }
        }

        /// <summary>
        /// Empties items and purchases but keeps the transfer log, and does not save.
        /// </summary>
        public void Clear2()
        {
            Items().RemoveAll();
            Purchases().Clear();
        }

        public List<H.IViewHost.Purchase> GetConsumablePurchases()
        {
            return Purchases().FindAll(IsUnredeemedConsumable);
        }

        /// <summary>
        /// True if a non-consumable purchase with this sku exists or the item's count is positive.
        /// Consumables therefore count as owned only through their item count.
        /// </summary>
        public bool HasItem(string l)
        {
            bool flag = Purchases().Find(obj => obj.Sku.Equals(l) && !obj.IsConsumable()) != null;
            return flag || this.Items().GetCount(l) > 0;
        }

        /// <summary>
        /// Reads the purchases field rather than calling Purchases(), so the check does not create
        /// the list.
        /// </summary>
        public bool IsEmpty()
        {
            return (purchases == null || purchases.Count == 0) && Items().Dictionary.Count == 0;
        }

        /// <summary>
        /// Deserializes m with the host's serializer. An empty m or a null result gives a fresh
        /// empty inventory. The host is stored first, so Save works on either path.
        /// </summary>
        public static InAppInventory Load(H.IViewHost l, string m = "")
        {
            host = l;
            Core.Logger.Log(LogCat.IN_APP_PURCHASE, "loading in app inventory");
            var inventory = (string.IsNullOrEmpty(m)) ? null : l.Serializer.Deserialize<InAppInventory>(m);
            if (inventory == null)
            {
                Core.Logger.Log(LogCat.IN_APP_PURCHASE, "14");
                var newInventory = new InAppInventory();
                return newInventory;
            }

            if (inventory != null)
            {
                foreach (H.IViewHost.Purchase l2 in inventory.Purchases())
                {
                    Core.Logger.Log(LogCat.IN_APP_PURCHASE, "15" + l2);
                }

                inventory.LogInventory();
            }

            return inventory;
        }

        public void LogInventory()
        {
            Core.Logger.Log(LogCat.IN_APP_PURCHASE, "----- Inventory -----");
            Core.Logger.Log(LogCat.IN_APP_PURCHASE, ToString());
        }

        /// <summary>
        /// Looks up the stored purchase by m's TransactionId. If found, it marks m REDEEMED and,
        /// for each voucher item whose Value parses through Core.Logger.ParseInt to a positive
        /// number, records a store transfer and adds that amount; then it saves. Example: an item
        /// Id "coins" with Value "50" adds 50 coins, while a result of 0 grants nothing. If the
        /// purchase is not found, it logs and returns false.
        /// </summary>
        public bool RedeemPurchase(XmlInAppVoucher l, H.IViewHost.Purchase m)
        {
            H.IViewHost.Purchase purchase = Purchases().Find(obj => obj.TransactionId.Equals(m.TransactionId));
            if (purchase != null)
            {
                m.State = H.IViewHost.PurchaseState.REDEEMED;
                Core.Logger.Log(LogCat.IN_APP_PURCHASE, "16" + l.ConsumableItems.Length + " items");
                XmlInAppConsumableItem[] consumableItems = l.ConsumableItems;
                int i = 0;
                while (i < consumableItems.Length)
                {
                    XmlInAppConsumableItem xmlInAppConsumableItem = consumableItems[i];
                    int num = Core.Logger.ParseInt(xmlInAppConsumableItem.Value, 0, 10);
                    if (num > 0)
                    {
                        RecordTransfer(StoreSourceId, 0, xmlInAppConsumableItem.Id, num);
                        IncreaseItem(xmlInAppConsumableItem.Id, num);
                    }

                    i++;
                }

                Save();
                return true;
            }

            Core.Logger.Log(LogCat.IN_APP_PURCHASE, "17" + m + " because transactionId was not found");
            return false;
        }

        /// <summary>
        /// Removes the first purchase whose TransactionId equals l. It does not save, so the
        /// removal persists only after a later Save.
        /// </summary>
        public bool RemovePurchase(string l)
        {
            H.IViewHost.Purchase purchase = Purchases().Find(obj => obj.TransactionId.Equals(l));
            if (purchase != null)
            {
                Purchases().Remove(purchase);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Serializes the whole object, transfers and IsDirty included, and passes the text to the
        /// host. Any exception, including one from a host that Load never set, is logged and not
        /// rethrown.
        /// </summary>
        public void Save()
        {
            try
            {
                string text = host.Serializer.Serialize<InAppInventory>(this);
                host.SaveInAppInventory(text);
            }
            catch (Exception ex)
            {
                Core.Logger.Log(LogCat.IN_APP_PURCHASE, "18", ex, null);
                if (ex.InnerException != null)
                {
                    Core.Logger.LogError(LogCat.IN_APP_PURCHASE, "InnerException:\n" + ex.InnerException.Message, null);
                }
            }
        }

        /// <summary>
        /// Forwards to AddItem with the same arguments.
        /// </summary>
        public bool A(string l, int m, string n, int o, bool p = true)
        {
            return AddItem(l, m, n, o, p);
        }

        /// <summary>
        /// Trades m of item l for o of item n. With m = 0 the source is skipped; otherwise
        /// DecreaseItem must succeed, and since it saves on its own, a non-zero m saves even when p
        /// is false. Example: AddItem("gem", 2, "life", 1) with gem=5 leaves gem=3, adds one life
        /// and logs one transfer. With gem=1 nothing changes and false is returned.
        /// </summary>
        public bool AddItem(string l, int m, string n, int o, bool p = true)
        {
            if (m == 0 || DecreaseItem(l, m))
            {
                IncreaseItem(n, o);
                RecordTransfer(l, m, n, o);
                if (p)
                {
                    Save();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a purchase from sku n and strings l and o, sets its type to m and its state to
        /// NOT_REDEEMED, then adds it through AddPurchase.
        /// </summary>
        private bool CreatePurchase(string l, XmlInAppProduct.InAppType m, string n, string o, bool p = true)
        {
            var purchase = new H.IViewHost.Purchase(n, l, o);
            purchase.Type = m;
            purchase.State = H.IViewHost.PurchaseState.NOT_REDEEMED;
            return AddPurchase(purchase, p);
        }

        /// <summary>
        /// ItemCounts.AddCount clamps the result at zero, so the logged amount is never negative.
        /// </summary>
        private void IncreaseItem(string l, int m)
        {
            Items().AddCount(l, m);
            Core.Logger.Log(LogCat.IN_APP_PURCHASE, string.Concat(new object[] { "19", l, ": adding ", m, " new amount: ", Items().Dictionary[l] }));
        }

        /// <summary>
        /// Only logs the transfer, marks the inventory dirty and raises the event; it changes no
        /// counts and does not save.
        /// </summary>
        private void RecordTransfer(string l, int m, string n, int o)
        {
            var dateTime = new DateTime(1970, 1, 1);
            var transfer = new InventoryTransfer();
            transfer.SourceId = l;
            transfer.SourceCount = m;
            transfer.DestId = n;
            transfer.DestCount = o;
            // Ticks are 100 ns, so dividing the tick difference by 10000 gives milliseconds.
            transfer.Timestamp = (DateTime.UtcNow.Ticks - dateTime.Ticks) / 10000L;
            Core.Logger.Log(LogCat.IN_APP_PURCHASE, "Transfer " + transfer);
            Transfers().Add(transfer);
            IsDirty = true;
            Core.ControlNode.RaiseRootEvent(new H.IViewHost.TransferEvent
            {
                Transfer = transfer
            }, true);
        }

        /// <summary>
        /// Subtracts m only if the key exists and the result stays non-negative, then saves.
        /// Otherwise it logs and returns false with counts unchanged. Example: coins=3 with m=5
        /// fails, and m=3 leaves coins=0.
        /// </summary>
        private bool DecreaseItem(string l, int m = 1)
        {
            if (Items().Dictionary.ContainsKey(l))
            {
                if (Items()[l] - m >= 0)
                {
                    Items()[l] -= m;
                    Core.Logger.Log(LogCat.IN_APP_PURCHASE, "20" + l + "', new amount = " + Items()[l]);
                    Save();
                    return true;
                }

                Core.Logger.Log(LogCat.IN_APP_PURCHASE, "21" + Items()[l] + " of '" + l + "'. Only " + m + " available in stock");
            }
            else
            {
                Core.Logger.Log(LogCat.IN_APP_PURCHASE, "22" + l + "' was not found");
            }

            return false;
        }

        private static bool IsUnredeemedConsumable(H.IViewHost.Purchase l)
        {
            return l.IsConsumable() && l.State == H.IViewHost.PurchaseState.NOT_REDEEMED;
        }
    }
}
