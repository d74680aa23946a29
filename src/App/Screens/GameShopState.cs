/*
 * Runs the in-game shop screen. On activation it loads the StateGameShop layout and reads the
 * store product list and inventory from the IabManager. If products are already cached it builds
 * swipeable pages at once; otherwise it calls ah() on the view host, and the pages are built when
 * a ProductsReceivedEvent brings a non-empty list. BuildPages fills five entry slots per cloned
 * page canvas, taking config products first and then config items not hidden in the shop. After
 * purchases, consumptions, equips and resets, UpdateGui recomputes which buy, equip, owned,
 * obsolete and requirement widgets each entry shows. The pages list, swiper and cached products
 * are shared state that OnDeactivate clears, so SetupGui must run before BuildPages or LayoutPages
 * use them.
 */
namespace App.Screens
{
    using App.Configuration;
    using App.States;
    using App2;
    using Core;
    using Startup;
    using Ads;
    using H;
    using StoreProduct = H.IViewHost.StoreProduct;
    using i;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Canvas = Magic.Gui.Unity.Controls.Canvas;
    using Logger = Core.Logger;

    public class GameShopState : SceneState
    {
        /// <summary>
        /// Matches the five CanvasEntry slots that BuildPages fills on each page.
        /// </summary>
        protected const int ItemsPerPage = 5;
        /// <summary>
        /// Store products taken from the IabManager's af(). HasProducts treats null or empty as not
        /// yet loaded, which keeps the spinner showing and skips page building.
        /// </summary>
        private List<StoreProduct> products = new List<StoreProduct>();
        private HealthEconomy economy;
        /// <summary>
        /// Built by BuildPages and positioned by LayoutPages. The Update methods search it to find
        /// an entry's view by ItemId. It is set to null on deactivate.
        /// </summary>
        private List<ShopPage> pages;
        /// <summary>
        /// When set, LayoutPages focuses the first page holding an entry whose IsOwned() is true
        /// instead of page 0. It is reset to false on deactivate, so each opening must set it
        /// again.
        /// </summary>
        public bool FocusOwnedPage;
        /// <summary>
        /// Invoked when a PurchaseScreen child is removed without an error state; cleared on
        /// deactivate.
        /// </summary>
        public Action OnClosed;
        public Button Button60k;
        public Button ButtonDelete;
        public Button ButtonPrint;
        public Canvas CanvasContent;
        public Canvas CanvasPage;
        public Canvas CanvasSwipe;
        public Canvas CanvasSwipeContent;
        public Canvas CanvasViewport;
        public Image ImageSpinner;
        private InAppInventory inventory;
        private SpinnerAnimator spinner;
        private AchievementSwiper swiper;
        /// <summary>
        /// These delegates are cached lazily on first use, so the Find and Any calls reuse one
        /// instance instead of allocating a new delegate on each call.
        /// </summary>
        private static Predicate<XmlInAppItem> shownInShopFilter;
        private static Func<ShopItemView, bool> armorViewFilter;
        private static Func<XmlItemRef, bool> missingItemRefFilter;
        private static Func<XmlProductRef, bool> missingProductRefFilter;

        /// <summary>
        /// Reacts to child screens closing. A PurchaseScreen that did not end in error fires
        /// OnClosed. A ShopPurchaseScreen that completed a purchase of a booster id auto-equips
        /// that item before the GUI is refreshed.
        /// </summary>
        public override void OnChildRemoved(ControlNode t)
        {
            base.OnChildRemoved(t);
            if (t is PurchaseScreen)
            {
                PurchaseScreen purchaseScreen = t as PurchaseScreen;
                if (!purchaseScreen.IsErrorState() && (this.OnClosed != null))
                {
                    this.OnClosed();
                }
            }
            else if (t is ShopPurchaseScreen)
            {
                ShopPurchaseScreen shopPurchase = t as ShopPurchaseScreen;
                // OnAllLoaded() yields the XmlInAppItem that is handed to EquipItem. Only booster
                // ids are auto-equipped; other purchases just refresh.
                if (shopPurchase.Purchased && HealthEconomy.IsBoosterId(shopPurchase.OnAllLoaded().Id))
                {
                    this.EquipItem(shopPurchase.OnAllLoaded());
                }
                // Runs whether or not anything was bought, so a closed purchase screen always
                // re-syncs the entries.
                this.UpdateGui();
            }
        }

        /// <summary>
        /// Drops per-visit state so the next OnActivate starts fresh. The swiper is rebuilt in
        /// SetupGui because it is null again; the page list and the owned-page focus flag are also
        /// cleared.
        /// </summary>
        public override void OnDeactivate()
        {
            AudioService.A();
            this.OnClosed = null;
            this.swiper = null;
            if (this.pages != null)
            {
                this.pages.Clear();
                this.pages = null;
            }
            this.FocusOwnedPage = false;
            base.OnDeactivate();
        }

        /// <summary>
        /// Order matters here. economy and inventory must be set before SetupGui and ShowProducts,
        /// because BuildPages reads economy and UpdateItem reads inventory.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            SceneState.LogStateMessage("shop", null);
            SceneState.TickGuarded<IViewHost>().aI();
            this.economy = SceneState.TickGuarded<HealthEconomy>();
            this.inventory = SceneState.TickGuarded<Game>().IabManager.aF();
            this.products = SceneState.TickGuarded<Game>().IabManager.af();
            this.SetupGui();
            // With no products cached yet the spinner keeps running. The ProductsReceivedEvent
            // branch of OnEvent later calls ShowProducts.
            if (this.HasProducts())
            {
                this.ShowProducts();
            }
            else
            {
                SceneState.TickGuarded<IViewHost>().ah();
            }
        }

        /// <summary>
        /// Product arrival builds and lays out the pages. An inventory change logs a tracked
        /// purchase and refreshes. A consumption only refreshes. A purchase result shows an error
        /// screen only when no PurchaseScreen is active.
        /// </summary>
        public override void OnEvent(object t, ref bool y)
        {
            base.OnEvent(t, ref y);
            if (t is IViewHost.ProductsReceivedEvent)
            {
                Logger.A(LogCat.IN_APP_PURCHASE, "StateGameShop: received products");
                this.products = SceneState.TickGuarded<Game>().IabManager.af();
                if (this.HasProducts())
                {
                    this.ShowProducts();
                    // Once the new pages are added, the swipe canvas is re-laid out and
                    // LayoutPages places the pages side by side. LayoutPages is also wired as the
                    // layout's LayoutCompleted callback in SetupGui.
                    this.CanvasSwipe.RefreshLayout();
                    this.LayoutPages();
                }
            }
            else if (t is IViewHost.InventoryChangedEvent)
            {
                IViewHost.InventoryChangedEvent changed = t as IViewHost.InventoryChangedEvent;
                Logger.A(LogCat.IN_APP_PURCHASE, "StateGameShop: purchase successful: " + changed.aMS);
                // Tracking parameters start from the economy's BuildTrackingParams, then get the
                // product and parent keys. Dictionary.Add throws if either key is already present.
                Dictionary<string, string> parameters = SceneState.TickGuarded<HealthEconomy>().BuildTrackingParams();
                parameters.Add("product", changed.aMS.aMN);
                parameters.Add("parent", this.GetParentName());
                SceneState.LogStateMessage("purchase", parameters);
                // Both trackers receive FirstDeposit on every inventory change event handled here.
                SceneState.TickGuarded<RewardTracker>().I("FirstDeposit");
                SceneState.TickGuarded<FbPluginManager>().TrackEventOnce("FirstDeposit");
                // Products are re-read before EnsureMaxHealthForSuperArmor and UpdateGui, so the
                // refresh sees the current list.
                this.products = SceneState.TickGuarded<Game>().IabManager.af();
                SceneState.TickGuarded<HealthEconomy>().EnsureMaxHealthForSuperArmor();
                this.UpdateGui();
            }
            else if (t is IViewHost.ItemConsumedEvent)
            {
                IViewHost.ItemConsumedEvent consumed = t as IViewHost.ItemConsumedEvent;
                Logger.A(LogCat.IN_APP_PURCHASE, "StateGameShop: consumed an product: " + consumed.aMs);
                this.UpdateGui();
            }
            else if (t is IViewHost.PurchaseResultEvent)
            {
                IViewHost.PurchaseResultEvent result = t as IViewHost.PurchaseResultEvent;
                // While a PurchaseScreen is active, only the products-fetch error is logged.
                // Otherwise, when result.A() is true, an ErrorScreen is pushed with the message
                // PurchaseScreen maps from the result code.
                if (((ControlNode) SceneState.TickGuarded<PurchaseScreen>()).IsActive())
                {
                    if (result.aMj == IViewHost.IabResult.ERROR_GET_PRODUCTS)
                    {
                        Logger.A(LogCat.IN_APP_PURCHASE, "StateGameShop: error get products");
                    }
                }
                else if (result.A())
                {
                    string str = PurchaseScreen.GetResultMessage(result.aMj);
                    this.PreUpdate<ErrorScreen>().Text.A(str);
                }
            }
        }

        public override void Tick()
        {
            base.Tick();
            // The swiper advances only while GetParent() is false, the swiper exists and the
            // content canvas is visible. The spinner advances on every tick while it is set.
            if (!this.GetParent() && ((this.swiper != null) && (this.CanvasContent != null) && this.CanvasContent.IsVisible))
            {
                this.swiper.Update();
            }
            if (this.spinner != null)
            {
                this.spinner.Update();
            }
        }

        /// <summary>
        /// Dispatch for the three buttons that SetupGui shows only when Logger.A(DebugFlags.aap) is
        /// true.
        /// </summary>
        private void OnButtonClicked(Button button)
        {
            if (button == this.ButtonDelete)
            {
                this.ResetInventory();
                this.UpdateGui();
            }
            else if (button == this.ButtonPrint)
            {
                SceneState.TickGuarded<IViewHost>().aF().LogInventory();
            }
            else if (button == this.Button60k)
            {
                // Grants item "c" in the view host's aF() inventory, using the fixed amount
                // written in the call.
                SceneState.TickGuarded<IViewHost>().aF().AddItem(string.Empty, 0, "c", 0xea60, true);
            }
        }

        /// <summary>
        /// Creates one cloned page canvas per five entries and fills the slots in order. Config
        /// products come first, then config items not hidden in the shop, and any remaining slots
        /// are hidden. Both lists are consumed from the front with RemoveAt(0), so the order of the
        /// config sections sets the shop order.
        /// </summary>
        private void BuildPages()
        {
            // Without store products nothing is built, so config items also stay off-screen until
            // products arrive.
            if (!this.HasProducts())
            {
                return;
            }
            this.pages = new List<ShopPage>();
            string productIdentifier = SceneState.TickGuarded<AppConfig>().Ws.ProductIdentifier;
            // This is the same af() list as this.products. Each config product is looked up in it
            // by matching aMl to the config Id.
            List<StoreProduct> purchasedProducts = SceneState.TickGuarded<Game>().IabManager.af();
            List<XmlInAppProduct> source = AppConfigLoader.GetSection<XmlInAppBilling>().GetProductsForApplication(productIdentifier);
            List<XmlInAppItem> list3 = AppConfigLoader.GetSection<XmlInAppBilling>().GetItemsForApplication(productIdentifier);
            if (shownInShopFilter == null)
            {
                shownInShopFilter = IsShownInShop;
            }
            // Items with HideInShop set are dropped before the page count is computed.
            List<XmlInAppItem> collection = list3.FindAll(shownInShopFilter);
            InAppInventory ea = SceneState.TickGuarded<Game>().IabManager.aF();
            int num2 = collection.Count + this.products.Count;
            // The page count is ceil((shown items + store products) / 5). For example, 7 items and
            // 4 products give 11 entries and 3 pages.
            for (int pageCount = Mathf.CeilToInt(((float) num2) / 5f), i = 0; i < pageCount; i++)
            {
                // Each page is a clone of the hidden CanvasPage template. It stays invisible while
                // its slots are filled and is shown afterwards. The ids CanvasContent0,
                // CanvasContent1 and so on keep clone ids distinct.
                Canvas canvas = (Canvas) this.CanvasPage.Clone(true);
                canvas.IsVisible = false;
                canvas.SetId("CanvasContent" + i);
                this.CanvasSwipeContent.AddChild(canvas);
                ShopPage item = new ShopPage(canvas);
                for (int j = 0; j < 5; j++)
                {
                    string text;
                    int num4;
                    XmlInAppProduct product2;
                    string str4;
                    int num5;
                    string str5;
                    XmlEconomyBike type;
                    string str6;
                    // Slots are found in the cloned page by the ids CanvasEntry0 through
                    // CanvasEntry4.
                    Canvas control = canvas.GetControlById<Canvas>("CanvasEntry" + j);
                    if (source.Count > 0)
                    {
                        XmlInAppProduct product = source[0];
                        StoreProduct productInfo = purchasedProducts.Find(p => p.aMl == product.Id);
                        // When no store product matches, the slot is left as it was cloned, and
                        // the config product is still removed below.
                        if (productInfo != null)
                        {
                            bool flag = ea.HasItem(productInfo.aMl);
                            ShopItemView aj = new ShopItemView(control);
                            aj.ItemId = productInfo.aMl;
                            // The title comes from the string table key made of the TextTitle full
                            // id, a dot and the item id. If that is missing, the store's aMM text
                            // is used with everything from the first '(' onward cut off and
                            // trimmed, so "Pack (Game)" becomes "Pack".
                            text = StringTable.TranslateOrDefault(aj.TextTitle.GetFullId() + "." + aj.ItemId, string.Empty);
                            if (string.IsNullOrEmpty(text))
                            {
                                text = productInfo.aMM;
                                num4 = text.IndexOf('(');
                                if (num4 > -1)
                                {
                                    text = text.Substring(0, num4);
                                    text = text.Trim();
                                }
                            }
                            // The description falls back to the store's aMK text when no
                            // translation exists.
                            string str = StringTable.TranslateOrDefault(aj.Text.GetFullId() + "." + aj.ItemId, string.Empty);
                            if (string.IsNullOrEmpty(str))
                            {
                                str = productInfo.aMK;
                            }
                            aj.TextTitle.A(text);
                            aj.Text.A(str);
                            // Store products use only ButtonBuy; the credits, equip and buy-item
                            // widgets are for config items.
                            aj.TextRequired.IsVisible = false;
                            aj.CanvasCredits.IsVisible = false;
                            aj.ButtonBuyItem.IsVisible = false;
                            aj.ButtonEquip.IsVisible = false;
                            aj.ButtonBuy.A(productInfo.aML);
                            bool flag3 = SceneState.TickGuarded<IViewHost>().aF().HasItem("com.bratenor.mtb14.megapack");
                            // When productInfo.a() is true, the buy button hides once the fixed
                            // pack id is held in the view host's inventory. Otherwise it hides
                            // once this product itself is owned.
                            aj.ButtonBuy.IsVisible = !productInfo.a() ? !flag : !flag3;
                            string productId = productInfo.aMl;
                            // On Android with DebugFlags.aaz, purchases use the id prefixed with
                            // "test_". The lambda captures this local copy, so ItemId keeps the
                            // real id for lookups.
                            if ((Application.platform == RuntimePlatform.Android) && Logger.A(DebugFlags.aaz))
                            {
                                productId = "test_" + productId;
                            }
                            aj.ButtonBuy.aQm = b => this.PreUpdate<PurchaseScreen>().Purchase(productId);
                            product2 = source.Find(p => p.Id == productInfo.aMl);
                            // The image defaults to Item_<id>.png unless the config product names
                            // its own image. Textures load from Gui/Textures/.
                            str4 = "Item_" + productInfo.aMl + ".png";
                            if ((product2 != null) && !string.IsNullOrEmpty(product2.Image))
                            {
                                str4 = product2.Image;
                            }
                            aj.Image.A(ResourceLoader.A(this, "Gui/Textures/" + str4) as Texture2D);
                            // The owned badge stays hidden when a() is true and the economy has
                            // super armor. Otherwise it is the inverse of the buy button's
                            // visibility.
                            aj.ImageOwned.IsVisible = !productInfo.a() || !this.economy.HasSuperArmor ? !aj.ButtonBuy.IsVisible : false;
                            aj.ImageObsolete.IsVisible = false;
                            aj.Image.RefreshLayout();
                            item.AddItem(aj);
                        }
                        // The config product is consumed whether or not it matched a store
                        // product.
                        source.RemoveAt(0);
                    }
                    else if (collection.Count > 0)
                    {
                        XmlInAppItem inAppItem = collection[0];
                        ShopItemView view = new ShopItemView(control);
                        view.ItemId = inAppItem.Id;
                        // The click handlers capture inAppItem, a per-slot local, so each entry
                        // acts on its own item.
                        view.ButtonBuyItem.aQm = b =>
                        {
                            SceneState.TickGuarded<ShopPurchaseScreen>().SetSingleItem(inAppItem);
                            this.PreUpdate<ShopPurchaseScreen>();
                        };
                        view.ButtonEquip.aQm = b => this.EquipItem(inAppItem);
                        // The price comes from the economy's credit value for the item id and is
                        // formatted as currency on the coin label.
                        num5 = this.economy.GetItemCredits(inAppItem.Id, string.Empty, 0, true);
                        view.CoinValueLabel.A(this.economy.FormatCurrency(num5, false));
                        view.TextTitle.A(StringTable.Translate(view.TextTitle.GetFullId() + "." + inAppItem.Id));
                        str5 = StringTable.TranslateOrDefault(view.Text.GetFullId() + "." + inAppItem.Id, string.Empty);
                        // For ids that are also bikes in the economy config, %v% in the
                        // description is replaced with the bike's CurveStraightFactor.
                        type = AppConfigLoader.GetSection<XmlEconomy>().Bikes.Find(p => p.Id == view.ItemId);
                        if (type != null)
                        {
                            str5 = str5.Replace("%v%", type.CurveStraightFactor.ToString());
                        }
                        view.Text.A(str5);
                        str6 = "Item_" + inAppItem.Id + ".png";
                        if (!string.IsNullOrEmpty(inAppItem.Image))
                        {
                            str6 = inAppItem.Image;
                        }
                        view.Image.A(ResourceLoader.A(this, "Gui/Textures/" + str6) as Texture2D);
                        collection.RemoveAt(0);
                        item.AddItem(view);
                    }
                    else
                    {
                        // Slots past the last entry are hidden, so a partly filled final page
                        // shows only its filled entries.
                        control.IsVisible = false;
                    }
                }
                this.pages.Add(item);
                canvas.IsVisible = true;
            }
        }

        /// <summary>
        /// Calls aE() on the IabManager, then adds an InventoryGrant child. Its aIu string is
        /// "*,1," followed by the serialized initial inventory from the economy config.
        /// </summary>
        private void ResetInventory()
        {
            SceneState.TickGuarded<Game>().IabManager.aE();
            InventoryGrant resource = SceneState.TickGuarded<InventoryGrant>();
            XmlEconomy economy = AppConfigLoader.GetSection<XmlEconomy>();
            ItemCounts initialInventory = economy.InitialInventory;
            string items = initialInventory.Serialize(string.Empty);
            resource.aIu = "*,1," + items;
            this.AddChild(resource);
        }

        /// <summary>
        /// Sets the avatar's bike to the item id and calls ae() on the profile store. It then
        /// refreshes the entries so the equip buttons and owned badges move, and raises an
        /// EquipItemMessage through RaiseRootEvent.
        /// </summary>
        private void EquipItem(XmlInAppItem y)
        {
            AvatarProfile.Instance().SetBike(y.Id);
            SceneState.TickGuarded<ProfileStore>().ae();
            this.UpdateGui();
            ControlNode.RaiseRootEvent(new EquipItemMessage { ItemId = y.Id }, true);
        }

        /// <summary>
        /// Names the screen the shop was opened from, for purchase tracking. It uses the layout
        /// name from the parent's GetNextSibling() when present, and otherwise the parent's runtime
        /// type name. The cast requires the parent to be a SceneState.
        /// </summary>
        private string GetParentName()
        {
            GuiLayout layout = ((SceneState) ((ControlNode) this).GetParent()).GetNextSibling();
            if (layout != null)
            {
                return layout.GetName();
            }
            return ((ControlNode) this).GetParent().GetType().Name;
        }

        /// <summary>
        /// Returns the first view on any page whose ItemId matches, or null. It requires pages to
        /// be set, as SetupGui does.
        /// </summary>
        private ShopItemView FindItemView(string t)
        {
            foreach (ShopPage item in this.pages)
            {
                ShopItemView j2 = item.Items.Find(p => p.ItemId == t);
                if (j2 != null)
                {
                    return j2;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first page containing an entry whose IsOwned() is true, falling back to page
        /// 0. LayoutPages calls it only when at least one page exists.
        /// </summary>
        private ShopPage FindOwnedPage()
        {
            foreach (ShopPage item in this.pages)
            {
                if (armorViewFilter == null)
                {
                    armorViewFilter = IsArmorView;
                }
                if (item.Items.Any(armorViewFilter))
                {
                    return item;
                }
            }
            return this.pages[0];
        }

        private bool HasProducts()
        {
            return ((this.products != null) && (this.products.Count > 0));
        }

        /// <summary>
        /// An item is obsolete once a later id in the chain ar1, ar2, ar3, ars is held. ar1 becomes
        /// obsolete through ar2, ar3 or ars; ar2 through ar3 or ars; ar3 through ars. Any other id,
        /// ars included, returns false. For example, holding ar3 makes both ar1 and ar2 obsolete.
        /// </summary>
        private bool IsObsolete(XmlInAppItem t)
        {
            InAppInventory ngf = SceneState.TickGuarded<Game>().IabManager.aF();
            if (t.Id == "ar1")
            {
                return (((ngf.Items().GetCount("ar2") > 0) || (ngf.Items().GetCount("ar3") > 0)) || (ngf.Items().GetCount("ars") > 0));
            }
            if (t.Id == "ar2")
            {
                return ((ngf.Items().GetCount("ar3") > 0) || (ngf.Items().GetCount("ars") > 0));
            }
            if (t.Id == "ar3")
            {
                return (ngf.Items().GetCount("ars") > 0);
            }
            return false;
        }

        /// <summary>
        /// True only for a BUNDLE_NON_CONSUMABLE config product whose every referenced item and
        /// product is held in the view host's aF() inventory. Null ref arrays count as satisfied. A
        /// config product whose Id equals the store product's aMl must exist.
        /// </summary>
        private bool IsBundleComplete(StoreProduct y)
        {
            string productIdentifier = SceneState.TickGuarded<AppConfig>().Ws.ProductIdentifier;
            XmlInAppProduct product = AppConfigLoader.GetSection<XmlInAppBilling>().GetProductsForApplication(productIdentifier).Find(p => p.Id == y.aMl);
            if (product.Type != XmlInAppProduct.InAppType.BUNDLE_NON_CONSUMABLE)
            {
                return false;
            }
            if (product.ItemRefs != null)
            {
                XmlItemRef[] itemRefs = product.ItemRefs;
                if (missingItemRefFilter == null)
                {
                    missingItemRefFilter = IsItemRefMissing;
                }
                if (itemRefs.Any(missingItemRefFilter))
                {
                    return false;
                }
            }
            if (product.ProductRefs != null)
            {
                XmlProductRef[] productRefs = product.ProductRefs;
                if (missingProductRefFilter == null)
                {
                    missingProductRefFilter = IsProductRefMissing;
                }
                if (productRefs.Any(missingProductRefFilter))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Places page i at its own x plus i page widths, so the pages sit side by side; with width
        /// 300 and x 0, page 2 lands at 600. It then calls swiper.A() and passes swiper.a() the
        /// canvas of page 0, or of the owned page when FocusOwnedPage is set.
        /// </summary>
        private void LayoutPages()
        {
            // Skips when no pages exist, for example before products arrive or after deactivation.
            if ((this.pages != null) && (this.pages.Count != 0))
            {
                for (int i = 0; i < this.pages.Count; i++)
                {
                    Canvas canvas = this.pages[i].Canvas;
                    canvas.SetX(canvas.GetBounds().x + (canvas.GetBounds().width * i));
                }
                this.swiper.A();
                ShopPage item = this.pages[0];
                if (this.FocusOwnedPage)
                {
                    item = this.FindOwnedPage();
                }
                this.swiper.a(item.Canvas);
            }
        }

        /// <summary>
        /// Loads the StateGameShop layout as the active substate and hooks LayoutPages to its
        /// LayoutCompleted callback. It must run before any control field is used.
        /// </summary>
        private void SetupGui()
        {
            base.ChangeActiveSubstate(GuiReader.A(this, "StateGameShop", null));
            this.GetNextSibling().LayoutCompleted = new Action(this.LayoutPages);
            this.CanvasPage.IsVisible = false;
            this.CanvasSwipe.IsVisible = false;
            this.ButtonDelete.aQm = new Action<Button>(this.OnDeleteClick);
            // The three extra buttons show only when Logger.A(DebugFlags.aap) is true.
            this.ButtonDelete.IsVisible = Logger.A(DebugFlags.aap);
            this.ButtonPrint.aQm = new Action<Button>(this.OnPrintClick);
            this.ButtonPrint.IsVisible = Logger.A(DebugFlags.aap);
            this.Button60k.aQm = new Action<Button>(this.On60kClick);
            this.Button60k.IsVisible = Logger.A(DebugFlags.aap);
            // A new spinner starts on every activation; ShowProducts calls its a() once the pages
            // are built.
            this.spinner = new SpinnerAnimator(this.ImageSpinner);
            this.spinner.Start();
            // OnDeactivate sets swiper to null, so it is rebuilt here on each activation that
            // follows a deactivation.
            if (this.swiper == null)
            {
                this.swiper = new AchievementSwiper(this.CanvasSwipe, ScrollPresets.ik.apv, AchievementSwiper.ii.apN);
                this.swiper.apg = false;
                this.swiper.app = false;
            }
            // An empty list lets UpdateGui and FindItemView iterate before products arrive.
            this.pages = new List<ShopPage>();
        }

        /// <summary>
        /// Returns the id that must be held before an item can be bought: ar1 for ar2, ar2 for ar3,
        /// ar3 for ars. It returns an empty string when that id is held or the item is outside the
        /// chain. For example, ar3 with no ar2 held returns ar2, even when ar1 is held.
        /// </summary>
        private string GetRequiredItem(XmlInAppItem t)
        {
            InAppInventory ngf = SceneState.TickGuarded<Game>().IabManager.aF();
            if ((t.Id == "ar2") && (ngf.Items().GetCount("ar1") == 0))
            {
                return "ar1";
            }
            if ((t.Id == "ar3") && (ngf.Items().GetCount("ar2") == 0))
            {
                return "ar2";
            }
            if ((t.Id == "ars") && (ngf.Items().GetCount("ar3") == 0))
            {
                return "ar3";
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the pages, then calls swiper.c(), reveals the swipe canvas and calls spinner.a().
        /// Finally it syncs every entry's widgets.
        /// </summary>
        private void ShowProducts()
        {
            this.BuildPages();
            this.swiper.c();
            this.CanvasSwipe.IsVisible = true;
            this.spinner.a();
            this.UpdateGui();
        }

        /// <summary>
        /// Refreshes the store products first, then every config item, including hidden ones. Items
        /// with no view on any page are ignored by UpdateItem.
        /// </summary>
        private void UpdateGui()
        {
            Logger.A(LogCat.IN_APP_PURCHASE, "updating gui");
            if (this.products == null)
            {
                Logger.A(LogCat.IN_APP_PURCHASE, "StateGameShop: updategui: products null");
            }
            else
            {
                if (this.products.Count > 0)
                {
                    foreach (StoreProduct i in this.products)
                    {
                        this.UpdateProduct(i);
                    }
                }
                string productIdentifier = SceneState.TickGuarded<AppConfig>().Ws.ProductIdentifier;
                List<XmlInAppItem> list2 = AppConfigLoader.GetSection<XmlInAppBilling>().GetItemsForApplication(productIdentifier);
                foreach (XmlInAppItem item in list2)
                {
                    this.UpdateItem(item);
                }
            }
        }

        private void UpdateItem(XmlInAppItem t)
        {
            ShopItemView j = this.FindItemView(t.Id);
            if (j != null)
            {
                // Owned means an ADDITIONAL item with a count above 0. Equipable and equipped
                // split owned booster ids by whether the avatar's bike setting differs from this
                // id or matches it.
                bool flag = (t.Type == XmlInAppItem.InAppType.ADDITIONAL) && (this.inventory.Items().GetCount(t.Id) > 0);
                bool flag2 = this.IsObsolete(t);
                bool flag3 = (flag && j.IsEquipped()) && (AvatarProfile.Instance().GetBikeSetting() != j.ItemId);
                bool flag4 = (flag && j.IsEquipped()) && (AvatarProfile.Instance().GetBikeSetting() == j.ItemId);
                // Armor ids show the dots panel and booster ids show the bike panel. If an id
                // counts as both, only the armor panel's images are filled.
                j.CanvasArmor.IsVisible = j.IsOwned();
                j.CanvasBike.IsVisible = j.IsEquipped();
                if (j.CanvasArmor.IsVisible)
                {
                    Image local1 = j.CanvasArmor.GetAllControlsByType<Image>().FirstOrDefault<Image>();
                    Label local2 = j.CanvasArmor.GetAllControlsByType<Label>().FirstOrDefault<Label>();
                    local1.A(ResourceLoader.A(this, "Gui/Textures/Dots_" + j.ItemId + ".png") as Texture2D);
                    // The armor dots image is Dots_<id>.png, and its label is hidden for ars.
                    local2.IsVisible = j.ItemId != "ars";
                }
                else if (j.CanvasBike.IsVisible)
                {
                    Image bikeCanvas = j.CanvasBike.GetControlById<Image>("ImageSpeed");
                    XmlEconomyBike type = AppConfigLoader.GetSection<XmlEconomy>().Bikes.Find(p => p.Id == t.Id);
                    // Bike stats load as dot images. A factor of 0.25 gives 25 for the turn image
                    // and 75 for the speed image, loading Dots_bike25.png and Dots_bike75.png. A
                    // bike config entry for the id is required.
                    int num = (int) (type.CurveStraightFactor * 100f);
                    int num2 = 100 - num;
                    bikeCanvas.A(ResourceLoader.A(this, "Gui/Textures/Dots_bike" + num2 + ".png") as Texture2D);
                    Image local5 = j.CanvasBike.GetControlById<Image>("ImageTurn");
                    local5.A(ResourceLoader.A(this, "Gui/Textures/Dots_bike" + num + ".png") as Texture2D);
                }
                // The description shows for ars or for non-armor ids, and never for booster ids.
                j.Text.IsVisible = ((j.ItemId == "ars") || !j.IsOwned()) && !j.IsEquipped();
                j.ButtonBuy.IsVisible = false;
                j.ImageObsolete.IsVisible = flag2;
                j.ButtonEquip.IsVisible = flag3;
                // Booster ids show the owned badge only when equipped. Other ids show it when
                // owned and not obsolete.
                j.ImageOwned.IsVisible = j.IsEquipped() ? flag4 : (flag && !flag2);
                // The buy-item button shows only when none of the obsolete badge, the owned badge
                // and the equip button is shown. The credits panel hides once the item is owned or
                // is an owned booster.
                j.ButtonBuyItem.IsVisible = !j.ImageObsolete.IsVisible && !j.ImageOwned.IsVisible && !j.ButtonEquip.IsVisible;
                j.CanvasCredits.IsVisible = !flag && (!flag3 && !flag4);
                j.CanvasCredits.SetEnabledSelf(true);
                // A missing prerequisite disables the buy-item button and the credits panel. It
                // shows TextRequired, with %item% replaced by the prerequisite's translated title.
                string str = this.GetRequiredItem(t);
                if (string.IsNullOrEmpty(str))
                {
                    j.TextRequired.IsVisible = false;
                    j.ButtonBuyItem.SetEnabledSelf(true);
                }
                else
                {
                    string str2 = StringTable.Translate(j.TextRequired.GetFullId());
                    str2 = str2.Replace("%item%", StringTable.Translate("StateGameShop.TextTitle." + str));
                    j.TextRequired.A(str2);
                    j.TextRequired.IsVisible = true;
                    j.CanvasCredits.SetEnabledSelf(false);
                    j.ButtonBuyItem.SetEnabledSelf(false);
                }
            }
        }

        /// <summary>
        /// Updates every page entry matching the store product. Buy shows when a() is false and the
        /// product is neither owned nor a complete bundle, or when a() is true and the fixed pack
        /// id is not held. Obsolete shows for a complete bundle that is neither owned nor buyable.
        /// </summary>
        private void UpdateProduct(StoreProduct t)
        {
            foreach (ShopPage item in this.pages)
            {
                ShopItemView j = item.Items.Find(p => p.ItemId == t.aMl);
                if (j != null)
                {
                    InAppInventory ngf = SceneState.TickGuarded<Game>().IabManager.aF();
                    bool flag = ngf.HasItem(t.aMl);
                    bool flag2 = this.IsBundleComplete(t);
                    j.CanvasArmor.IsVisible = false;
                    j.CanvasBike.IsVisible = false;
                    bool flag3 = SceneState.TickGuarded<IViewHost>().aF().HasItem("com.bratenor.mtb14.megapack");
                    j.ButtonBuy.IsVisible = t.a() ? !flag3 : (!flag && !flag2);
                    j.ImageOwned.IsVisible = flag;
                    j.ImageObsolete.IsVisible = !j.ImageOwned.IsVisible && (!j.ButtonBuy.IsVisible && flag2);
                }
            }
        }

        private static bool IsShownInShop(XmlInAppItem t)
        {
            return !t.HideInShop;
        }

        /// <summary>
        /// Used by FindOwnedPage to pick the page to focus.
        /// </summary>
        private static bool IsArmorView(ShopItemView t)
        {
            return t.IsOwned();
        }

        /// <summary>
        /// Used by IsBundleComplete; this and IsProductRefMissing both check the view host's aF()
        /// inventory by id.
        /// </summary>
        private static bool IsItemRefMissing(XmlItemRef t)
        {
            return !SceneState.TickGuarded<IViewHost>().aF().HasItem(t.Id);
        }

        private static bool IsProductRefMissing(XmlProductRef t)
        {
            return !SceneState.TickGuarded<IViewHost>().aF().HasItem(t.Id);
        }

        /// <summary>
        /// Routes this button's click through OnButtonClicked, as the other two handlers below do.
        /// </summary>
        private void OnDeleteClick(Button t)
        {
            this.OnButtonClicked(t);
        }

        private void OnPrintClick(Button t)
        {
            this.OnButtonClicked(t);
        }

        private void On60kClick(Button t)
        {
            this.OnButtonClicked(t);
        }

        /// <summary>
        /// Payload raised at the root by EquipItem, carrying the equipped id.
        /// </summary>
        public class EquipItemMessage
        {
            public string ItemId;
        }

        public class ShopActionContext
        {
            /// <summary>
            /// Mode starts as Default rather than the enum's first value, None.
            /// </summary>
            public ShopPanelMode Mode = ShopPanelMode.Default;
            public SceneState Owner;
            public Action Callback;
        }

        /// <summary>
        /// Wraps one entry canvas and resolves its child controls by fixed ids once, at
        /// construction.
        /// </summary>
        public class ShopItemView
        {
            public Button ButtonBuy;
            public Label CoinValueLabel;
            public Button ButtonBuyItem;
            public Button ButtonEquip;
            public Image ImageOwned;
            public Canvas Canvas;
            public Canvas CanvasArmor;
            public Canvas CanvasBike;
            public Canvas CanvasCredits;
            public Image Image;
            public Text TextTitle;
            public Image ImageObsolete;
            public string ItemId;
            public Text Text;
            public Text TextRequired;

            public ShopItemView(Canvas t)
            {
                this.Canvas = t;
                this.ButtonBuy = this.Canvas.GetControlById<Button>("ButtonBuy");
                this.ButtonBuyItem = this.Canvas.GetControlById<Button>("ButtonBuyItem");
                this.CanvasCredits = this.Canvas.GetControlById<Canvas>("CanvasCredits");
                this.CoinValueLabel = this.Canvas.GetControlById<Label>("LabelCoinValue");
                this.TextTitle = this.Canvas.GetControlById<Text>("TextTitle");
                this.ImageOwned = this.Canvas.GetControlById<Image>("ImageOwned");
                this.ImageObsolete = this.Canvas.GetControlById<Image>("ImageObsolete");
                this.Image = this.Canvas.GetControlById<Image>("Image");
                this.Text = this.Canvas.GetControlById<Text>("Text");
                this.TextRequired = this.Canvas.GetControlById<Text>("TextRequired");
                this.ButtonEquip = this.Canvas.GetControlById<Button>("ButtonEquip");
                this.CanvasArmor = this.Canvas.GetControlById<Canvas>("CanvasArmor");
                this.CanvasBike = this.Canvas.GetControlById<Canvas>("CanvasBike");
            }

            /// <summary>
            /// True when HealthEconomy.IsArmorId accepts the id. It drives the armor panel and the
            /// owned-page focus.
            /// </summary>
            public bool IsOwned()
            {
                return HealthEconomy.IsArmorId(this.ItemId);
            }

            /// <summary>
            /// True for booster ids. It drives the bike panel and equip state, matching the check
            /// OnChildRemoved uses for auto-equip.
            /// </summary>
            public bool IsEquipped()
            {
                return HealthEconomy.IsBoosterId(this.ItemId);
            }
        }

        /// <summary>
        /// One swipe page: its cloned canvas and the entries filled on it, in slot order. Slots for
        /// unmatched products add no entry.
        /// </summary>
        public class ShopPage
        {
            public List<ShopItemView> Items;
            public Canvas Canvas;

            public ShopPage(Canvas t)
            {
                this.Canvas = t;
                this.Items = new List<ShopItemView>();
            }

            public void AddItem(ShopItemView t)
            {
                this.Items.Add(t);
            }
        }

        public enum ShopPanelMode
        {
            None,
            Selected,
            Default
        }
    }
}
