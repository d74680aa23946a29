/*
 * Purchase flow for either one item or a bundle, whichever was set last before the screen
 * activates. OnActivate checks ownership and the coin balance, then opens ShopConfirmDialog. When
 * the dialog is removed while active, the chosen item or bundle is bought through HealthEconomy,
 * and a MessageState or ErrorScreen reports the result. The screen stays open under that report
 * and closes itself once the report is removed; Purchased tells the parent whether anything was
 * bought. The full-heal item repairs on confirm, or opens the repair credits screen when
 * unaffordable.
 */
using App.States;
using App2;
using Core;
using Startup;

namespace App.Screens
{
    public class ShopPurchaseScreen : SceneState
    {
        private ShopConfirmDialog.ItemBundle cart;

        /// <summary>
        /// Cached from HealthEconomy in OnActivate and used for the full-heal check and the repair.
        /// </summary>
        private HealthEconomy economy;

        private XmlInAppItem singleItem;

        // -------------------------------------------------------------------------------------------- private: Action
        private bool notEnoughCredits;
        // -------------------------------------------------------------------------------------------- public: Func
        public bool Purchased;

        /// <summary>
        /// Each setter clears the other source, so OnActivate sees either a cart or a single item,
        /// never both.
        /// </summary>
        public void SetCart(ShopConfirmDialog.ItemBundle bundle) { this.cart = bundle; singleItem = null; }
        public ShopConfirmDialog.ItemBundle Cart() { return this.cart; }

        // ----
        public void SetSingleItem(XmlInAppItem item) { singleItem = item; this.cart = null; }
        public XmlInAppItem OnAllLoaded() { return singleItem; }

        // -------------------------------------------------------------------------------------------- public: E
        public override void OnChildRemoved(ControlNode child)
        {
            // An item or bundle purchase returns early and keeps the screen open under its result
            // message. Every other removal, including that message or error closing later, reaches
            // CloseIfActive. The error screen of a failed purchase also raises a ShopActionContext
            // at the root on its way out.
            base.OnChildRemoved(child);

            if (child is ErrorScreen && notEnoughCredits)
            {
                ControlNode.RaiseRootEvent(new GameShopState.ShopActionContext(), true);

                this.notEnoughCredits = false;
            }
            else if (child is ShopConfirmDialog)
            {
                ShopConfirmDialog dialog = child as ShopConfirmDialog;

                if (dialog.IsActive2())
                {
                    // gold transaction is done seperately
                    if (dialog.GetSelectedItem() == HealthEconomy.FullHealthItem)
                    {
                        // The repair happens after confirmation and does not go through
                        // PurchaseHealthItem.
                        this.economy.RepairArmor();
                    }
                    else if (dialog.GetSelectedItem() != null)
                    {
                        this.PurchaseItem(dialog.GetSelectedItem());
                        return;
                    }
                    else if (dialog.GetSelectedBundle() != null)
                    {
                        this.PurchaseBundle(dialog.GetSelectedBundle());
                        return;
                    }
                }
            }

            this.CloseIfActive();
        }

        // -------------------------------------------------------------------------------------------- public: E
        public override void OnActivate()
        {
            base.OnActivate();

            // Purchased and the credits flag start false on every activation, so a result from an
            // earlier visit does not reach the parent.
            this.Purchased = false;
            notEnoughCredits = false;
            economy = TickGuarded<HealthEconomy>();

            if (this.OnAllLoaded() != null)
            {
                // first time free, ignore gold check
                if (this.OnAllLoaded().Id == "fhf")
                {
                    this.PurchaseFullHeal();
                }
                else
                {
                    this.ConfirmItem(this.OnAllLoaded());
                }
            }
            else if (this.Cart() != null)
            {
                this.ConfirmBundle(this.Cart());
            }
        }

        // -------------------------------------------------------------------------------------------- private: Action
        private void PurchaseBundle(ShopConfirmDialog.ItemBundle bundle)
        {
            // Purchased starts true and is ANDed with each result. Because &= still calls
            // PurchaseHealthItem for every item, three items where the second fails are all
            // attempted, and Purchased ends false.
            Purchased = true;

            foreach (var item in bundle.Items)
            {
                Purchased &= TickGuarded<HealthEconomy>().PurchaseHealthItem(item, 1, this.GetSourceName());
            }

            if (Purchased)
            {
                this.PreUpdate<MessageState>().Text.SetText(StringTable.Translate("StateGameShop.Purchased"));
            }
            else
            {
                notEnoughCredits = true;

                this.PreUpdate<ErrorScreen>().Text.SetText(StringTable.Translate("StateGameShop.NotEnoughCredits"));
            }
        }

        private void PurchaseItem(XmlInAppItem item)
        {
            // Reports the result the same way PurchaseBundle does, for a single item.
            Purchased = TickGuarded<HealthEconomy>().PurchaseHealthItem(item, 1, this.GetSourceName());

            if (Purchased)
            {
                this.PreUpdate<MessageState>().Text.SetText(StringTable.Translate("StateGameShop.Purchased"));
            }
            else
            {
                notEnoughCredits = true;

                this.PreUpdate<ErrorScreen>().Text.SetText(StringTable.Translate("StateGameShop.NotEnoughCredits"));
            }
        }

        private bool CanAffordBundle(ShopConfirmDialog.ItemBundle bundle)
        {
            // Sums the credit prices and compares the total with the inventory count of c; an
            // equal amount passes. A total of 350 against 350 coins is affordable, while 351 opens
            // the error screen with the flag set.
            var total = 0;

            foreach (var item in bundle.Items)
            {
                total += TickGuarded<HealthEconomy>().GetItemCredits(item.Id, string.Empty, 0, true);
            }

            var inventory = TickGuarded<Game>().IabManager.GetInventory();

            // enough gold in cache?
            if (total > inventory.Items().GetCount("c"))
            {
                notEnoughCredits = true;

                this.PreUpdate<ErrorScreen>().Text.SetText(StringTable.Translate("StateGameShop.NotEnoughCredits"));

                return false;
            }

            return true;
        }

        private bool CanAffordItem(string itemId)
        {
            // An item already owned closes the screen with no dialog and no error. Otherwise the
            // same balance check as for bundles applies.
            var inventory = TickGuarded<Game>().IabManager.GetInventory();

            // if already owning, do nothing
            var owned = inventory.Items().GetCount(itemId) > 0;

            if (owned)
            {
                this.CloseIfActive();

                return false;
            }

            var price = TickGuarded<HealthEconomy>().GetItemCredits(itemId, string.Empty, 0, true);

            // enough gold in cache?
            if (price > inventory.Items().GetCount("c"))
            {
                notEnoughCredits = true;

                this.PreUpdate<ErrorScreen>().Text.SetText(StringTable.Translate("StateGameShop.NotEnoughCredits"));

                return false;
            }

            return true;
        }

        private void ConfirmItem(XmlInAppItem item)
        {
            if (this.CanAffordItem(item.Id))
            {
                TickGuarded<ShopConfirmDialog>().SelectItem(item);

                // enough gold
                this.PreUpdate<ShopConfirmDialog>();
            }
        }

        private void ConfirmBundle(ShopConfirmDialog.ItemBundle bundle)
        {
            if (this.CanAffordBundle(bundle))
            {
                TickGuarded<ShopConfirmDialog>().SelectBundle(bundle);

                // enough gold
                this.PreUpdate<ShopConfirmDialog>();
            }
        }

        // -------------------------------------------------------------------------------------------- private: A
        private void CloseIfActive()
        {
            // RemoveSelf is guarded because this is reached both from OnChildRemoved and from
            // CanAffordItem during activation.
            if (IsActive())
            {
                RemoveSelf();
            }
        }

        private string GetSourceName()
        {
            // Source label passed with each purchase: the name of the parent scene's next sibling,
            // or the parent's type name when there is none. The parent must be a SceneState for
            // the cast.
            var layout = ((SceneState)((ControlNode)this).GetParent()).GetNextSibling();

            return layout != null ? layout.GetName() : ((ControlNode)this).GetParent().GetType().Name;
        }

        // --

        private void PurchaseFullHeal()
        {
            // Confirms the full-heal item when the economy says it is affordable. Otherwise it
            // raises a root event carrying RepairCreditsState instead of showing an error screen,
            // and this screen stays open.
            if (this.economy.CanAffordFullHeal())
            {
                TickGuarded<ShopConfirmDialog>().SelectItem(HealthEconomy.FullHealthItem);

                this.PreUpdate<ShopConfirmDialog>();
            }
            else
            {
                ControlNode.RaiseRootEvent(new ScreenHolderTwo { Screen = TickGuarded<RepairCreditsState>() }, true);
            }
        }
    }
}
