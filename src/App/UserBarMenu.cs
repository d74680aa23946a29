/*
 * Maintains the user bar: login or logout buttons, nickname, earned stars against the edition's
 * total, Facebook buttons and a health percentage whose color depends on health. The bar refreshes
 * on activation, on profile, locale and star events, and when child menus are removed. Health is
 * recomputed every tick. Closing the startup menu after a profile selection leads to the Facebook
 * connect handler, and a successful connect leads to the invite handler.
 */
using Magic.Game.Common;
using Magic.Game.Common.Profile;

namespace App {

using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class UserBarMenu : Startup.SceneState {

  private HealthEconomy economy;
  private float elapsed;
  /// <summary>
  /// Sum of the maximum stars over all edition levels, computed once in OnActivate.
  /// </summary>
  private int totalStars;
  [Core.PlatformAttribute(new MagicPlatform[] { })]
  public Button ButtonFbConnect;
  [Core.PlatformAttribute(new MagicPlatform[] { })]
  public Button ButtonFbInvite;
  public Button ButtonHeal;
  public Button ButtonLogin;
  public Button ButtonLogout;
  public Canvas CanvasHealth;
  /// <summary>
  /// These three labels are hidden and only supply colors for the health label.
  /// </summary>
  public Label LabelColor0;
  public Label LabelColor10;
  public Label LabelColor100;
  public Label LabelStars;
  public Label LabelUsername;
  public Label LabelHealth;
  public override void OnActivate() {
    base.OnActivate();

    this.ChangeActiveSubstate(GuiReader.Load(this, "StateUserBar", null));
    this.GetNextSibling().LayoutCompleted = new Action(this.OnControlRefresh);

    this.economy = TickGuarded<HealthEconomy>();
    XmlGameEdition xmlGameEdition = (XmlGameEdition)TickGuarded<Ads.AppSettings>().edition;
    var xmlGameLevels = xmlGameEdition.GetLevels();
    this.totalStars = 0;
    foreach (XmlGameLevel xmlGameLevel in xmlGameLevels) {
      int maxStarsForLevel = XmlGameTrack.GetMaxStarsForLevel(xmlGameLevel.Name);
      this.totalStars += maxStarsForLevel;
    }
    this.LabelColor0.IsVisible = this.LabelColor10.IsVisible = this.LabelColor100.IsVisible = false;
    // The Facebook buttons are optional; both must exist before either is wired or shown.
    if (ButtonFbConnect != null && ButtonFbInvite != null) {
      this.ButtonFbConnect.Clicked = OnFbConnectClicked;
      this.ButtonFbInvite.Clicked = OnFbInviteClicked;
    }
    this.ButtonLogin.Clicked = OnLoginClicked;
    this.ButtonLogout.Clicked = OnLogoutClicked;
    this.RefreshUserBar();
  }
  public void OpenHealPanel() {
    this.PreUpdate<App.Gameplay.StartupMenu>();
  }
  public override void OnChildRemoved(Core.ControlNode s) {
    base.OnChildRemoved(s);
    // Every removed child is announced through a UserBarEvent that carries it, before the
    // type-specific handling runs.
    Core.ControlNode.RaiseRootEvent(new UserBarEvent(){Source = s}, true);

    if (s is App.Gameplay.StartupMenu) {
      App.Gameplay.StartupMenu startupMenu = (s as App.Gameplay.StartupMenu);
      this.RefreshUserBar();
      // After a profile is chosen in the startup menu, the Facebook connect flow follows.
      if (startupMenu.isProfileSelect) {
        this.PreUpdate<Ads.FacebookConnectHandler>();
      }
    }
    else if (s is Ads.FacebookConnectHandler) {
      this.RefreshUserBar();
      Ads.FacebookConnectHandler connectHandler = (s as Ads.FacebookConnectHandler);
      if (connectHandler.IsConnected()) {
        this.PreUpdate<Ads.FacebookInviteHandler>();
      }
    }
  }
  public override void OnEvent(object q, ref bool r) {
    if (q is App.States.ProfileStore.ProfileChangedMessage || q is App2.Locale.LocaleTag) {
      this.RefreshUserBar();
    } else if (q is App.RaceResults.RaceResultTab.StarsEarnedEvent)
      this.RefreshUserBar();

    base.OnEvent(q, ref r);
  }
  public override void OnChildRemoved(ref bool q) {
    // Forwards the flag to the parent only if that parent is a scene state.
    if (((Core.ControlNode)this).GetParent() != null && ((Core.ControlNode)this).GetParent() is Startup.SceneState) {
      (((Core.ControlNode)this).GetParent() as Startup.SceneState).OnChildRemoved(ref q);
    }
  }
  public override void Tick() {
    base.Tick();
    this.UpdateHealth();
  }
  protected void OnControlRefresh() {
    this.UpdateHealth();
  }
  public virtual void RefreshUserBar() {
    var xmlProfile = TickGuarded<App.States.ProfileStore>().GetCurrentProfile();
    // flag is true for a real, non-default profile. cliHidden is true while a race is active, and
    // it hides both account buttons.
    bool flag = !xmlProfile.IsDefaultProfile;
    bool cliHidden = TickGuarded<App.Hud.RaceManager>().IsActive();
    this.ButtonLogin.IsVisible = !cliHidden && !flag;
    this.ButtonLogout.IsVisible = !cliHidden && flag;
    // A real profile shows its nickname as is. The default profile's nickname is treated as a
    // string-table key, with itself as the fallback.
    this.LabelUsername.SetText(flag ?
      xmlProfile.Player.Nickname :
      App2.StringTable.TranslateOrDefault(xmlProfile.Player.Nickname, xmlProfile.Player.Nickname));
    var xmlGameEdition = (XmlGameEdition)TickGuarded<Ads.AppSettings>().edition;
    int stars = 0;
    if (xmlGameEdition.InAppBilling) {
      stars = TickGuarded<HealthEconomy>().CurrentStars;
    }
    // Shows earned over total, e.g. "12/45". Earned stays 0 without in-app billing.
    this.LabelStars.SetText(stars.ToString() + "/" + this.totalStars.ToString());
    if (ButtonFbConnect != null && ButtonFbInvite != null) {
      if (cliHidden || !flag) {
        this.ButtonFbInvite.IsVisible = this.ButtonFbConnect.IsVisible = false;
      }
      else {
        // Connect appears while the profile has no social id; invite appears once it has one.
        this.ButtonFbConnect.IsVisible = string.IsNullOrEmpty(TickGuarded<App.States.ProfileStore>().GetCurrentProfile().Player.SocialId);
        this.ButtonFbInvite.IsVisible = !this.ButtonFbConnect.IsVisible;
      }
    }
  }
  private void UpdateHealth() {
    var xmlGameEdition = (XmlGameEdition)TickGuarded<Ads.AppSettings>().edition;
    if (!xmlGameEdition.InAppBilling) {
      return;
    }
    // The percentage truncates: health 37 of max 50 gives 0.74 and "74%", and 199 of 200 shows
    // "99%".
    int health = this.economy.CurrentHealth();
    int maxHealth = this.economy.MaxHealth();
    int crashHealth = this.economy.HealthPerCrash();
    float ratio = (float)health / (float)maxHealth;
    int percent = (int)(ratio * 100f);
    this.LabelHealth.SetText(percent.ToString() + "%");
    // Below the health one crash costs, the tint takes LabelColor0. Otherwise the text color
    // blends from LabelColor10 to LabelColor100 by the health ratio, so a ratio of 0.74 lands 74%
    // of the way.
    if (health < crashHealth) {
      this.LabelHealth.TintColor = this.LabelColor0.GetTextColor();
    }
    else {
      float t = (float)health / (float)maxHealth;
      UnityEngine.Color color = UnityEngine.Color.Lerp(this.LabelColor10.GetTextColor(),
        this.LabelColor100.GetTextColor(), t);
      this.LabelHealth.SetTextColor(color);
    }
  }
  private void OnFbConnectClicked(Button s) { this.PreUpdate<Ads.FacebookConnectHandler>(); }
  private void OnFbInviteClicked(Button s) { this.PreUpdate<Ads.FacebookInviteHandler>(); }
  /// <summary>
  /// The login button goes through OpenHealPanel, which requests a StartupMenu via PreUpdate. When
  /// that StartupMenu is removed as a child, OnChildRemoved refreshes the bar.
  /// </summary>
  private void OnLoginClicked(Button s) { this.OpenHealPanel(); }
  private void OnLogoutClicked(Button s) { this.PreUpdate<App.Gameplay.ProfileDeleteMenu>(); }
  /// <summary>
  /// Carries the child node whose removal raised the event.
  /// </summary>
  public class UserBarEvent {
    public Core.ControlNode Source;
  }
}

}
