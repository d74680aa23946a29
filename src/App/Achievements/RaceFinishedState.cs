/*
 * Drives the screen shown after a race ends. RaceMessageHandler, on activation, queues result,
 * ranking and invitation commands on a StateNetworkTransfer child. When that child closes, it
 * copies the rankings, invitation count and duel result into RaceFinishedState and switches to it;
 * an aborted transfer returns to the game menu instead. RaceFinishedState picks a layout variant
 * from the race type, wires its buttons through a per-activation ButtonHandlers object, parks the
 * race camera under "EndCamera", and reveals posts, messages and the result menu from Tick after a
 * delay. Public duels also cycle through world, local and social rankings with a name/social-name
 * crossfade, and OnDeactivate undoes the camera move.
 */
using App;
using App.RaceResults;
using App.Configuration;
using App2;
using Client;
using App.States;
using App.FriendDuels;
using App.Hud;
using Startup;
using Ads;
using H;
using App.Gameplay;
using Core;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Achievements {
public class RaceFinishedState : OnlineProfileSyncer {
    public Button ButtonBack;

    public Button ButtonHome;

    /// <summary>
    /// OnActivate checks this button for null before wiring it, so a layout variant may leave it
    /// out.
    /// </summary>
    [PlatformAttribute(new MagicPlatform[0])]
    public Button ButtonNextDuel;

    [PlatformAttribute(new MagicPlatform[0])]
    public Button ButtonNextFriendDuel;

    [PlatformAttribute(new MagicPlatform[0])]
    public Button ButtonNewFriendDuel;

    [PlatformAttribute(new MagicPlatform[0])]
    public Button ButtonNextReplay;

    public Button ButtonRanking;

    public Button ButtonReplay;

    public Button ButtonSettings;

    public Canvas CanvasDuelResult;

    [PlatformAttribute(new MagicPlatform[0])]
    public Canvas CanvasNextDuelReplay;

    public Canvas CanvasRank;

    public Canvas CanvasRanking;

    public Canvas CanvasRankingRoot;

    public Canvas CanvasRankingSwitch;

    /// <summary>
    /// Set by RaceMessageHandler from an incoming duel request. When the race is not a public duel,
    /// a non-null value makes this a friend duel; OnDeactivate clears it.
    /// </summary>
    public DuelRequest.HT InvitedDuel;

    public Image ImageDuel;

    public Image ImageFb;

    public Image ImageRanking;

    [PlatformAttribute(new MagicPlatform[0])]
    public Label LabelInvitations;

    public Label LabelP1;

    public Label LabelP2;

    public Label LabelRankTitle;

    public Label LabelRankTitleSub;

    public Label LabelWinsP1;

    public Label LabelWinsP2;

    /// <summary>
    /// Filled by RaceMessageHandler before this state opens. In public duels, this and
    /// FriendRanking become ranking groups 0 and 1.
    /// </summary>
    public List<QualifyingEntry.RaceSetupInfo> GlobalRanking;

    public List<QualifyingEntry.RaceSetupInfo> FriendRanking;

    public List<int> RankingIndexes;

    /// <summary>
    /// Clones of CanvasRank that FillRanking creates for every entry after the first. ShowRanking
    /// removes them from their parent before refilling, and Tick crossfades them.
    /// </summary>
    private List<Canvas> rankCanvases = new List<Canvas>();

    private AdMobPluginManager adManager;

    private Transform cameraTransform;

    /// <summary>
    /// Set by RefreshHints and consumed once in Tick, when an ad banner height is known, to push
    /// the content down.
    /// </summary>
    private bool needsContentOffset;

    /// <summary>
    /// Becomes true only after Tick sees no input held. A press carried over from the race
    /// therefore cannot skip the menu delay.
    /// </summary>
    private bool inputReleased;

    private XmlAppEdition edition;

    private string pendingPostText;

    private bool nameFadePaused;

    private RaceRecord opponentRecord;

    private RaceHud hud;

    private bool isFriendDuel;

    private bool isPublicDuel;

    private RaceRecord playerRecord;

    private bool menuBarVisible;

    private string playerName;

    private Transform cameraParent;

    private RaceManager raceManager;

    /// <summary>
    /// Seconds Tick counts down before UpdateMenu runs. It starts at 5 for the first activation,
    /// and OnDeactivate sets it to 8 for later ones.
    /// </summary>
    private float menuDelay = 5f;

    /// <summary>
    /// A negative value turns the name crossfade off, which the world and local rankings use. Zero
    /// starts it, which the social ranking uses.
    /// </summary>
    private float nameFadeTimer;

    /// <summary>
    /// Index 0 holds the world ranking and 1 the friend ranking. Index 2, the social ranking,
    /// exists only when OnActivate's Facebook conditions hold.
    /// </summary>
    private List<RankingGroup> rankingGroups;

    private int rankingIndex;

    private string sentMessage;

    private bool nameFadeIn;

    private const float NameFadeDuration = 0.5f;

    private const float NameSwapInterval = 3f;

    private const int SocialRankingIndex = 2;

    private const int WorldRankingIndex = 0;

    private const int LocalRankingIndex = 1;

    /// <summary>
    /// Lazily cached delegate for IsPopup, so IsPopupOpen does not allocate a new predicate on
    /// every call.
    /// </summary>
    private static Predicate<ControlNode> popupFilter;

    /// <summary>
    /// After a child state is pushed, swap Home for Back so the visible button leads out of the
    /// child.
    /// </summary>
    protected override void ReplaceState(SceneState q) {
        base.ReplaceState(q);
        if (this.CurrentState() != null) {
            this.ButtonHome.IsVisible = false;
            this.ButtonBack.IsVisible = true;
        }
    }

    /// <summary>
    /// When GoBack returns true, restore the content canvas (unless CreateScriptProxy is true) and
    /// the Home button. Otherwise, close the result without a replay once the pop completes.
    /// </summary>
    protected override void OnOpened() {
        if (this.GoBack()) {
            if (this.CanvasContent != null && !SceneState.TickGuarded<RaceManager>().CreateScriptProxy()) {
                this.CanvasContent.IsVisible = true;
            }
            this.ButtonHome.IsVisible = true;
            this.ButtonBack.IsVisible = false;
            return;
        }
        this.InvokeAfterPop(new Action(this.CloseWithoutReplay), true);
    }

    protected override void RefreshHints() {
        base.RefreshHints();
        this.needsContentOffset = true;
    }

    /// <summary>
    /// Runs when the social ranking fetch closes. Every positive rank is renumbered to its 1-based
    /// position, and the player's row is located by name. The list is then cut to 7 rows when
    /// adManager.aH() is true, else 9. If the player sat past the cut, their row replaces the last
    /// kept row. Example: 12 friends, player at index 10, limit 9 keeps rows 0–8, row 8 becomes the
    /// player, and FindIndex returns 8.
    /// </summary>
    public override void OnChildRemoved(ControlNode q) {
        base.OnChildRemoved(q);
        if (q is FacebookRankingHandler) {
            FacebookRankingHandler r = q as FacebookRankingHandler;
            if (r.RankedFriends != null) {
                int i = 0;
                for (int j = 0; j < r.RankedFriends.Count; j++) {
                    if (r.RankedFriends[j].ajQ > 0) {
                        r.RankedFriends[j].ajQ = j + 1;
                    }
                    if (r.RankedFriends[j].ajP.Equals(this.playerName)) {
                        i = j;
                    }
                }
                int num = (this.adManager.aH() ? 7 : 9);
                if (r.RankedFriends.Count > num) {
                    QualifyingEntry.RaceSetupInfo value = r.RankedFriends[i];
                    r.RankedFriends = r.RankedFriends.GetRange(0, num);
                    if (i >= num) {
                        r.RankedFriends[r.RankedFriends.Count - 1] = value;
                    }
                    i = r.RankedFriends.FindIndex(new Predicate<QualifyingEntry.RaceSetupInfo>(this.IsPlayerEntry));
                }
                // Writes into the third ranking group, which OnActivate adds only when the social
                // conditions hold.
                this.rankingGroups[2].Entries = r.RankedFriends;
                this.rankingGroups[2].SelectedIndex = i;
            }
            // Show the social ranking when the handler reports a connection; otherwise fall back
            // to the world ranking.
            if (r.IsConnected()) {
                this.ShowRanking(2);
                return;
            }
            this.ShowRanking(0);
        }
    }

    /// <summary>
    /// Reverses OnActivate: the menu bar is told of the change, timers are cleared, and the camera
    /// returns to its saved parent with an identity local transform.
    /// </summary>
    public override void OnDeactivate() {
        SceneState.TickGuarded<MenuBarManager>().RequestStateChange(this);
        Timers.A();
        this.InvitedDuel = null;
        base.OnDeactivate();
        // Later activations wait 8 seconds instead of the initial 5.
        this.menuDelay = 8f;
        this.inputReleased = false;
        this.rankCanvases.Clear();
        this.needsContentOffset = false;
        SceneState.TickGuarded<AdMobPluginManager>().D(false);
        if (this.cameraTransform != null && this.cameraParent != null) {
            this.cameraTransform.parent = this.cameraParent;
            this.cameraTransform.localPosition = Vector3.zero;
            this.cameraTransform.localRotation = Quaternion.identity;
            this.cameraTransform.localScale = Vector3.one;
        }
        this.cameraTransform = null;
        this.cameraParent = null;
    }

    /// <summary>
    /// ButtonHandlers keeps owner and race for the button callbacks and for the opponent search
    /// below.
    /// </summary>
    public override void OnActivate() {
        ButtonHandlers value = new ButtonHandlers();
        value.owner = this;
        base.OnActivate();
        this.IgnoreEscapeEvents = true;
        this.adManager = SceneState.TickGuarded<AdMobPluginManager>();
        value.race = SceneState.TickGuarded<RaceManager>();
        this.edition = SceneState.TickGuarded<AppSettings>().edition;
        SceneState.TickGuarded<MenuBarManager>().ChangeToState(this);
        this.raceManager = value.race;
        this.hud = SceneState.TickGuarded<RaceHud>();
        this.isPublicDuel = value.race.GetNextSibling() == RaceType.DUEL_PUBLIC;
        // A friend duel needs an invitation and must not be a public duel.
        this.isFriendDuel = !this.isPublicDuel && this.InvitedDuel != null;
        // The session is flagged as a duel for both public and friend duels.
        value.race.raceSession.alA = this.isPublicDuel || this.isFriendDuel;
        if (this.InvitedDuel != null) {
            value.race.raceSession.ala = this.InvitedDuel.alw;
            SceneState.TickGuarded<FriendDuelMenu>().SetChallengeResponse(value.race.raceSession.ala);
        }
        this.PreUpdate<RaceHud>().SetState(RaceHud.HudState.FINISHED);
        bool flag = SceneState.TickGuarded<RaceManager>().GetNextSibling() == RaceType.DUEL_PUBLIC;
        int num = 0;
        string key;
        // The variant key is one of "replay", "public", "privatenext" or "privatenew". Example: a
        // private race, not flagged aLz, with 3 pending challenges gets "private" + "next" =
        // "privatenext". A public duel always gets "public".
        if (!this.isPublicDuel && this.raceManager.raceSession.aLz)
        {
            key = "replay";
        }
        else
        {
            key = (flag ? "public" : "private");
            if (!this.isPublicDuel)
            {
                num = SceneState.TickGuarded<FriendDuelMenu>().OnAllLoaded();
                key += ((num > 0) ? "next" : "new");
            }
        }
        // Loads the "StateGameRaceFinishedDuel" layout variant for that key. The optional buttons
        // come from this layout, which is why they are null-checked below.
        this.ChangeActiveSubstate((GuiLayout)GuiReader.A(this, "StateGameRaceFinishedDuel", new List<string>(1) { key }));
        this.SetupMenu();
        if (this.LabelInvitations != null)
        {
            // num stays 0 for public and replay races. Counts above 99 show as "99+".
            this.LabelInvitations.A(string.Concat(string.Empty, (num <= 99) ? num.ToString() : "99+"));
        }
        if (this.ButtonNextDuel != null)
        {
            this.ButtonNextDuel.aQm = value.OnNextDuel;
        }
        if (this.ButtonNextFriendDuel != null)
        {
            this.ButtonNextFriendDuel.aQm = value.OnNextFriendDuel;
        }
        if (this.ButtonNewFriendDuel != null)
        {
            this.ButtonNewFriendDuel.aQm = value.OnNewFriendDuel;
        }
        if (this.ButtonNextReplay != null)
        {
            // The replay canvas is enabled only when FriendDuelMenu reports replays. This code
            // expects the canvas to exist whenever the replay button does.
            this.CanvasNextDuelReplay.SetEnabledSelf(SceneState.TickGuarded<FriendDuelMenu>().HasReplays());
            this.ButtonNextReplay.aQm = value.OnNextReplay;
        }
        this.ButtonReplay.aQm = value.OnReplay;
        this.ButtonBack.aQm = value.OnBack;
        this.ButtonRanking.aQm = value.OnRanking;
        this.ButtonSettings.aQm = value.OnSettings;
        this.ButtonHome.aQm = value.OnHome;
        // The result opens with Home showing and the duel result, ranking and menu bar hidden.
        // Tick and UpdateMenu reveal them later.
        this.ButtonBack.IsVisible = false;
        this.ButtonHome.IsVisible = true;
        this.CanvasDuelResult.IsVisible = false;
        this.CanvasRankingRoot.IsVisible = false;
        if (!this.isPublicDuel) {
            this.ButtonRanking.IsVisible = false;
        }
        this.CanvasMenuBar.IsVisible = false;
        this.menuBarVisible = false;
        // FindPlayerIndex and IsPlayerEntry use this name to locate the player's row in a ranking.
        this.playerName = value.race.GetWorld().ng.GetRaceData().Track.aob;
        this.nameFadeTimer = -1f;
        // If an "EndCamera" object exists, freeze the world, pause the camera's target following,
        // and reparent the camera onto it at zero local offset. The original parent is saved so
        // OnDeactivate can restore it.
        GameObject gameObject = GameObject.Find("EndCamera");
        if (gameObject != null) {
            value.race.GetWorld().Freeze();
            value.race.GetWorld().nh.GetComponent<TargetCameraBase>().Pause = true;
            this.cameraTransform = value.race.GetWorld().nh.transform;
            this.cameraParent = this.cameraTransform.parent;
            this.cameraTransform.parent = gameObject.transform;
            this.cameraTransform.localPosition = Vector3.zero;
            this.cameraTransform.localRotation = Quaternion.identity;
            this.cameraTransform.localScale = Vector3.one;
        }
        this.CanvasContent.IsVisible = false;
        SceneState.TickGuarded<AdManager>().SendDigaData();
        // When CreateScriptProxy is true, race records and rankings are skipped. UpdateMenu then
        // only shows the menu bar.
        if (value.race.CreateScriptProxy()) {
            return;
        }
        this.playerRecord = value.race.GetWorld().ni.GetRaceData();
        // The opponent is the first biker that is not the player's controller ni. If none is
        // found, opponentRecord is left unchanged.
        BikerController opponent = value.race.GetWorld().Bikers.FirstOrDefault<BikerController>(value.IsOpponentRace);
        if (opponent != null) {
            this.opponentRecord = opponent.GetRaceData();
        }
        if (this.isPublicDuel) {
            this.rankingGroups = new List<RankingGroup>();
            this.rankingGroups.Add(new RankingGroup(this.GlobalRanking, this.FindPlayerIndex(this.GlobalRanking)));
            this.rankingGroups.Add(new RankingGroup(this.FriendRanking, this.FindPlayerIndex(this.FriendRanking)));
            Magic.Game.Common.Profile.XmlProfile xmlProfile = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile();
            // An empty RankingGroup (null entries) makes ShowRanking fetch the social ranking the
            // first time index 2 is shown.
            if (this.edition.IsFacebookEnabled() && xmlProfile.Player.SocialNetworkType == 2 && !string.IsNullOrEmpty(xmlProfile.Player.SocialId)) {
                this.rankingGroups.Add(new RankingGroup());
            }
            this.ShowRanking(0);
            this.LabelRankTitle.A(StringTable.Translate("Duel"));
            this.LabelRankTitleSub.A(StringTable.Translate(value.race.TrackId));
        }
        // Non-friend races get the "sent" message. Friend duels where ala is true (the P1-win case
        // in ShowDuelResult) get a post offer instead.
        this.sentMessage = (this.isFriendDuel ? null : StringTable.Translate("StateGameRaceFinishedDuel.Sent"));
        this.pendingPostText = ((this.isFriendDuel && this.raceManager.raceSession.ala) ? StringTable.Translate("StateGameRaceFinishedDuel.PostFriendDuel") : null);
    }

    public override void HandleTypedEvent(ref bool q) {
        // While GetChildrenOfType is true, the event is consumed by cancelling the transition
        // rather than passed to the base class.
        if (this.GetChildrenOfType()) {
            this.SetTransitioning(false);
        }
        else {
            base.HandleTypedEvent(ref q);
        }
    }

    /// <summary>
    /// With no matching child, this acts only while the menu bar is visible: it marks the event
    /// handled and runs the same path as the Back button.
    /// </summary>
    public override void OnChildRemoved(ref bool q) {
        if (this.GetChildrenOfType()) {
            this.SetTransitioning(false);
        }
        else {
            if (!this.CanvasMenuBar.IsVisible) {
                return;
            }
            q = true;
            this.OnOpened();
        }
    }

    public override void Tick() {
        base.Tick();
        // Applied once, and only when ads report a positive height aXc. The content is shifted
        // down by that many units.
        if (this.needsContentOffset && this.adManager != null && this.adManager.aH() && this.GetNextSibling() != null && this.adManager.aXc > 0) {
            this.CanvasContent.SetY(this.CanvasContent.GetBounds().y + (float)this.adManager.aXc);
            this.needsContentOffset = false;
        }
        // A press seen after input was released ends the delay at once and starts the transition
        // from RunPostUpdate.
        if (!KeyBindings.b()) {
            this.inputReleased = true;
        }
        else if (this.inputReleased && this.menuDelay > 0) {
            this.menuDelay = 0f;
            this.SetTransitioning(this.RunPostUpdate());
        }
        // UpdateMenu runs on every tick once the delay has expired.
        if (this.menuDelay > 0) {
            this.menuDelay -= Time.deltaTime;
        }
        else {
            this.UpdateMenu();
        }
        // Every 3 seconds the timer restarts, and the direction flips based on whether LabelName
        // is fully opaque. An opaque name fades the social name in. ShowRanking pauses the first
        // cycle, so names hold for 3 seconds before fading starts.
        if (this.nameFadeTimer >= 0) {
            this.nameFadeTimer += Time.deltaTime;
            if (this.nameFadeTimer >= 3f) {
                this.nameFadePaused = false;
                this.nameFadeTimer = 0f;
                this.nameFadeIn = (this.CanvasRank.GetControlById<Label>("LabelName").h().a == 1f);
            }
            if (!this.nameFadePaused) {
                foreach(Canvas canvas in this.rankCanvases)
                this.UpdateNameFade(canvas);
                this.UpdateNameFade(this.CanvasRank);
            }
        }
        else {
            this.nameFadeIn = true;
        }
        // Only without a child state: the HUD panels follow the opposite of the menu bar's
        // visibility, updated when that visibility changes.
        if (this.CurrentState() == null && this.CanvasMenuBar != null && this.menuBarVisible != this.CanvasMenuBar.IsVisible) {
            this.menuBarVisible = this.CanvasMenuBar.IsVisible;
            this.hud.SetPanelsActive(!this.menuBarVisible);
        }
    }

    /// <summary>
    /// Hides the content first. Only the Settings button opens a child state, and ReplaceState then
    /// swaps Home for Back.
    /// </summary>
    protected virtual void HandleButtonClick(Button q) {
        if (this.CanvasContent != null) {
            this.CanvasContent.IsVisible = false;
        }
        if (q == this.ButtonSettings) {
            this.ReplaceState(SceneState.TickGuarded<OptionsMenu>());
        }
    }

    /// <summary>
    /// Passes the current race type and the flag to ModeGameArgs and opens the game menu. Resources
    /// are released unless a loading screen is active. RaceMessageHandler repeats this with false
    /// when a transfer fails.
    /// </summary>
    protected void ShowGameMenu(bool q) {
        SceneState.TickGuarded<ModeGameArgs>().Ef = SceneState.TickGuarded<RaceManager>().GetNextSibling();
        SceneState.TickGuarded<ModeGameArgs>().EF = q;
        SceneState.TickGuarded<ModeGameMenu>().ChangeToState(SceneState.TickGuarded<ModeGameArgs>());
        if (!SceneState.TickGuarded<App.States.LoadingScreen>().IsActive()) {
            SceneState.TickGuarded<CleanupScreen>().ReleaseResources();
        }
    }

    protected void OpenResultPopup() {
        this.GoBack();
        this.EnsureRoot<RaceRouter>();
    }

    /// <summary>
    /// A MessageState or FacebookPostHandler child, or a visible duel result, makes UpdateMenu
    /// wait.
    /// </summary>
    protected virtual bool IsPopupOpen() {
        if (popupFilter == null) {
            popupFilter = IsPopup;
        }
        return ((Core.ControlNode)this).OnChildRemoved(popupFilter) != null || this.CanvasDuelResult.IsVisible;
    }

    protected virtual void ShowMessage(string q) {
        this.PreUpdate<MessageState>().Text.A(q);
    }

    /// <summary>
    /// Public duels never show anything here. The post text is cleared before use, so it is offered
    /// at most once. Without Facebook it is dropped and the sent message is tried instead. A true
    /// result means something opened, and UpdateMenu stops for this tick.
    /// </summary>
    protected virtual bool TryShowPendingPost() {
        RaceManager race = SceneState.TickGuarded<RaceManager>();
        if (race.GetNextSibling() == RaceType.DUEL_PUBLIC) {
            return false;
        }
        if (!string.IsNullOrEmpty(this.pendingPostText)) {
            string postText = this.pendingPostText;
            this.pendingPostText = null;
            bool flag = this.edition.IsFacebookEnabled() && SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.SocialNetworkType == 2;
            if (flag) {
                FacebookPostHandler postHandler = SceneState.TickGuarded<FacebookPostHandler>();
                // Time gap for the post: opponent total minus player total. Example: 61.5 − 60.25
                // is written as "1.25".
                float d = this.opponentRecord.GetCheckpointTotal() - this.playerRecord.GetCheckpointTotal();
                postHandler.StartMessage = StringTable.Translate("StateGameRaceFinishedDuel.ConfirmFbPost");
                postHandler.MessageTemplate = postText;
                postHandler.MessageTemplate = postHandler.MessageTemplate.Replace("%p%", race.raceSession.alq.ajP);
                postHandler.MessageTemplate = postHandler.MessageTemplate.Replace("%t%", d.ToString("0.00"));
                this.PreUpdate<FacebookPostHandler>();
                return true;
            }
        }
        if (!string.IsNullOrEmpty(this.sentMessage)) {
            // The "sent" message is shown once, with %p% replaced by the alq entry's ajP.
            this.sentMessage = this.sentMessage.Replace("%p%", this.raceManager.raceSession.alq.ajP);
            this.ShowMessage(this.sentMessage);
            this.sentMessage = null;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first index whose ajP equals the player name. It returns -1 for a null list or
    /// when there is no match.
    /// </summary>
    private int FindPlayerIndex(List<QualifyingEntry.RaceSetupInfo> q) {
        int result = -1;
        for (int i = 0; q != null && i < q.Count; i++) {
            if (q[i].ajP == this.playerName) {
                result = i;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Called by a 5-second timer in ShowDuelResult to swap the duel result for the ranking.
    /// </summary>
    private void ShowRankingRoot() {
        this.CanvasDuelResult.IsVisible = false;
        this.CanvasRankingRoot.IsVisible = true;
    }

    /// <summary>
    /// The social name's alpha is timer/0.5 clamped to 0–1 when fading in, or one minus that when
    /// fading out. LabelName gets the complement, so the two always sum to 1. Example: timer 0.2
    /// while fading in gives the social name 0.4 and the name 0.6.
    /// </summary>
    private void UpdateNameFade(Canvas q) {
        Label controlById = q.GetControlById<Label>("LabelSocialname");
        Label controlById2 = q.GetControlById<Label>("LabelName");
        if (controlById != null && controlById2 != null) {
            Color color = controlById.h();
            color.a = Mathf.Clamp01((!this.nameFadeIn) ? (1f - this.nameFadeTimer / 0.5f) : (this.nameFadeTimer / 0.5f));
            controlById.A(color);
            controlById.IsVisible = true;
            Color color2 = controlById2.h();
            color2.a = 1f - color.a;
            controlById2.A(color2);
        }
    }

    /// <summary>
    /// CanvasRank itself is row 0. Rows 1..count−1 are clones stacked by adding CanvasRank's height
    /// to a running top. Example: top 100 and height 40 place clones at 140, 180 and so on. If
    /// either value is null, the tops become null. A null group or null entries changes nothing.
    /// </summary>
    private void FillRanking(RankingGroup q) {
        if (q == null || q.Entries == null) {
            return;
        }
        this.rankCanvases.Clear();
        int count = q.Entries.Count;
        this.CanvasRank.IsVisible = (count > 0);
        float? num = this.CanvasRank.GetTopValue();
        for (int i = 1; i < count; i++) {
            Canvas canvas = this.CanvasRank.Clone(true) as Canvas;
            if (canvas != null) {
                float? nullable = num;
                float? nullable2 = this.CanvasRank.GetHeightValue();
                num = ((nullable != null && nullable2 != null) ? new float?(nullable.GetValueOrDefault() + nullable2.GetValueOrDefault()) : null);
                canvas.SetTopValue(num);
                canvas.SetEnabledSelf(i < count);
                if (canvas.IsEnabled()) {
                    this.FillRankEntry(canvas, q.Entries[i], q.SelectedIndex == i);
                }
                this.CanvasRank.GetParent().AddChild(canvas);
                this.rankCanvases.Add(canvas);
            }
        }
        // Row 0 is filled last, on the template itself, after all clones were copied from it.
        if (count > 0) {
            this.FillRankEntry(this.CanvasRank, q.Entries[0], q.SelectedIndex == 0);
        }
    }

    /// <summary>
    /// s selects the highlighted background for the player's row. Non-positive ranks show "--", and
    /// non-positive results show "0".
    /// </summary>
    private void FillRankEntry(Control q, QualifyingEntry.RaceSetupInfo r, bool s) {
        Image controlById = q.GetControlById<Image>("ImageBg");
        Image controlById2 = q.GetControlById<Image>("ImageBgHl");
        if (controlById != null && controlById2 != null) {
            controlById.IsVisible = !s;
            controlById2.IsVisible = s;
        }
        Label controlById3 = q.GetControlById<Label>("LabelRank");
        if (controlById3 != null) {
            if (r.ajQ > 0) {
                controlById3.A(r.ajQ.ToString());
            }
            else {
                controlById3.A("--");
            }
        }
        Image controlById4 = q.GetControlById<Image>("ImageFlag");
        if (controlById4 != null) {
            controlById4.A(this.GetFlagTexture(r));
        }
        // The name is reset to opaque and the social name is hidden, so the crossfade in Tick
        // always starts from the name.
        controlById3 = q.GetControlById<Label>("LabelName");
        if (controlById3 != null) {
            Color color = controlById3.h();
            color.a = 1f;
            controlById3.A(color);
            controlById3.A(StringTable.TranslateOrDefault(r.ajP, r.ajP));
        }
        controlById3 = q.GetControlById<Label>("LabelSocialname");
        if (controlById3 != null) {
            controlById3.A(r.ajq);
            controlById3.IsVisible = false;
        }
        controlById3 = q.GetControlById<Label>("LabelPercent");
        // A negative ajp leaves the percent label untouched.
        if (controlById3 != null && r.ajp >= 0f) {
            controlById3.A(r.ajp + "%");
        }
        controlById3 = q.GetControlById<Label>("LabelResult");
        if (controlById3 != null) {
            if (r.ajS > 0) {
                controlById3.A(r.ajS.ToString());
            }
            else {
                controlById3.A("0");
            }
        }
    }

    /// <summary>
    /// Tournaments use the start position as their id. Other races look up the activation entry
    /// matching track, weather and mode, and return an empty string when there is none.
    /// </summary>
    private string GetTrackIdText() {
        TrackMatcher trackMatcher = new TrackMatcher();
        trackMatcher.race = SceneState.TickGuarded<RaceManager>();
        if (trackMatcher.race.GetNextSibling() == RaceType.TOURNAMENT) {
            return trackMatcher.race.StartPosition.ToString();
        }
        XmlTrackActivatorEntry xmlTrackActivatorEntry = SceneState.TickGuarded<UserConfigStore>().aE().TrackActivation.GetDecoded().Tracks.FirstOrDefault(trackMatcher.MatchesTrack);
        return (xmlTrackActivatorEntry == null) ? string.Empty : xmlTrackActivatorEntry.Id.ToString();
    }

    /// <summary>
    /// In the local ranking (index 1), every row reuses the ranking image's current texture. Other
    /// rankings resolve a flag from the entry's edition and location, falling back to FlagINT.
    /// </summary>
    private Texture2D GetFlagTexture(QualifyingEntry.RaceSetupInfo q) {
        if (this.rankingIndex == 1) {
            return this.ImageRanking.f();
        }
        XmlAppEdition edition = AppConfigLoader.GetSection<XmlAppSectionEditions>().GetEdition(q.ajN);
        int location = q.ajo;
        if (edition != null) {
            return this.GetEditionFlag(edition, location);
        }
        return ResourceLoader.A(this, "Gui/Textures/FlagINT.png") as Texture2D;
    }

    /// <summary>
    /// Editions with locations take the location's flag; others take the edition's own flag. A code
    /// X loads "Gui/Textures/FlagX.png", and an empty code loads FlagINT.
    /// </summary>
    private Texture2D GetEditionFlag(XmlAppEdition q, int r) {
        string text = string.Empty;
        if (q != null) {
            if (q.Locations.Length > 0) {
                text = q.GetLocationFlag(r);
            }
            else {
                text = q.Flag;
            }
        }
        return ResourceLoader.A(this, "Gui/Textures/Flag" + ((text.Length > 0) ? text : "INT") + ".png") as Texture2D;
    }

    /// <summary>
    /// With true, the replay start menu opens with the player's race data and the ghost manager's
    /// LeaderRank.
    /// </summary>
    private void CloseResult(bool q) {
        this.GoBack();
        if (q) {
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            RaceReplayStartMenu replayMenu = SceneState.TickGuarded<RaceReplayStartMenu>();
            replayMenu.SelectedTrack = race.GetWorld().ni.GetRaceData();
            replayMenu.RaceSetup = race.ghostManager.LeaderRank;
            this.EnsureRoot<RaceReplayStartMenu>();
            return;
        }
        if (this.ButtonHome != null) {
            this.ButtonHome.IsLayoutSuspended();
        }
    }

    /// <summary>
    /// Hides the HUD and, for either kind of duel, shows the duel result before revealing the menu
    /// bar.
    /// </summary>
    private void ShowResultMenu() {
        SceneState.TickGuarded<RaceHud>().HideAllHudObjects();
        if (this.isPublicDuel || this.isFriendDuel) {
            this.ShowDuelResult();
        }
        this.CanvasMenuBar.IsVisible = true;
    }

    private void ShowDuelResult() {
        RaceManager race = SceneState.TickGuarded<RaceManager>();
        this.CanvasDuelResult.IsVisible = true;
        this.CanvasContent.IsVisible = true;
        this.CanvasRankingRoot.IsVisible = false;
        // The background and the +1 on a win count both follow ala: true is treated as a P1 win.
        this.ImageDuel.A(ResourceLoader.A(this, "Gui/Textures/BackgroundDuel" + (this.raceManager.raceSession.ala ? "P1Wins.png" : "P2Wins.png")) as Texture2D);
        this.LabelP1.A(race.raceSession.alR.ajP);
        this.LabelP2.A(race.raceSession.alq.ajP);
        // Invited friend duels use the session's alQ/alp counts; other races use the two entries'
        // ajS. Example: ala true, alQ 2, alp 1 shows "3" and "1".
        if (race.GetNextSibling() == RaceType.DUEL_FRIEND && this.InvitedDuel != null) {
            DuelStatus status = race.raceSession;
            if (this.raceManager.raceSession.ala) {
                this.LabelWinsP1.A(string.Empty + (status.alQ + 1));
                this.LabelWinsP2.A(string.Empty + status.alp);
            }
            else {
                this.LabelWinsP1.A(string.Empty + status.alQ);
                this.LabelWinsP2.A(string.Empty + (status.alp + 1));
            }
        }
        else if (this.raceManager.raceSession.ala) {
            this.LabelWinsP1.A((race.raceSession.alR.ajS + 1).ToString());
            this.LabelWinsP2.A(race.raceSession.alq.ajS.ToString());
        }
        else {
            this.LabelWinsP1.A(race.raceSession.alR.ajS.ToString());
            this.LabelWinsP2.A((race.raceSession.alq.ajS + 1).ToString());
        }
        // Public duels switch from the duel result to the ranking after 5 seconds.
        if (this.isPublicDuel) {
            Timers.A(this.ShowRankingRoot, 5.0);
        }
    }

    /// <summary>
    /// −1 cycles the index. With three groups it goes 0→1→2→0; with two, 0→1→0.
    /// </summary>
    private void ShowRanking(int q = -1) {
        if (q < 0) {
            this.rankingIndex = (this.rankingIndex + 1) % this.rankingGroups.Count;
        }
        else {
            this.rankingIndex = q;
        }
        // A social group not yet fetched opens FacebookRankingHandler and returns. When that
        // handler closes, OnChildRemoved fills the group and calls ShowRanking(2) again.
        if (this.rankingIndex == 2 && this.rankingGroups.Count >= 2 && this.rankingGroups[2].Entries == null) {
            this.PreUpdate<FacebookRankingHandler>();
            return;
        }
        switch (this.rankingIndex) {
            case 0: {
                this.ImageRanking.A(ResourceLoader.A(this, "Gui/Textures/FlagINT.png") as Texture2D);
                this.ImageRanking.IsVisible = true;
                this.ImageFb.IsVisible = false;
                this.nameFadeTimer = -1f;
                break;
            }
            case 1: {
                int location = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.Location;
                this.ImageRanking.A(this.GetEditionFlag(SceneState.TickGuarded<AppSettings>().edition, location));
                this.ImageRanking.IsVisible = true;
                this.ImageFb.IsVisible = false;
                this.nameFadeTimer = -1f;
                break;
            }
            case 2: {
                this.ImageFb.IsVisible = true;
                this.ImageRanking.IsVisible = false;
                this.nameFadeTimer = 0f;
                this.nameFadePaused = true;
                break;
            }
        }
        // Old clones leave the layout before FillRanking builds new ones. FillRanking clears the
        // list itself.
        foreach(Canvas canvas in this.rankCanvases)
        {
            canvas.RemoveFromParent();
        }
        this.FillRanking(this.rankingGroups[this.rankingIndex]);
        if (!this.GetNextSibling().NeedsRelayout()) {
            this.CanvasRanking.RefreshLayout();
        }
    }

    /// <summary>
    /// Splits seconds into whole minutes and the remainder. Example: 125.5 gives "2:05.500".
    /// </summary>
    private string FormatTime(float q) {
        int num = (int)(q / 60f);
        q -= (float)(num * 60);
        return num + ":" + q.ToString("00.000");
    }

    /// <summary>
    /// Runs only after the delay, in a fixed order: wait while content or a child state is showing,
    /// start the ad once, wait for popups, handle the script-proxy case, show one pending post or
    /// message per pass, and finally open the result menu once.
    /// </summary>
    private void UpdateMenu() {
        if (this.CanvasContent.IsVisible || this.CurrentState() != null) {
            return;
        }
        // ai() false means the ad has not started; it is started here once.
        if (!this.adManager.ai()) {
            this.adManager.D(true);
            this.adManager.aJ();
        }
        if (this.IsPopupOpen()) {
            return;
        }
        if (SceneState.TickGuarded<RaceManager>().CreateScriptProxy()) {
            this.CanvasMenuBar.IsVisible = true;
            return;
        }
        if (!this.TryShowPendingPost()) {
            if (!this.CanvasMenuBar.IsVisible) {
                this.ShowResultMenu();
            }
        }
    }

    private void CloseWithoutReplay() {
        this.CloseResult(false);
    }

    /// <summary>
    /// Used to re-find the player after the social ranking is trimmed.
    /// </summary>
    private bool IsPlayerEntry(QualifyingEntry.RaceSetupInfo q) {
        return q.ajP.Equals(this.playerName);
    }

    private static bool IsPopup(ControlNode q) {
        return q is MessageState || q is FacebookPostHandler;
    }

    /// <summary>
    /// The parameterless constructor leaves entries null and the selection at −1. ShowRanking reads
    /// null entries as "not fetched yet".
    /// </summary>
    private class RankingGroup {
        public List<QualifyingEntry.RaceSetupInfo> Entries;
        public int SelectedIndex;

        public RankingGroup() {
            this.Entries = null;
            this.SelectedIndex = -1;
        }

        public RankingGroup(List<QualifyingEntry.RaceSetupInfo> q, int r) {
            this.Entries = q;
            this.SelectedIndex = r;
        }
    }

    /// <summary>
    /// A fresh instance per activation holds the state and race manager that the callbacks and the
    /// opponent search need. All four duel and replay buttons open the game menu with true; Home
    /// uses false.
    /// </summary>
    private sealed class ButtonHandlers {
        internal RaceManager race;
        internal RaceFinishedState owner;

        internal void OnNextDuel(Button q) {
            this.owner.ShowGameMenu(true);
        }

        internal void OnNextFriendDuel(Button q) {
            this.owner.ShowGameMenu(true);
        }

        internal void OnNewFriendDuel(Button q) {
            this.owner.ShowGameMenu(true);
        }

        internal void OnNextReplay(Button q) {
            this.owner.ShowGameMenu(true);
        }

        internal void OnReplay(Button q) {
            this.owner.InvokeAfterPop(new Action(this.OpenRaceData), true);
        }

        internal void OnBack(Button q) {
            this.owner.OnOpened();
        }

        internal void OnRanking(Button q) {
            this.owner.ShowRanking(-1);
        }

        internal void OnSettings(Button q) {
            Button button = q;
            // Settings is handled through ToggleAnimator.A, which receives the click as an action
            // that calls HandleButtonClick.
            this.owner.ToggleAnimator.A(this.owner, new Action(() => {
                this.owner.HandleButtonClick(button);
            }));
        }

        internal void OnHome(Button q) {
            this.owner.ShowGameMenu(false);
        }

        /// <summary>
        /// Excludes the player's own controller ni.
        /// </summary>
        internal bool IsOpponentRace(BikerController q) {
            return q != this.race.GetWorld().ni;
        }

        internal void OpenRaceData() {
            this.owner.CloseResult(true);
        }
    }

    private sealed class TrackMatcher {
        internal RaceManager race;

        /// <summary>
        /// An entry matches only when track, weather and race class all equal the current race's
        /// values.
        /// </summary>
        internal bool MatchesTrack(XmlTrackActivatorEntry q) {
            return q.TrackId == this.race.Position && q.WeatherId == (int)this.race.Weather && q.RaceClass == (int)this.race.RaceGameMode;
        }
    }
}
/// <summary>
/// Sends race results and waits for the server reply before the result screen opens.
/// </summary>
public class RaceMessageHandler : SceneState {
    public override void OnChildRemoved(ControlNode q) {
        base.OnChildRemoved(q);
        StateNetworkTransfer transfer = q as StateNetworkTransfer;
        // A failed or cancelled transfer returns to the game menu. A successful transfer
        // applies the rankings, invitations and duel result.
        if (transfer != null && !transfer.GetIsAborted()) {
            RaceFinishedState finishedState = SceneState.TickGuarded<RaceFinishedState>();
            // The reply's two lists become the world and friend rankings. The friend list is also
            // passed to PublicDuelState.
            Hm ranking = transfer.GetChildrenOfType<Hm>();
            if (ranking != null) {
                finishedState.GlobalRanking = ranking.alc;
                finishedState.FriendRanking = ranking.alD;
                SceneState.TickGuarded<PublicDuelState>().OnChildRemoved(ranking.alD);
            }
            RaceStartedEvent raceStarted = transfer.GetChildrenOfType<RaceStartedEvent>();
            // Notifies only when the count exceeds the stored one, then stores it, so the same
            // count is not announced twice. %c% receives the count.
            if (raceStarted != null && raceStarted.alt > SceneState.TickGuarded<FriendDuelMenu>().PendingChallengeCount) {
                SceneState.TickGuarded<FriendDuelMenu>().PendingChallengeCount = raceStarted.alt;
                StateNotificationPopup.NotificationItem notification = new StateNotificationPopup.NotificationItem();
                notification.Title = StringTable.Translate("StateNotificationPopup.LabelTitle.DuelInvitation");
                notification.Description = StringTable.Translate("StateNotificationPopup.TextDesc.DuelInvitation");
                notification.Description = notification.Description.Replace("%c%", raceStarted.alt.ToString());
                notification.IconPath = StringTable.Translate("StateNotificationPopup.IconPath.DuelInvitation");
                SceneState.TickGuarded<StateNotificationPopup>().Enqueue(notification);
            }
            // The duel-result reply is checked before the duel-request reply. When both are
            // present, InvitedDuel is not set.
            HS duelResult = transfer.GetChildrenOfType<HS>();
            if (duelResult != null) {
                SceneState.TickGuarded<RaceManager>().raceSession.ala = duelResult.alU;
                this.ChangeToState(SceneState.TickGuarded<RaceFinishedState>());
                return;
            }
            DuelRequest duelRequest = transfer.GetChildrenOfType<DuelRequest>();
            if (duelRequest != null) {
                SceneState.TickGuarded<RaceFinishedState>().InvitedDuel = duelRequest.alu;
                this.ChangeToState(SceneState.TickGuarded<RaceFinishedState>());
                return;
            }
            this.ChangeToState(SceneState.TickGuarded<RaceFinishedState>());
            return;
        }
        else {
            SceneState.TickGuarded<ModeGameArgs>().Ef = SceneState.TickGuarded<RaceManager>().GetNextSibling();
            SceneState.TickGuarded<ModeGameArgs>().EF = false;
            SceneState.TickGuarded<ModeGameMenu>().ChangeToState(SceneState.TickGuarded<ModeGameArgs>());
            if (!SceneState.TickGuarded<App.States.LoadingScreen>().IsActive()) {
                SceneState.TickGuarded<CleanupScreen>().ReleaseResources();
            }
            return;
        }
    }

    /// <summary>
    /// Results are queued before the transfer child opens, so the transfer carries them. The
    /// countdown is then reset and pending ghosts are cleared.
    /// </summary>
    public override void OnActivate() {
        base.OnActivate();
        RaceManager race = SceneState.TickGuarded<RaceManager>();
        this.SendRaceResults();
        this.PreUpdate<StateNetworkTransfer>();
        race.StartCountdown(0, 0f);
        race.ghostManager.SetPending((List<Ghost.GhostEntryData>)null);
    }

    protected virtual void SendRaceResults() {
        RaceManager race = SceneState.TickGuarded<RaceManager>();
        RaceRecord record = race.GetWorld().ni.GetRaceData();
        // A zero credit is logged but still sent.
        if (record.Credit == 0) {
            Core.Logger.a("Credit in race data is 0", null);
        }
        DuelStatus status = race.raceSession;
        // Public duels send a result tagged "(key,total)" and request rankings by location when
        // the edition has locations, else by season. Other races send a DuelRequest tagged
        // "(time_ms,total)".
        if (race.GetNextSibling() == RaceType.DUEL_PUBLIC && status is Hl) {
            Hl publicStatus = status as Hl;
            string text = "(" + publicStatus.alB.Key + "," + record.GetCheckpointTotal() + ")";
            HS resultCommand = new HS(this, status.aLY, record.Credit, record.CreateSerializedString(), text);
            SceneState.TickGuarded<StateNetworkTransfer>().AddCommand(resultCommand);
            XmlGameEdition edition = (XmlGameEdition)SceneState.TickGuarded<AppSettings>().edition;
            Hm.HN num = ((edition.Locations.Length > 0) ? Hm.HN.LOCATIONS : Hm.HN.SEASON);
            Hm rankingCommand = new Hm(this, race.GetLapLimit(), num);
            SceneState.TickGuarded<StateNetworkTransfer>().AddCommand(rankingCommand);
        }
        else {
            string text2 = "(time_ms," + record.GetCheckpointTotal() + ")";
            DuelRequest requestCommand = new DuelRequest(this, status.aLY, record.Credit, record.CreateSerializedString(), text2, false);
            SceneState.TickGuarded<StateNetworkTransfer>().AddCommand(requestCommand);
        }
        // Every transfer ends with this command, so the invitation count is always refreshed.
        SceneState.TickGuarded<StateNetworkTransfer>().AddCommand(new RaceStartedEvent(this));
    }
}
}
