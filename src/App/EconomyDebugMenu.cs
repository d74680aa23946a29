/*
 * Debug screen for the economy. It adds buttons that grant coins, log or reset the inventory and
 * reset the user config, plus an Economy item that swaps the main debug menu for an economy
 * canvas. A corner tap closes that canvas before falling back to the base behavior.
 */
using Magic.Gui.Unity.Controls;

namespace App {

using System;
using Magic.Gui.Unity.Reader;

public class EconomyDebugMenu : App.States.DebugMenuScreen {
  public Canvas CanvasEconomy;
  public override void OnActivate() {
    base.OnActivate();

    this.AddFunction("Add 60k Coins", this.OnAddCoinsClicked);
    this.AddFunction("Print Inventory", this.OnPrintInventoryClicked);
    this.AddFunction("Reset Inventory", this.OnResetInventoryClicked) ;
    this.AddFunction("Clear Config", this.OnClearConfigClicked);
    this.AddMenuItem("Economy", this.OnEconomyClicked);

    // The economy canvas starts hidden; OpenEconomyPanel shows it.
    this.CanvasEconomy.IsVisible = false;
  }

  /// <summary>
  /// Restores the user config fields to first-run values, with MainMenuVisits at -1, and saves. It
  /// then re-reads the config and logs an error if none comes back.
  /// </summary>
  protected virtual void ResetUserConfig() {
    var userConfig = (XmlGameUserConfig)
      TickGuarded<App.Gameplay.UserConfigStore>().GetConfig();
    userConfig.UiHints = new System.Collections.Generic.List<Magic.Game.Common.User.UiHintPair>();
    userConfig.AcceptedLicense = false;
    userConfig.LastActivatedTrack = String.Empty;
    userConfig.LocationChosen = false;
    userConfig.MainMenuVisits = -1;
    userConfig.SeenLoadingHints = new System.Collections.Generic.List<string>();
    userConfig.ShowControlHint = true;
    TickGuarded<App.Gameplay.UserConfigStore>().SaveConfig();

    var config = TickGuarded<App.Gameplay.UserConfigStore>().GetConfig();
    if (config == null)
      Core.Logger.Error("empty config", null);
  }
  /// <summary>
  /// Clears purchases through the IAP manager. It then sets the uploader payload to "*,1," followed
  /// by the serialized initial inventory from the economy config section, and adds the uploader as
  /// a child.
  /// </summary>
  private void UploadInitialInventory() {
    TickGuarded<Game>().IabManager.ResetPurchases();

    Ads.InventoryUploader uploader = TickGuarded<Ads.InventoryUploader>();
    XmlEconomy economy = global::App.Configuration.AppConfigLoader.GetSection<XmlEconomy>();
    Ads.ItemCounts initialInventory = economy.InitialInventory;
    string i = initialInventory.Serialize(String.Empty);
    uploader.Payload = "*,1," + i;
    this.AddChild(uploader);
  }
  private void AddCoins() {
    // 60000 is passed to AddItem as an int under currency code "c".
    double coins = 60000;
    bool notify = true;

    var viewHost = TickGuarded<H.IViewHost>();
    viewHost.GetStore().AddItem(String.Empty, 0, "c",
      (int)coins, notify);
  }
  private void ResetInventory() {
    UploadInitialInventory();
  }
  private void PrintInventory() {
    H.IViewHost viewHost = TickGuarded<H.IViewHost>();
    viewHost.GetStore().LogInventory();
  }
  public void OpenEconomyPanel() {
    this.CanvasEconomy.IsVisible = true;
    CanvasMenu.IsVisible = false;
    // The EconomyMenuEvent is raised from the root only after the panel is visible.
    Core.ControlNode.RaiseRootEvent(new EconomyMenuEvent(), true);
  }
  /// <summary>
  /// While the economy canvas is open, a corner tap closes it and shows the main menu again instead
  /// of running the base handling.
  /// </summary>
  public override void HandleCornerTap() {
    if (this.CanvasEconomy.IsVisible) {
      this.CanvasEconomy.IsVisible = false;
      CanvasMenu.IsVisible = true;
    }
    else {
      base.HandleCornerTap();
    }
  }
  private void OnAddCoinsClicked(Button button) {
    this.AddCoins();
  }
  private void OnPrintInventoryClicked(Button button) {
    this.PrintInventory();
  }
  private void OnResetInventoryClicked(Button button) {
    this.ResetInventory();
  }
  private void OnClearConfigClicked(Button button) {
    this.ResetUserConfig();
  }
  private void OnEconomyClicked(Button button) {
    this.OpenEconomyPanel();
  }
  /// <summary>
  /// Marker event with no data, raised when the economy panel opens.
  /// </summary>
  public class EconomyMenuEvent {
  }
}

}
