/*
 * Shows the game options layout. When the DebugOptions log flag is enabled, it also reveals a
 * button that resets the user config to first-run values and saves it.
 */
namespace App {
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;
using UnityEngine;

public class OptionsMenu : Startup.SceneState {
  private XmlGameUserConfig userConfig;
  public Button ButtonClearConfig;
  public override void OnActivate() {
    base.OnActivate();
    this.ChangeActiveSubstate(GuiReader.Load(this, "StateGameOptions", null));

    // This cached instance is what ClearConfig edits before saving through the store.
    this.userConfig = (XmlGameUserConfig)
      TickGuarded<App.Gameplay.UserConfigStore>().GetConfig();
    if (Core.Logger.IsEnabled(global::App2.DebugFlags.DebugOptions)) {
      this.ButtonClearConfig.IsVisible = true;
      this.ButtonClearConfig.Clicked = this.OnClearConfigClicked;
    }
  }
  private void ClearConfig() {
    userConfig.UiHints = new List<Magic.Game.Common.User.UiHintPair>();
    userConfig.AcceptedLicense = false;
    userConfig.LastActivatedTrack = String.Empty;
    userConfig.LocationChosen = false;
    // Uses the same -1 reset value as the economy debug menu, along with the other first-run
    // defaults.
    userConfig.MainMenuVisits = -1;
    userConfig.SeenLoadingHints = new List<string>();
    userConfig.ShowControlHint = true;
    TickGuarded<App.Gameplay.UserConfigStore>().SaveConfig();

    var config = TickGuarded<App.Gameplay.UserConfigStore>().GetConfig();
    if (config == null)
      Core.Logger.Error("empty config", null);
  }
  private void OnClearConfigClicked(Button r) {
    ClearConfig();
  }
}

}
