/*
 * Pushes the unsynced parts of a non-default profile to the server after a pop. Appearance
 * settings, controls and player location are each queued on a network transfer when their
 * OnlineSaved flag is false. When anything is queued, the callback waits until the transfer child
 * is removed. OnChildRemoved then marks the synced parts saved and runs the callback once.
 */
namespace App {

using System;
using Magic.Game.Common.Online;
using Magic.Game.Common.Profile;

public class OnlineProfileSyncer : App.States.StateMenu {
  /// <summary>
  /// Holds the callback deferred while a transfer runs; it is cleared after being invoked.
  /// </summary>
  protected System.Action PendingCallback;
  protected override void InvokeAfterPop(Action q, bool r = true) {
    if (r) {
      this.GoBack();
    }
    TickGuarded<Startup.SyncManager>().OnAllLoaded();
    XmlProfile xmlProfile = TickGuarded<App.States.ProfileStore>().GetCurrentProfile();
    if (!xmlProfile.IsDefaultProfile) {
      var transfer = TickGuarded<App.Gameplay.StateNetworkTransfer>();
      bool flag = false;
      if (xmlProfile.Settings.OnlineSaved == false) {
        transfer.AddCommand(new H.SettingsEntry(Property.APPEARANCE, xmlProfile.Settings.ToString()));
        flag = true;
      }
      if (xmlProfile.Controls.OnlineSaved == false) {
        transfer.AddCommand(new H.SettingsEntry(Property.CONTROLS, xmlProfile.Controls.ToString()));
        flag = true;
      }
      if (!xmlProfile.Player.OnlineSaved) {
        transfer.AddCommand(new H.LocationEntry(xmlProfile.Player.Location));
        flag = true;
      }
      // Returns without calling q; OnChildRemoved invokes it when the transfer child is removed.
      if (flag) {
        this.PendingCallback = q;
        transfer.IsErrorShown = true;
        this.AddChild(transfer);
        return;
      }
    }
    if (q != null) {
      q ();
    }
  }
  public override void OnChildRemoved(Core.ControlNode ec) {
    App.Gameplay.StateNetworkTransfer transfer = (ec as App.Gameplay.StateNetworkTransfer);
    if (transfer != null) {
      H.LocationEntry locationEntry = transfer.GetChildrenOfType<H.LocationEntry>();
      // Location counts as saved only when the transfer carried a location entry and was not
      // aborted.
      if (locationEntry != null && !transfer.GetIsAborted()) {
        XmlProfile xmlProfile = TickGuarded<App.States.ProfileStore>().GetCurrentProfile();
        xmlProfile.Player.OnlineSaved = true;
      }
      var list = transfer.AddSingletonChild<H.SettingsEntry>();
      if (list.Count > 0) {
        foreach (H.SettingsEntry current in list) {
          XmlProfile xmlProfile2 = TickGuarded<App.States.ProfileStore>().GetCurrentProfile();
          var list2 = current.GetKeys();
          // Each settings entry is matched by its first key against the lowercased property name,
          // so APPEARANCE gives "appearance". That match decides which OnlineSaved flag is set.
          if (list2.Count > 0 && list2[0].Equals(Property.APPEARANCE.ToString().ToLower())) {
            xmlProfile2.Settings.OnlineSaved = true;
          } else if (list2.Count > 0 && list2[0].Equals(Property.CONTROLS.ToString().ToLower())) {
            xmlProfile2.Controls.OnlineSaved = true;
          }
        }
      }
      if (this.PendingCallback != null) {
        this.PendingCallback();
        this.PendingCallback = null;
      }
    }
    base.OnChildRemoved(ec);
  }
}

}
