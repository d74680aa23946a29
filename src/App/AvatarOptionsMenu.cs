/*
 * Drives the avatar customization screen. It reads dress colors, dress style, body style, avatar
 * and armor choices and location from the avatar profile into fields, and pushes the dress values
 * to every shirt customizer. When the state deactivates, it writes those fields back to the
 * profile and saves them. Profile change events trigger reloads, and the dress setters update
 * customizers and profile together. On deactivation it also restores cameras and lights recorded
 * in parallel lists, destroys the avatar root and resets the dismissal flags. OnActivate resolves
 * the billing, profile and inventory services the other methods read.
 */
namespace App {

using System.Collections.Generic;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System.Linq;
using UnityEngine;

public class AvatarOptionsMenu : Startup.SceneState {
  protected App.Gameplay.InventoryManager Inventory;
  protected string AvatarId;
  protected UnityEngine.Camera AvatarCamera;
  /// <summary>
  /// Every customizer in this array receives the same colors and texture index. While it is null,
  /// the dress setters change neither the customizers nor the stored profile.
  /// </summary>
  protected App.RaceResults.ShirtCustomizer[] DressCustomizers;
  protected int DressStyle;
  /// <summary>
  /// Cameras recorded here pair by index with their prior enabled flags in DisabledCameraStates.
  /// OnDeactivate restores each pair and clears both lists, so the two lists must be appended
  /// together.
  /// </summary>
  protected List< UnityEngine.Camera> DisabledCameras = new List< UnityEngine.Camera>();
  protected List< bool> DisabledCameraStates = new List< bool>();
  /// <summary>
  /// Same index pairing as the camera lists, for lights and DisabledLightStates.
  /// </summary>
  protected List< UnityEngine.Light> DisabledLights = new List< UnityEngine.Light>();
  protected List< bool> DisabledLightStates = new List< bool>();
  /// <summary>
  /// Mirror the profile color settings stored under the keys "DressColor1" and "DressColor2".
  /// </summary>
  protected UnityEngine.Color DressColor1;
  protected UnityEngine.Color DressColor2;
  protected bool Dismissed;
  protected int Location;
  public Magic.Gui.Unity.Controls.Canvas CanvasMenuBar;
  /// <summary>
  /// Null when the edition has no in-app billing; every use here checks for null first.
  /// </summary>
  protected HealthEconomy Billing;
  protected XmlGameEdition Edition;
  protected int BodyStyle;
  protected App.States.ProfileStore ProfileProvider;
  protected UnityEngine.GameObject AvatarRoot;
  /// <summary>
  /// PendingDismiss requests dismissal; PreLateUpdate turns it into Dismissed, and OnDeactivate
  /// clears both.
  /// </summary>
  protected bool PendingDismiss;
  protected UnityEngine.GameObject SkierModel;
  public override void PreLateUpdate() {
    base.PreLateUpdate();

    // Proceeds only while a dismissal is requested and not yet done, so Dismissed is set once per
    // request.
    if (!(this.PendingDismiss && !this.Dismissed)) {
      return;
    }

    this.Dismissed = true;
  }
  public override void OnDeactivate() {
    // Saving comes first so the profile holds the current choices before the avatar is torn down.
    this.SaveToProfile();

    if (this.AvatarCamera != null) this.AvatarCamera.enabled = false;
    // Destroyed cameras compare equal to null in Unity and are skipped. The rest get back the
    // enabled state they had when recorded.
    for (int i = 0; i < DisabledCameras.Count; i++)
      if (this.DisabledCameras[i] != null) this.DisabledCameras[i].enabled = this.DisabledCameraStates[i];
    this.DisabledCameras.Clear();
    this.DisabledCameraStates.Clear();

    for (int j = 0; j < this.DisabledLights.Count; j++)
      if (this.DisabledLights[j] != null) this.DisabledLights[j].enabled = this.DisabledLightStates[j];
    this.DisabledLights.Clear();
    this.DisabledLightStates.Clear();

    // Falls back to a scene search by name when the field was never set, so an avatar root created
    // elsewhere is still destroyed.
    if (this.AvatarRoot == null) this.AvatarRoot = GameObject.Find("OptionsAvatar");
    if (this.AvatarRoot != null) {
      UnityEngine.Object.Destroy(this.AvatarRoot);
      this.AvatarRoot = null;
    }

    // Resetting these lets the next activation start undismissed and without a stale camera.
    this.AvatarCamera = null;
    this.PendingDismiss = false;
    this.Dismissed = false;

    this.OnFixedUpdate();
    base.OnDeactivate();
  }
  public override void OnActivate() {
    base.OnActivate();

    this.Edition = (XmlGameEdition)
      TickGuarded<Ads.AppSettings>().edition;
    // Billing is resolved only for editions with in-app billing. Otherwise it stays null, and
    // LoadFromProfile reads armor from the profile.
    this.Billing = Edition.InAppBilling ?
      TickGuarded<HealthEconomy>() : null;
    this.ProfileProvider = TickGuarded<App.States.ProfileStore>();
    this.Inventory = TickGuarded<App.Gameplay.InventoryManager>();
  }
  public override void OnEvent(object s, ref bool t) {
    Client.ProfileChangedEvent aH = (s as Client.ProfileChangedEvent);
    App.States.ProfileStore.ProfileChangedMessage b = (s as App.States.ProfileStore.ProfileChangedMessage);
    // A profile-change message reloads unless it announces a newly created profile. A client
    // profile event of kind 0 goes through the overridable OnProfileUpdated instead.
    if (b != null && !b.IsNewlyCreated) {
      LoadFromProfile();
    }
    else if (aH != null && aH.Kind == 0) {
      OnProfileUpdated();
    }

    base.OnEvent(s, ref t);
  }
  protected override void OnLateEnable() {
    base.OnLateEnable();

    // Loads the "StateGameAvatar" layout as the active substate, then hooks layout completion so
    // subclasses can act in OnControlActivated once the controls exist.
    base.ChangeActiveSubstate(GuiReader.Load(this, "StateGameAvatar", null));
    this.GetNextSibling().LayoutCompleted = new System.Action(this.OnControlActivated);
  }
  protected bool OnAllLoaded() {
    return false;
  }
  protected virtual void OnControlActivated() { }
  /// <summary>
  /// Turns off LOD switching for everything under s. Each Lod component is disabled, and within
  /// each component only renderers under its first root (index 0) stay enabled, so that level is
  /// the one drawn.
  /// </summary>
  protected void OnChildRemoved(UnityEngine.GameObject s) {
    Lod[] lodArray = s.GetComponentsInChildren<Lod>();
    for (int j = 0; j < lodArray.Length; j++) {
      lodArray[j].enabled = false;
      if (lodArray[j].LodRoot.Count >= 1) {
        for (int i = 0; i < lodArray[j].LodRoot.Count; i++) {
          var lodChildren = ((UnityEngine.Component)
            lodArray[j].LodRoot[i]).
            GetComponentsInChildren<Renderer>().ToList();
          foreach (var renderer in lodChildren) {
            renderer.enabled = (i == 0);
          }
        }
      }
    }
  }
  protected virtual void OnProfileUpdated() {
    this.LoadFromProfile();
  }
  /// <summary>
  /// Writes every field to the avatar profile and then calls SaveConfig on the profile store. Armor
  /// is written only when billing exists, and it uses billing's current armor id.
  /// </summary>
  public virtual void SaveToProfile() {
    AvatarProfile.Instance().SetColorSetting("DressColor1", this.DressColor1);
    AvatarProfile.Instance().SetColorSetting("DressColor2", this.DressColor2);
    AvatarProfile.Instance().SetDressId(this.DressStyle);
    AvatarProfile.Instance().SetPlayerModel(this.BodyStyle);
    AvatarProfile.Instance().SetBike(this.AvatarId);
    if (Billing != null)
      AvatarProfile.Instance().SetArmor(this.Billing.CurrentArmor().Id);

    AvatarProfile.Instance().SetLocation(this.Location);

    TickGuarded<App.States.ProfileStore>().SaveConfig();
  }
  /// <summary>
  /// Does nothing when visibility already matches. Otherwise, showing calls ChangeToState and
  /// hiding calls RequestStateChange on the menu bar manager with this state.
  /// </summary>
  protected void SetMenuBarVisible(bool s = true) {
    if (CanvasMenuBar.IsVisible == s)
      return;

    CanvasMenuBar.IsVisible = s;
    if (s)
      TickGuarded<Client.MenuBarManager>().ChangeToState(this);
    else
      TickGuarded<Client.MenuBarManager>().RequestStateChange(this);
  }
  protected virtual void ApplyAvatarId(string s) { }
  protected virtual void SetAvatarId(string s) { this.AvatarId = s; }
  protected void ApplyBodyStyle(int s) {
  }
  /// <summary>
  /// The style and the profile dress id change only when customizers exist, but OnDressChanged
  /// fires either way.
  /// </summary>
  protected void SetDressStyle(int s) {
    if (this.DressCustomizers != null) {
      this.DressStyle = s;
      AvatarProfile.Instance().SetDressId(s);
      foreach (App.RaceResults.ShirtCustomizer b in DressCustomizers) {
        b.TextureIndex = s;
      }
    }
    this.OnDressChanged();
  }
  protected virtual void OnDressChanged() { }
  /// <summary>
  /// Key "DressColor1" sets the primary color and the DressColor1 field; any other key sets the
  /// secondary pair. The field is assigned inside the loop, so with an empty customizer array the
  /// profile changes but the field does not.
  /// </summary>
  protected virtual void SetDressColor(string s, UnityEngine.Color t) {
    if (this.DressCustomizers != null) {
      AvatarProfile.Instance().SetColorSetting(s, t);
      foreach (App.RaceResults.ShirtCustomizer b in this.DressCustomizers) {
        if (s.Equals("DressColor1")) {
          b.PrimaryColor = t;
          this.DressColor1 = t;
        }
        else {
          b.SecondaryColor = t;
          this.DressColor2 = t;
        }
      }
    }
  }
  /// <summary>
  /// Reads every setting back from the profile and applies it. The armor id comes from billing's
  /// current armor while billing is running, and from the profile's armor setting otherwise. That
  /// id is passed to ApplyAvatarId after SetAvatarId stores the avatar id.
  /// </summary>
  protected void LoadFromProfile() {
    this.BodyStyle = AvatarProfile.Instance().GetPlayerModel();
    this.ApplyBodyStyle(this.BodyStyle);
    this.AvatarId = AvatarProfile.Instance().GetBikeSetting();
    string dressId;
    if (Billing != null && Billing.IsRunning()) {
      dressId = this.Billing.CurrentArmor().Id;
    } else {
      dressId = AvatarProfile.Instance().GetArmorSetting();
    }
    this.SetAvatarId(this.AvatarId) ;
    this.ApplyAvatarId(dressId);
    this.DressColor1 = AvatarProfile.Instance().GetColorSetting("DressColor1");
    this.DressColor2 = AvatarProfile.Instance().GetColorSetting("DressColor2");
    this.DressStyle = AvatarProfile.Instance().GetDressId();

    if (this.DressCustomizers != null) {
      foreach (App.RaceResults.ShirtCustomizer i in this.DressCustomizers) {
        i.PrimaryColor = this.DressColor1;
        i.SecondaryColor = this.DressColor2;
        i.TextureIndex = this.DressStyle;
      }
    }

    // Location comes from the current profile's player, not from the avatar profile, and
    // SaveToProfile writes it back through SetLocation.
    XmlProfile profile = TickGuarded<App.States.ProfileStore>().GetCurrentProfile();
    this.Location = profile.Player.Location;
    this.OnDressChanged();
  }
  /// <summary>
  /// Clones the scene object named "SkierModel", names the clone "OptionsAvatarSkierModel", and
  /// parents it under the "SkierPosition" child of AvatarRoot with zero local offset and rotation.
  /// Each failed lookup logs an error and returns.
  /// </summary>
  private void SpawnSkierModel() {
    string skier = "SkierModel";
    string skierGameObject = "OptionsAvatarSkier";
    var gameObject = GameObject.Find(skier);
    if (gameObject == null) {
      Core.Logger.Error("Could not find skier model", null);
      return;
    }

    SkierModel = Instantiate(gameObject) as GameObject;
    if (SkierModel == null) {
      Core.Logger.Error("Could not instantiate skier '" + skier + "'", null);
      return;
    }

    var skierPosition = AvatarRoot.transform.Find("SkierPosition");
    if (skierPosition == null) {
      Core.Logger.Error("SkierPositions not found", null); 
      return;
    }

    var skierPositionGo = skierPosition.gameObject;
    var skierPos = skierPositionGo;
    this.SkierModel.name = skierGameObject + "Model";
    this.SkierModel.transform.parent = skierPos.transform;
    this.SkierModel.transform.localPosition = Vector3.zero;
    this.SkierModel.transform.localRotation = Quaternion.identity;

    if (this.SkierModel != null) {
      Animation[] anims      = this.SkierModel.GetComponentsInChildren<Animation>();
      // Only the Animation on a child named "Skier" plays "finish_win", at full weight.
      Animation animWin      = anims.Where(anim => anim.
        gameObject.name == "Skier").FirstOrDefault();
      if (animWin != null) {
        animWin.animation["finish_win"].enabled = true;
        animWin.animation["finish_win"].weight = 1f;
        animWin.Play("finish_win");
      }
    }

    MaterialSwitcher[] switchers = SkierModel.GetComponentsInChildren<MaterialSwitcher>();
    if (switchers != null) {
      foreach (MaterialSwitcher i in switchers) {
        XmlGameEdition edition = (XmlGameEdition)TickGuarded<Ads.AppSettings>().edition;
        // Customizer materials are switched on only when the edition allows dress customization
        // and the switcher has a non-null fourth material (index 3).
        if (edition.DressCustomization &&
            i.Materials.Length > 3 && i.Materials[3] != null)
          i.SetMaterialMode(MaterialSwitcher.EMaterial.CUSTOMIZER, true);
      }
    }
  }
  /// <summary>
  /// Works depth-first: s takes layer t, then each child is handled recursively, so the whole
  /// hierarchy ends on layer t.
  /// </summary>
  private void SetLayerRecursive(GameObject s, int t) {
    s.layer = t;
    for (int i = 0; i < s.transform.childCount; i++) {
      this.SetLayerRecursive(s.transform.GetChild(i).gameObject, t) ;
    }
  }
}

}
