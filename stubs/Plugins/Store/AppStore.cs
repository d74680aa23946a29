// Stands in for the app store (StoreKit / Google Play billing) the game's inventories drive. It lists the products it is asked about and answers every purchase unpaid (cancelled); only a test's own call to SetNextPurchasePaid makes it answer paid.
using System;
using System.Collections.Generic;

namespace Plugins.Store {
    public static class AppStore {
        public class Product {
            public string Id;
            public string Title;
            public string Description;
            public string Price;
            public bool Owned;
        }

        public class PurchaseReply {
            public string ProductId;
            public bool Paid;
            public bool Cancelled;
            public string TransactionId;
            public long Timestamp;
        }

        /// <summary>
        /// Like the native store, which answers through a message to a listener object in a later
        /// frame, replies run on the frame after the request.
        /// </summary>
        private class Listener : UnityEngine.MonoBehaviour {
            private void Update() {
                while (pending.Count > 0) {
                    pending.Dequeue()();
                }
            }
        }

        private static readonly Queue<Action> pending = new Queue<Action>();
        private static Listener listener;
        private static bool nextPurchasePaid;
        private static int transactionCount;
        private static readonly List<PurchaseReply> paidNonConsumables = new List<PurchaseReply>();

        /// <summary>
        /// Test hook: the next purchase (only that one) is answered paid.
        /// </summary>
        public static void SetNextPurchasePaid(bool paid) {
            nextPurchasePaid = paid;
        }

        /// <summary>
        /// Forgets every paid purchase and the test hook.
        /// </summary>
        public static void Reset() {
            nextPurchasePaid = false;
            transactionCount = 0;
            paidNonConsumables.Clear();
        }

        /// <summary>
        /// Lists the asked products. The store has no catalogue, so the title is the id, the
        /// description is empty and the price is unset; a non-consumable already paid is Owned.
        /// </summary>
        public static void RequestProducts(IEnumerable<string> productIds, Action<List<Product>> reply) {
            List<Product> products = new List<Product>();
            foreach (string id in productIds) {
                products.Add(new Product {
                    Id = id,
                    Title = id,
                    Description = string.Empty,
                    Price = "0.00",
                    Owned = paidNonConsumables.Exists(p => p.ProductId == id)
                });
            }
            Later(() => reply(products));
        }

        /// <summary>
        /// Answers cancelled and unpaid, unless SetNextPurchasePaid(true) was called before.
        /// </summary>
        public static void Purchase(string productId, bool consumable, Action<PurchaseReply> reply) {
            PurchaseReply answer = new PurchaseReply { ProductId = productId, Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            if (nextPurchasePaid) {
                nextPurchasePaid = false;
                transactionCount++;
                answer.Paid = true;
                answer.TransactionId = "store-" + transactionCount;
                if (!consumable) {
                    paidNonConsumables.Add(answer);
                }
            } else {
                answer.Cancelled = true;
                answer.TransactionId = string.Empty;
            }
            Later(() => reply(answer));
        }

        /// <summary>
        /// Answers the non-consumables paid so far.
        /// </summary>
        public static void RestorePurchases(Action<List<PurchaseReply>> reply) {
            List<PurchaseReply> restored = new List<PurchaseReply>(paidNonConsumables);
            Later(() => reply(restored));
        }

        private static void Later(Action reply) {
            if (listener == null) {
                pending.Clear();
                UnityEngine.GameObject go = new UnityEngine.GameObject("AppStoreListener");
                UnityEngine.Object.DontDestroyOnLoad(go);
                listener = go.AddComponent<Listener>();
            }
            pending.Enqueue(reply);
        }
    }
}
