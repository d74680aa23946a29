/*
 * Shop screen with two paged swipers, one over bikes and one over armors, plus a health panel with
 * a heal button. OnLateEnable builds one cloned canvas per configured item and then the swipers.
 * OnControlActivated lays those canvases side by side and scrolls each swiper to the item in use.
 * Every page change stores the selected entry and calls OnDressChanged, which redraws the buy,
 * switch and equipped controls from the in-app inventory. Buying hands a single item to
 * ShopPurchaseScreen, and the screen redraws when that child closes with Purchased set, while Tick
 * redraws the health panel each frame.
 */
using App.Configuration;
using App.States;
using App2;
using Core;
using GL = Magic.Gui.Unity.Controls.Label;
using H;
using i;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MA = Magic.Gui.Unity.Controls.Canvas;

namespace App.Screens
{
    public class BikeShopScreen : AvatarOptionsMenu
    {
        /// <summary>
        /// Percent of health each dot stands for: 100% gives five dots and 45% gives 2.25 dots.
        /// </summary>
        private const int HealthPerDot = 20;
        public Magic.Gui.Unity.Controls.Button ButtonBuyArmor;
        public Magic.Gui.Unity.Controls.Button ButtonBuyBike;
        public Magic.Gui.Unity.Controls.Button ButtonHeal;
        public Magic.Gui.Unity.Controls.Button ButtonSwitchBike;
        public Magic.Gui.Unity.Controls.Canvas CanvasBuyArmor;
        public Magic.Gui.Unity.Controls.Canvas CanvasBuyBike;
        public Magic.Gui.Unity.Controls.Canvas CanvasContent;
        public Magic.Gui.Unity.Controls.Canvas CanvasEntry;
        public Magic.Gui.Unity.Controls.Canvas CanvasEntryArmor;
        public Magic.Gui.Unity.Controls.Canvas CanvasHeal;
        public Magic.Gui.Unity.Controls.Canvas CanvasSwipe;
        public Magic.Gui.Unity.Controls.Canvas CanvasSwipeArmor;
        public Magic.Gui.Unity.Controls.Canvas CanvasSwipeContent;
        public Magic.Gui.Unity.Controls.Canvas CanvasSwipeContentArmor;
        public Magic.Gui.Unity.Controls.Canvas CanvasViewport;
        public Magic.Gui.Unity.Controls.Image ImageArmorEquipped;
        public Magic.Gui.Unity.Controls.Image ImageArmorLevel;
        public Magic.Gui.Unity.Controls.Image ImageArmorObsolete;
        public Magic.Gui.Unity.Controls.Image ImageEquipped;
        public Magic.Gui.Unity.Controls.Image ImageHealthOkay;
        public Magic.Gui.Unity.Controls.Image ImageSpeed;
        public Magic.Gui.Unity.Controls.Image ImageTurn;
        public Magic.Gui.Unity.Controls.Image ImageWarning;
        public Magic.Gui.Unity.Controls.Label LabelCoinArmor;
        public Magic.Gui.Unity.Controls.Label LabelCoinHeal;
        public Magic.Gui.Unity.Controls.Label LabelCoinValue;
        /// <summary>
        /// LabelColor0, LabelColor10 and LabelColor100 are hidden in OnLateEnable, and Tick reads
        /// them only for their colours when tinting the health dots.
        /// </summary>
        public Magic.Gui.Unity.Controls.Label LabelColor0;
        public Magic.Gui.Unity.Controls.Label LabelColor10;
        public Magic.Gui.Unity.Controls.Label LabelColor100;
        public Magic.Gui.Unity.Controls.Label LabelHeal;
        public Magic.Gui.Unity.Controls.Label LabelHealthTime;
        public Magic.Gui.Unity.Controls.Label LabelHealthTitle;
        public Magic.Gui.Unity.Controls.Label LabelProtection;
        public Magic.Gui.Unity.Controls.Label LabelRequires;

        // -------------------------------------------------------------------------------------------- private: A
        private ArmorEntry selectedArmor;
        /// <summary>
        /// Entries on the current page of each swiper, set by the page-change callbacks and cleared
        /// on every enable. While one is null, OnDressChanged skips its half, and EquipBike or
        /// EquipArmor would dereference it, so a page must be reported first.
        /// </summary>
        private BikeEntry selectedBike;
        private Texture2D dotTexture;
        private Texture2D halfDotTexture;
        /// <summary>
        /// Dot images in CanvasContent whose id starts with ImageHealthDot, gathered in
        /// OnLateEnable and filled by UpdateHealthDots.
        /// </summary>
        private List<Magic.Gui.Unity.Controls.Image> healthDots;
        private bool notEnoughCredits;
        private AchievementSwiper bikeSwiper;
        private AchievementSwiper armorSwiper;
        /// <summary>
        /// Rebuilt on each enable in configuration order; a swiper page number is used directly as
        /// an index into the matching list.
        /// </summary>
        private List<ArmorEntry> armorEntries;
        private List<BikeEntry> bikeEntries;

        /// <summary>
        /// Moves each cloned canvas right by its index times its own width, so with width 300 the
        /// entries start at x, x+300 and x+600. It then resets the swiper and scrolls it to the
        /// item in use: the bike by AvatarId, and the armor by Billing's current armor when Billing
        /// is set.
        /// </summary>
        protected override void OnControlActivated()
        {
            base.OnControlActivated();

            for (var index = 0; index < this.bikeEntries.Count; index++)
            {
                var canvas = this.bikeEntries[index].Canvas;

                canvas.SetX(canvas.GetBounds().x + (canvas.GetBounds().width * index));
            }

            bikeSwiper.Reset();

            this.SetAvatarId(AvatarId);

            for (var index = 0; index < this.armorEntries.Count; index++)
            {
                var canvas = this.armorEntries[index].Canvas;

                canvas.SetX(canvas.GetBounds().x + (canvas.GetBounds().width * index));
            }

            armorSwiper.Reset();

            if (Billing != null)
            {
                this.ApplyAvatarId(Billing.CurrentArmor().Id);
            }
        }

        // -------------------------------------------------------------------------------------------- public: E
        public override void OnChildRemoved(ControlNode child)
        {
            // A purchase screen that closes with Purchased set means ownership changed, so the
            // shop controls are redrawn. An error screen that closes while the credits flag is set
            // raises a ShopActionContext at the root and clears the flag.
            base.OnChildRemoved(child);

            if (child is ErrorScreen && notEnoughCredits)
            {
                ControlNode.RaiseRootEvent(new GameShopState.ShopActionContext(), true);

                this.notEnoughCredits = false;
            }
            else if (child is ShopPurchaseScreen)
            {
                ShopPurchaseScreen purchase = child as ShopPurchaseScreen;

                if (purchase.Purchased)
                {
                    this.OnDressChanged();
                }
            }
        }

        /// <summary>
        /// Inventory-empty events equip the selected bike for booster ids and the selected armor
        /// for armor ids; other ids do nothing here.
        /// </summary>
        public override void OnEvent(object message, ref bool handled)
        {
            base.OnEvent(message, ref handled);

            if (message is IViewHost.InventoryEmptyEvent)
            {
                IViewHost.InventoryEmptyEvent inventoryEvent = message as IViewHost.InventoryEmptyEvent;

                if (HealthEconomy.IsBoosterId(inventoryEvent.ItemId))
                {
                    this.EquipBike();
                }
                else if (HealthEconomy.IsArmorId(inventoryEvent.ItemId))
                {
                    this.EquipArmor();
                }
            }
        }

        // -------------------------------------------------------------------------------------------- protected: E
        protected override void OnLateEnable()
        {
            // Resets per-visit state and hides the entry templates so only their clones show. It
            // gathers the health dots, loads the full and half dot textures and binds the four
            // buttons before it builds the entries, the swipers and the profile data.
            base.OnLateEnable();

            notEnoughCredits = false;
            this.CanvasEntry.IsVisible = false;
            this.CanvasEntryArmor.IsVisible = false;
            this.LabelColor0.IsVisible = this.LabelColor10.IsVisible = this.LabelColor100.IsVisible = false;

            // Dots are matched by id prefix, so any image in CanvasContent with an ImageHealthDot
            // id takes part in the health display.
            healthDots = CanvasContent.GetAllControlsByType<Magic.Gui.Unity.Controls.Image>().ToList().FindAll(image => image.GetId().StartsWith("ImageHealthDot"));

            dotTexture = ResourceLoader.Load((ScreenContext)this, "Gui/Textures/DotGrey.png") as Texture2D;
            halfDotTexture = ResourceLoader.Load((ScreenContext)this, "Gui/Textures/DotGreyHalf.png") as Texture2D;

            ButtonSwitchBike.OnClick = this.OnSwitchBikeClicked;
            ButtonBuyBike.OnClick = this.OnBuyBikeClicked;
            ButtonBuyArmor.OnClick = this.OnBuyArmorClicked;
            ButtonHeal.OnClick = this.OnHealClicked;

            // Entries must exist before the swipers are created, because page-change callbacks
            // index into these lists. Entries of an earlier visit are no longer shown, so nothing
            // stays selected on them till the swipers choose a page.
            selectedBike = null;
            selectedArmor = null;
            BuildBikeEntries();
            BuildArmorEntries();

            // In paged mode each page is one entry canvas, and OnPageChanged receives the page
            // index that the callbacks use on the entry lists.
            bikeSwiper = new AchievementSwiper(CanvasSwipe, ScrollPresets.Preset.Horizontal, AchievementSwiper.SwipeMode.Paged);
            bikeSwiper.OnPageChanged = OnBikePageChanged;

            armorSwiper = new AchievementSwiper(CanvasSwipeArmor, ScrollPresets.Preset.Horizontal, AchievementSwiper.SwipeMode.Paged);
            armorSwiper.OnPageChanged = this.OnArmorPageChanged;

            LoadFromProfile();
        }

        // -------------------------------------------------------------------------------------------- protected: A
        protected override void ApplyAvatarId(string id)
        {
            // Scrolls the armor swiper to the entry whose item id matches. An id with no entry,
            // such as the skipped default armor, falls back to the first armor entry.
            base.ApplyAvatarId(id);

            // find the canvas to swipe to
            var entry = armorEntries.Find(armor => armor.Item.Id.Equals(id));

            if (entry == null)
            {
                entry = armorEntries[0];
            }

            armorSwiper.ScrollTo(entry.Canvas);
        }

        /// <summary>
        /// Scrolls the bike swiper to the matching entry; an unknown id leaves the swiper where it
        /// is.
        /// </summary>
        protected override void SetAvatarId(string id)
        {
            base.SetAvatarId(id);

            BikeEntry match = null;

            foreach (var entry in this.bikeEntries)
            {
                if (entry.Item.Id.Equals(id))
                {
                    match = entry;

                    break;
                }
            }

            if (match != null)
            {
                bikeSwiper.ScrollTo(match.Canvas);
            }
        }

        // -------------------------------------------------------------------------------------------- protected: B
        protected override void OnDressChanged()
        {
            // Redraws both halves of the shop from the current inventory. It runs on every page
            // change, after a bike is equipped and after a purchase, and does nothing past the
            // base call when in-app billing is off for this edition.
            base.OnDressChanged();

            if (!Edition.InAppBilling)
            {
                return;
            }

            if (selectedBike != null)
            {
                var inventory = TickGuarded<Game>().IabManager.GetInventory();

                // Owned means a positive inventory count for the item id, and equipped compares
                // the id against AvatarId. An owned bike that is not equipped shows the switch
                // button; an unowned one shows only the buy canvas with its price.
                var owned = inventory.Items().GetCount(selectedBike.Item.Id) > 0;
                var equipped = selectedBike.Item.Id == AvatarId;

                CanvasBuyBike.IsVisible = !owned;
                ButtonSwitchBike.IsVisible = owned && !equipped;
                ImageEquipped.IsVisible = equipped;

                if (!owned)
                {
                    ImageEquipped.IsVisible = false;

                    var credits = TickGuarded<HealthEconomy>().GetItemCredits(selectedBike.Item.Id, string.Empty, 0, true);
                    var cost = TickGuarded<HealthEconomy>().FormatCurrency(credits, false); // cost

                    LabelCoinValue.SetText(cost);
                }

                var bike = selectedBike.Item;

                // Speed and turn dots split 100 between them: a CurveStraightFactor of 0.3 gives
                // turn 30 and speed 70, which loads Dots_bike30 and Dots_bike70. The cast
                // truncates, so 0.305 still gives 30.
                var turn = (int)(bike.CurveStraightFactor * 100.0f);
                var speed = 100 - turn;

                ImageSpeed.SetTexture(ResourceLoader.Load((ScreenContext)this, "Gui/Textures/Dots_bike" + speed + ".png") as Texture2D);
                ImageTurn.SetTexture(ResourceLoader.Load((ScreenContext)this, "Gui/Textures/Dots_bike" + turn + ".png") as Texture2D);
            }

            if (selectedArmor != null)
            {
                var inventory = TickGuarded<Game>().IabManager.GetInventory();

                var owned = inventory.Items().GetCount(selectedArmor.Item.Id) > 0;
                // For armor, equipped state comes from HealthEconomy's current armor, not from
                // AvatarId as it does for bikes.
                var equipped = selectedArmor.Item.Id == TickGuarded<HealthEconomy>().CurrentArmor().Id;
                var obsolete = selectedArmor.IsObsolete();
                var required = selectedArmor.RequiredArmorId();

                CanvasBuyArmor.IsVisible = !owned;

                // The buy canvas is re-enabled on every redraw because the requirement branch
                // below may have disabled it for the armor shown before.
                CanvasBuyArmor.SetEnabledSelf(true);

                ImageArmorEquipped.IsVisible = equipped;
                ImageArmorObsolete.IsVisible = obsolete;

                if (string.IsNullOrEmpty(required))
                {
                    LabelRequires.IsVisible = false;
                }
                else // has requirements
                {
                    var text = StringTable.Translate("StateGameShop.TextRequired");

                    text = text.Replace("%item%", StringTable.Translate("StateGameShop.TextTitle." + required));

                    this.LabelRequires.SetText(text);
                    this.LabelRequires.IsVisible = true;

                    CanvasBuyArmor.SetEnabledSelf(false);
                }

                // The buy button follows the canvas, so a missing prerequisite armor also disables
                // the button.
                ButtonBuyArmor.SetEnabledSelf(CanvasBuyArmor.IsEnabled());

                int level;

                // Level is the one-based position in armorEntries, which leaves out the default
                // armor; the first listed armor loads Dots_ar1.
                level = armorEntries.FindIndex(armor => armor == selectedArmor) + 1;

                var levelTexture = ResourceLoader.Load((ScreenContext)this, "Gui/Textures/Dots_ar" + level + ".png") as Texture2D;

                ImageArmorLevel.SetTexture(levelTexture);

                if (!owned)
                {
                    ImageArmorEquipped.IsVisible = false;

                    var credits = TickGuarded<HealthEconomy>().GetItemCredits(selectedArmor.Item.Id, string.Empty, 0, true);
                    var cost = TickGuarded<HealthEconomy>().FormatCurrency(credits, false); // cost

                    LabelCoinArmor.SetText(cost);
                }
            }
        }

        // -------------------------------------------------------------------------------------------- public: iF
        public override void Tick()
        {
            // Runs every frame while the content canvas is visible. It advances both swipers when
            // no child is open and then, when Billing is set, redraws the heal price, health
            // percentage, time label, warning icon and dots.
            base.Tick();

            if (this.CanvasContent != null && this.CanvasContent.IsVisible)
            {
                // Swipers only update while no child state (a purchase dialog) is open over
                // this screen.
                if (this.Children.Count == 0 && bikeSwiper != null)
                {
                    bikeSwiper.Update();
                }

                if (this.Children.Count == 0 && armorSwiper != null)
                {
                    armorSwiper.Update();
                }

                if (this.Billing == null)
                {
                    return;
                }

                // HEAL

                var healCost = Billing.CoinsToFullHeal();
                var health = Billing.CurrentHealth();
                var crashHealth = Billing.HealthPerCrash();
                var maxHealth = Billing.MaxHealth();

                // A heal cost above zero shows the heal canvas and label; a cost of zero shows the
                // health-okay image instead.
                CanvasHeal.IsVisible = healCost > 0;
                ImageHealthOkay.IsVisible = !CanvasHeal.IsVisible;
                LabelHeal.IsVisible = CanvasHeal.IsVisible;

                LabelCoinHeal.SetText(Billing.FormatCurrency(healCost, false));

                LabelHealthTime.IsVisible = health < maxHealth;

                // The percentage is truncated: health 45 of 100 gives 45, and 199 of 200 gives 99.
                var percent = (float)health / (float)maxHealth * 100.0f;
                var percentValue = (int)percent;

                LabelHealthTitle.SetText(percentValue + "%");

                // The time label reads full at maximum health. Otherwise the repair time is asked
                // for one crash's worth of health when CanRepair is false, and for the whole
                // maximum when it is true.
                if (health == maxHealth)
                {
                    LabelHealthTime.SetText("full");
                }
                else if (!Billing.CanRepair()) // regen
                {
                    var seconds = Billing.GetRepairTimeSeconds(crashHealth);

                    LabelHealthTime.SetText(this.FormatDuration((int)seconds));
                }
                else // no regen
                {
                    var seconds = Billing.GetRepairTimeSeconds(maxHealth);

                    this.LabelHealthTime.SetText(this.FormatDuration((int)seconds));
                }

                Color color;

                // Below one crash's worth of health, the colour is LabelColor0's and the warning
                // shows. Otherwise the colour is blended from LabelColor10 at zero to
                // LabelColor100 at full, so half health gives the midpoint.
                if (health < crashHealth)
                {
                    color = this.LabelColor0.GetColor();

                    this.ImageWarning.IsVisible = true;
                }
                else
                {
                    var ratio = (float)health / (float)maxHealth;

                    color = Color.Lerp(this.LabelColor10.GetColor(), this.LabelColor100.GetColor(), ratio);

                    this.ImageWarning.IsVisible = false;
                }

                this.UpdateHealthDots(percentValue, this.healthDots, color);
            }
        }

        // -------------------------------------------------------------------------------------------- private: A
        private void BuyArmor()
        {
            // Only the id is filled in. ShopPurchaseScreen takes it as its single item, which also
            // clears any cart, and opening that screen starts the affordability check and
            // confirmation. When the screen closes, OnChildRemoved redraws if the purchase went
            // through.
            XmlInAppItem item = new XmlInAppItem();

            item.Id = selectedArmor.Item.Id;

            TickGuarded<ShopPurchaseScreen>().SetSingleItem(item);

            this.PreUpdate<ShopPurchaseScreen>();
        }

        private void BuyBike()
        {
            // Same flow as BuyArmor, for the selected bike.
            XmlInAppItem item = new XmlInAppItem();

            item.Id = selectedBike.Item.Id;

            TickGuarded<ShopPurchaseScreen>().SetSingleItem(item);

            this.PreUpdate<ShopPurchaseScreen>();
        }

        private void OnBikePageChanged(int page, int previousPage)
        {
            // Page numbers equal list indices because BuildBikeEntries adds canvases to the swipe
            // content in the same order it fills bikeEntries.
            selectedBike = bikeEntries[page];

            this.OnDressChanged();
        }

        private void OnArmorPageChanged(int page, int previousPage)
        {
            // Same as for bikes, against armorEntries.
            selectedArmor = armorEntries[page];

            this.OnDressChanged();
        }

        private void BuildArmorEntries()
        {
            // Clones the hidden armor template once for each configured armor except the one with
            // id default, and names each clone CanvasContent plus the id. Each clone gets its
            // title from the string table and its picture from Item_<id>.png, and is added to the
            // swipe content in configuration order.
            armorEntries = new List<ArmorEntry>();

            foreach (var armor in AppConfigLoader.GetSection<XmlEconomy>().Armors)
            {
                if (armor.Id.Equals("default"))
                {
                    continue;
                }

                var canvas = (MA)this.CanvasEntryArmor.Clone(true);

                canvas.IsVisible = true;
                canvas.SetId("CanvasContent" + armor.Id);

                this.CanvasSwipeContentArmor.AddChild(canvas);

                GL titleLabel = canvas.GetControlById<GL>("LabelArmorTitle");
                Magic.Gui.Unity.Controls.Image image = canvas.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageArmor");

                titleLabel.SetText(StringTable.Translate("StateGameShop.TextTitle." + armor.Id));
                image.SetTexture(ResourceLoader.Load((ScreenContext)TickGuarded<BikeShopScreen>(), "Gui/Textures/Item_" + armor.Id + ".png") as Texture2D);

                var entry = new ArmorEntry { Canvas = canvas, Item = armor };

                armorEntries.Add(entry);
            }
        }

        private void BuildBikeEntries()
        {
            // Works like BuildArmorEntries but skips no id, so every configured bike gets a page.
            bikeEntries = new List<BikeEntry>();

            foreach (var bike in AppConfigLoader.GetSection<XmlEconomy>().Bikes)
            {
                var canvas = (MA)this.CanvasEntry.Clone(true);

                canvas.IsVisible = true;
                canvas.SetId("CanvasContent" + bike.Id);

                this.CanvasSwipeContent.AddChild(canvas);

                GL titleLabel = canvas.GetControlById<GL>("LabelBikeTitle");
                Magic.Gui.Unity.Controls.Image image = canvas.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBike");

                titleLabel.SetText(StringTable.Translate("StateGameShop.TextTitle." + bike.Id));
                image.SetTexture(ResourceLoader.Load((ScreenContext)TickGuarded<BikeShopScreen>(), "Gui/Textures/Item_" + bike.Id + ".png") as Texture2D);

                var entry = new BikeEntry { Canvas = canvas, Item = bike };

                bikeEntries.Add(entry);
            }
        }

        private void EquipArmor()
        {
            // Stores the armor in the avatar profile and then raises an EquipItemMessage with the
            // armor id at the root. Unlike EquipBike, it does not redraw the shop itself.
            AvatarProfile.Instance().SetArmor(this.selectedArmor.Item.Id);

            Core.Logger.Log(LogCat.PHYSICS, "AvatarState, sending item equipped event, armor = " + this.selectedArmor.Item.Id);

            ControlNode.RaiseRootEvent(new GameShopState.EquipItemMessage { ItemId = this.selectedArmor.Item.Id }, true);
        }

        // ----
        private void EquipBike()
        {
            // Runs SetAvatarId for the bike first, which also scrolls the bike swiper to it. It
            // then saves the bike to the profile and redraws the shop controls before raising the
            // equip message.
            this.SetAvatarId(this.selectedBike.Item.Id);

            AvatarProfile.Instance().SetBike(this.selectedBike.Item.Id);

            this.OnDressChanged();

            // after setting equipped, we need to trigger a reload of the Level model
            Core.Logger.Log(LogCat.PHYSICS, "AvatarState, sending item equipped event, bike = " + this.selectedBike.Item.Id);

            ControlNode.RaiseRootEvent(new GameShopState.EquipItemMessage { ItemId = this.selectedBike.Item.Id }, true);
        }

        // ----
        private string GetSourceName()
        {
            var layout = ((Startup.SceneState)((ControlNode)this).GetParent()).GetNextSibling();

            return layout != null ? layout.GetName() : ((ControlNode)this).GetParent().GetType().Name;
        }

        // ----
        private string FormatDuration(int seconds)
        {
            // h
            int hr = seconds / 3600;

            // m
            seconds %= 3600;
            // Hours are neither padded nor capped, while minutes and seconds always have two
            // digits: 3725 gives 1:02:05 and 360000 gives 100:00:00.
            int min = seconds / 60;

            // s
            seconds %= 60;

            // 11:21:22
            return hr + ":" + min.ToString("00") + ":" + seconds.ToString("00");
        }

        /// <summary>
        /// Dots before lastIndex get the full texture, the dot at lastIndex is half or full by its
        /// fraction, and later dots are hidden with no texture. At 45% there are 2.25 dots: two
        /// full and a half dot at index 2. At 70% there are 3.5 dots, so four are full. At 60%
        /// there are exactly 3.0 dots: three full and a half dot at index 3.
        /// </summary>
        private void UpdateHealthDots(int percent, List<Magic.Gui.Unity.Controls.Image> dots, Color color)
        {
            float dotCount = percent / (float)HealthPerDot;

            // index that needs to be checked for 0.5 as height
            int lastIndex = (int)Math.Floor(dotCount);

            for (var index = 0; index < dots.Count; index++)
            {
                /*
                    index < lastIndex
                        full dot

                    index == lastIndex
                        if dotCount - lastIndex < 0.5
                            half dot

                    index > lastIndex
                        no dot
                */

                dots[index].IsVisible = index <= lastIndex;
                // Every dot takes the tint colour, visible or not.
                dots[index].TintColor = color;

                dots[index].SetTexture(dots[index].IsVisible ? dotTexture : null);

                if (index == lastIndex)
                {
                    if (dotCount - lastIndex < 0.5f)
                    {
                        dots[index].SetTexture(halfDotTexture);
                    }
                    else
                    {
                        dots[index].SetTexture(dotTexture);
                    }
                }
            }
        }

        // -------------------------------------------------------------------------------------------- private: Action
        private void OnSwitchBikeClicked(Magic.Gui.Unity.Controls.Button button)
        {
            this.EquipBike();
        }

        private void OnBuyBikeClicked(Magic.Gui.Unity.Controls.Button button)
        {
            this.BuyBike();
        }

        private void OnBuyArmorClicked(Magic.Gui.Unity.Controls.Button button)
        {
            this.BuyArmor();
        }

        private void OnHealClicked(Magic.Gui.Unity.Controls.Button button)
        {
            // Opens ShopPurchaseScreen with HealthEconomy's full-heal item. When the confirmed
            // dialog returns that item, ShopPurchaseScreen repairs through HealthEconomy instead
            // of buying.
            TickGuarded<ShopPurchaseScreen>().SetSingleItem(HealthEconomy.FullHealthItem);

            this.PreUpdate<ShopPurchaseScreen>();
        }

        // -------------------------------------------------------------------------------------------- private: c
        private class ArmorEntry
        {
            /// <summary>
            /// Pairs a cloned swiper canvas with its configured armor. Both methods read the live
            /// inventory on each call.
            /// </summary>
            public Magic.Gui.Unity.Controls.Canvas Canvas;
            public XmlEconomyArmor Item;

            // ---- public: A
            public bool IsObsolete()
            {
                // Armors rank ar1, ar2, ar3, ars, and an armor is obsolete once any higher one is
                // owned; owning ar3 makes ar1 and ar2 obsolete. Neither ars nor any other id is
                // ever obsolete.
                var inventory = TickGuarded<Game>().IabManager.GetInventory();

                if (this.Item.Id == "ar1")
                {
                    return inventory.Items().GetCount("ar2") > 0 || inventory.Items().GetCount("ar3") > 0 || inventory.Items().GetCount("ars") > 0;
                }
                else if (this.Item.Id == "ar2")
                {
                    return inventory.Items().GetCount("ar3") > 0 || inventory.Items().GetCount("ars") > 0;
                }
                else if (this.Item.Id == "ar3")
                {
                    return inventory.Items().GetCount("ars") > 0;
                }

                return false;
            }

            // ---- public: a
            public string RequiredArmorId()
            {
                // Each of ar2, ar3 and ars needs the armor just below it, and returns that id
                // while it is not owned. For ar1, other ids or a met requirement it returns an
                // empty string, which OnDressChanged takes as no requirement.
                var inventory = TickGuarded<Game>().IabManager.GetInventory();

                if (this.Item.Id == "ar2" && inventory.Items().GetCount("ar1") == 0)
                {
                    return "ar1";
                }
                else if (this.Item.Id == "ar3" && inventory.Items().GetCount("ar2") == 0)
                {
                    return "ar2";
                }
                else if (this.Item.Id == "ars" && inventory.Items().GetCount("ar3") == 0)
                {
                    return "ar3";
                }

                return string.Empty;
            }
        }
        private class BikeEntry
        {
            /// <summary>
            /// Pairs a cloned swiper canvas with its configured bike.
            /// </summary>
            public Magic.Gui.Unity.Controls.Canvas Canvas;
            public XmlEconomyBike Item;
        }
    }
}
