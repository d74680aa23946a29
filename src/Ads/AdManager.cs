/*
 * Places and tracks in-scene ads and reports what players saw. On a scene change, it loads each
 * scene's ad definition from a protobuf or XML asset. It attaches each defined group to AdSlotBase
 * components found by their hierarchy path, then gives each slot the texture for the current
 * edition. Slots entering or leaving ActiveSlots go through TryAddAdSlot and TryRemoveAdSlot,
 * which get banner ids from BannerStore and keep a dense banner-to-index map with per-group
 * reference counts. Each frame, Update sums visible area per banner and gives every visible slot a
 * bucket from 0 to 4 for its share. Collected data sits in a DigaDataStore keyed by the current
 * profile and is sent through a DigaCommandSender, which is dropped on connection failures and
 * rebuilt on the next send.
 */
namespace Ads
{
  public class AdManager : Startup.SceneState
  {
    public const string XmlAssetSuffix = "ad.xml";
    public const string ProtobufAssetSuffix = "ad.protobuf.bytes";
    /// <summary>
    /// Bound to this node's child list in OnActivate, so additions run TryAddAdSlot and removals
    /// run TryRemoveAdSlot. Slots rejected on add are taken out again and moved to RemovedSlots.
    /// </summary>
    public System.Collections.Generic.List<AdSlotBase> ActiveSlots = new System.Collections.Generic.List<AdSlotBase>();
    public System.Collections.Generic.List<int> BannerIndices;
    /// <summary>
    /// Holds slots that RegisterSlot refused. TryRemoveAdSlot drops them from here when
    /// UnregisterSlot also refuses them.
    /// </summary>
    public System.Collections.Generic.List<AdSlotBase> RemovedSlots = new System.Collections.Generic.List<AdSlotBase>();
    /// <summary>
    /// Search and replacement strings applied to a group's texture path before loading. The
    /// replaced path is tried only when both strings are non-empty, and the unreplaced path is the
    /// fallback.
    /// </summary>
    private static string textureSearchText;
    private static string textureReplacementText;
    private BannerStore bannerStore;
    /// <summary>
    /// Maps a banner id to a dense index into bannerAreas. UnregisterSlot renumbers the entries so
    /// the indices stay contiguous from 0 to bannerCount minus one.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, int> bannerIndexById;
    /// <summary>
    /// Materials whose mainTexture this manager set. OnDeactivate clears their textures and then
    /// drops the list.
    /// </summary>
    private System.Collections.Generic.List<UnityEngine.Material> texturedMaterials;
    private DigaDataStore dataStore;
    private J.DigaCommandSender commandSender;
    /// <summary>
    /// Per-banner visible area, indexed through bannerIndexById. It is rebuilt each frame in Update
    /// and has length bannerCount plus one whenever it is reallocated.
    /// </summary>
    private float[] bannerAreas;
    private int bannerCount;
    private bool collecting;
    /// <summary>
    /// Predicates for Update, created lazily on first use and shared by all instances.
    /// </summary>
    private static System.Func<AdSlotBase, bool> visibleBannerFilter;
    private static System.Func<AdSlotBase, bool> rankedBannerFilter;
    
    /// <summary>
    /// Reports the flag that BeginCollecting sets.
    /// </summary>
    public new bool GetDepth()
    {
      return this.collecting;
    }
    
    private void SetCollecting(bool q)
    {
      this.collecting = q;
    }
    
    /// <summary>
    /// Marks the GuiAds object, if the scene has one, to survive scene loads.
    /// </summary>
    public override void Awake()
    {
      base.Awake();
      UnityEngine.GameObject q = UnityEngine.GameObject.Find("GuiAds");
      if ((UnityEngine.Object) q != (UnityEngine.Object) null)
      {
        global::Core.Logger.B(LogCat.DIGA, "Don't destroy GuiAds", (UnityEngine.Object) null);
        UnityEngine.Object.DontDestroyOnLoad((UnityEngine.Object) q);
      }
    }
    
    /// <summary>
    /// Clears mainTexture on every material this manager textured, since shared materials would
    /// otherwise keep the ad texture. The bool cast skips materials already destroyed.
    /// </summary>
    public override void OnDeactivate()
    {
      base.OnDeactivate();
      if (this.texturedMaterials != null)
      {
        foreach (UnityEngine.Material r in this.texturedMaterials)
        {
          if ((bool) (UnityEngine.Object) r)
            r.mainTexture = (UnityEngine.Texture) null;
        }
        this.texturedMaterials = null;
      }
    }
    
    /// <summary>
    /// Creates the stores and the material list before binding ActiveSlots, so the add and remove
    /// callbacks find them. It then builds the banner index from the current slots and creates the
    /// command sender.
    /// </summary>
    public override void OnActivate()
    {
      base.OnActivate();
      this.bannerStore = new BannerStore();
      this.dataStore = new DigaDataStore();
      this.texturedMaterials = new System.Collections.Generic.List<UnityEngine.Material>();
      Magic.Game.Common.Profile.XmlProfile r = Startup.SceneState.aM<global::App.States.ProfileStore>().GetCurrentProfile();
      // For no profile or the default profile, the store is keyed by the value from Logger.f()
      // with the flag false. Otherwise it is keyed by the player nickname with the flag true. The
      // ProfileChangedMessage handler applies the same rule.
      if (r == null || r.IsDefaultProfile)
        this.dataStore.A(global::Core.Logger.f(), false);
      else
        this.dataStore.A(r.Player.Nickname, true);
      this.BindChildListWithCallbacks<AdSlotBase>(this.ActiveSlots, new System.Action<AdSlotBase>(this.TryAddAdSlot), new System.Action<AdSlotBase>(this.TryRemoveAdSlot));
      // InitBannerIndices returns bannerCount plus one, which sizes the per-banner area array.
      int s = this.InitBannerIndices();
      this.bannerAreas = new float[s];
      AppSettings t = Startup.SceneState.aM<AppSettings>();
      J.DigaCallback u = new J.DigaCallback((Core.ControlNode) this);
      this.commandSender = new J.DigaCommandSender(u, t.b(0), 0, t.edition.FacebookGame);
      this.commandSender.A(false);
    }
    
    /// <summary>
    /// BeginCollecting runs before ApplyTextures so that LoadSceneAds has given slots their AdGroup
    /// before textures are looked up by group.
    /// </summary>
    public override void OnEvent(object q, ref bool r)
    {
      if (q is global::App.Configuration.SceneChangedEvent)
      {
        this.BeginCollecting();
        this.ApplyTextures();
      }
      if (q is global::App.States.ProfileStore.ProfileChangedMessage)
      {
        Magic.Game.Common.Profile.XmlProfile t = Startup.SceneState.aM<global::App.States.ProfileStore>().GetCurrentProfile();
        if (t == null || t.IsDefaultProfile)
          this.dataStore.A(global::Core.Logger.f(), false);
        else
          this.dataStore.A(t.Player.Nickname, true);
      }
      // On any of these network failures, the sender is stopped, its command is unregistered from
      // the registry and the reference is cleared. SendDigaData then builds a fresh sender on its
      // next call.
      if (q is J.ConnectFailedEvent || q is J.InvalidAnswerEvent || q is J.ConnectionLostEvent || q is J.LoginRefusedEvent)
      {
        if (this.commandSender != null)
        {
          this.commandSender.a();
          Startup.SceneState.aM<J.DigaCommandRegistry>().A(((J.IDigaCommand) this.commandSender).d());
          this.commandSender = (J.DigaCommandSender) null;
        }
      }
      // The base handler always receives the event, including the ones handled above.
      base.OnEvent(q, ref r);
    }
    
    /// <summary>
    /// Reacts only when a finished StatsDigaRequest is removed. If E() is false, the stored data is
    /// cleared through GetParent. In both cases the store is saved and the user config is written.
    /// </summary>
    public override void OnChildRemoved(object q)
    {
      i.GhostData r = (i.GhostData) q;
      if (r is global::Client.StatsDigaRequest)
      {
        if (!r.E())
        {
          global::Core.Logger.B(LogCat.DIGA, "command succeeded, clearing data", (UnityEngine.Object) null);
          this.GetParent();
        }
        this.SaveStoredData(false);
      }
    }
    
    /// <summary>
    /// Calls ab() on every active slot. The log calls this clearing the live data.
    /// </summary>
    public new void GetActivationLevel()
    {
      global::Core.Logger.B(LogCat.DIGA, "clearing live data", (UnityEngine.Object) null);
      using (System.Collections.Generic.List<AdSlotBase>.Enumerator enumerator = this.ActiveSlots.GetEnumerator())
      {
        while (enumerator.MoveNext())
          enumerator.Current.ab();
      }
    }
    
    /// <summary>
    /// Clears the data store's contents. OnChildRemoved uses this after a request whose E()
    /// returned false.
    /// </summary>
    public new void GetParent()
    {
      global::Core.Logger.B(LogCat.DIGA, "clearing stored data", (UnityEngine.Object) null);
      this.dataStore.A();
    }
    
    /// <summary>
    /// Builds the outgoing request from the data store, or returns null when this state is
    /// inactive. With the aau debug flag set, the store is emptied and null is returned, so the
    /// collected data is discarded instead of sent.
    /// </summary>
    public new global::Client.StatsDigaRequest GetPreviousSibling()
    {
      if (!((Core.ControlNode) this).IsActive())
        return (global::Client.StatsDigaRequest) null;
      global::Client.StatsDigaRequest r = this.dataStore.A((Startup.SceneState) this);
      if (global::Core.Logger.A(global::App2.DebugFlags.aau))
      {
        LogCat q = LogCat.DIGA;
        string s1 = "Returning ";
        string s = r == null ? "empty " : string.Empty;
        string s2 = s1 + s + "diga command - DEV MODE -> not sending DIGA data";
        global::Core.Logger.B(q, s2, (UnityEngine.Object) null);
        this.dataStore.A();
        return (global::Client.StatsDigaRequest) null;
      }
      else
      {
        LogCat q = LogCat.DIGA;
        string s = r != null ? "Returning diga command" : "Returning empty diga command";
        global::Core.Logger.B(q, s, (UnityEngine.Object) null);
        return r;
      }
    }
    
    public DigaDataStore GetDataStore()
    {
      return this.dataStore;
    }
    
    /// <summary>
    /// Returns false if the scene definition cannot be loaded, if the object search fails or if an
    /// AdGroup cannot be created. Groups handled before such a failure stay applied. Missing
    /// objects and bad slot entries are only logged, and the method still returns true.
    /// </summary>
    public static bool LoadSceneAds(string q)
    {
      XmlAdScene r = AdManager.LoadAdScene(q);
      if (r == null)
        return false;
      UnityEngine.GameObject[] s = UnityEngine.Object.FindObjectsOfType(typeof (UnityEngine.GameObject)) as UnityEngine.GameObject[];
      if (s == null)
        return false;
      // An object is added once per matching slot component, so it can appear several times. The
      // dictionary below removes those repeats.
      System.Collections.Generic.List<UnityEngine.GameObject> t = new System.Collections.Generic.List<UnityEngine.GameObject>(s.Length);
      UnityEngine.GameObject[] u = s;
      foreach (UnityEngine.GameObject z in u)
      {
        AdSlotBase[] aa = z.GetComponents<AdSlotBase>();
        if (aa != null)
        {
          foreach (AdSlotBase ag in aa)
          {
            if (!string.IsNullOrEmpty(ag.SceneName) && ag.SceneName.Equals(q))
              t.Add(z);
          }
        }
      }
      System.Collections.Generic.Dictionary<string, UnityEngine.GameObject> av = new System.Collections.Generic.Dictionary<string, UnityEngine.GameObject>(t.Count);
      foreach (UnityEngine.GameObject aw in t)
      {
        // Builds the lookup key from the root down, with the scene name just before the object's
        // own name. For example, object Board under Stadium under World in scene Arena gives
        // "World|Stadium|Arena|Board", and XmlAdSlot.ObjectName must match this form.
        string ax = q + "|" + ((UnityEngine.Object) aw).name;
        for (UnityEngine.Transform ay = aw.transform.parent; (UnityEngine.Object) ay != (UnityEngine.Object) null; ay = ay.parent)
          ax = ((UnityEngine.Object) ay).name + "|" + ax;
        // The same object seen again is ignored. A different object with the same path keeps the
        // first one and logs an error.
        if (!av.ContainsKey(ax))
          av.Add(ax, aw);
        else if ((UnityEngine.Object) av[ax] != (UnityEngine.Object) aw)
          global::Core.Logger.a("Unexpected error. Please investigate.", (UnityEngine.Object) null);
      }
      System.Collections.Generic.List<XmlAdGroup>.Enumerator az = r.Groups.GetEnumerator();
      
      try
      {
        while (az.MoveNext())
        {
          XmlAdGroup ay = az.Current;
          // Each XML group becomes a new AdGroup asset shared by all the slots it lists.
          AdGroup @as = (AdGroup) UnityEngine.ScriptableObject.CreateInstance(typeof (AdGroup));
          if (!(bool) (UnityEngine.Object) @as)
          {
            global::Core.Logger.a(LogCat.DIGA, "Could not instantiate AdGroup.", (UnityEngine.Object) null);
            bool flag = false;
            return flag;
          }
          else
          {
            @as.AdrectUv0.x = ay.AdrectU0;
            @as.AdrectUv0.y = ay.AdrectV0;
            @as.AdrectUv1.x = ay.AdrectU1;
            @as.AdrectUv1.y = ay.AdrectV1;
            @as.Editions = ay.Editions;
            @as.Textures = ay.Textures;
            @as.Id = ay.Id;
            @as.Name = ay.Name;
            ((UnityEngine.Object) @as).name = ay.Name;
            @as.Removeable = ay.Removeable;
            using (System.Collections.Generic.List<XmlAdSlot>.Enumerator au = ay.Slots.GetEnumerator())
            {
              while (au.MoveNext())
              {
                XmlAdSlot at = au.Current;
                UnityEngine.GameObject av2;
                if (av.TryGetValue(at.ObjectName, out av2) && !((UnityEngine.Object) av2 == (UnityEngine.Object) null))
                {
                  AdSlotBase[] bc = av2.GetComponents<AdSlotBase>();
                  if (bc == null)
                  {
                    global::Core.Logger.b(LogCat.DIGA, "No AdSlots found on '" + ((UnityEngine.Object) av2).name + "'.", (UnityEngine.Object) av2);
                  }
                  else
                  {
                    AdSlotBase[] bd = bc;
                    foreach (AdSlotBase bg in bd)
                    {
                      // Claims only the first component on the object that still has Id -1 and is
                      // disabled. The break after enabling it means one XmlAdSlot entry fills one
                      // component, so an object with two slots needs two entries.
                      if (bg.Id == -1 && !((UnityEngine.Behaviour) bg).enabled)
                      {
                        bg.Id = at.Id;
                        bg.DebugDrawAdRects = at.DebugDrawAdRects;
                        bg.AdGroup = @as;
                        AdSlot bh = bg as AdSlot;
                        if ((UnityEngine.Object) bh != (UnityEngine.Object) null)
                        {
                          // AdRects is a flat float list read three at a time as Vector3 points,
                          // and the count must be a multiple of 12. For example, 24 floats give 8
                          // points. On a bad count, continue moves on to the next component and
                          // leaves this one disabled even though its Id and group are already set.
                          if (at.AdRects.Count % 12 != 0)
                          {
                            global::Core.Logger.b(LogCat.DIGA, "XmlAdSlot '" + at.ObjectName + "' has an invalid AdRect Count of " + (object) at.AdRects.Count + " (should be a multiple of 12)", (UnityEngine.Object) null);
                            continue;
                          }
                          else
                          {
                            bh.AdRects = new System.Collections.Generic.List<UnityEngine.Vector3>(at.AdRects.Count / 3);
                            for (int bi = 0; bi < at.AdRects.Count; bi += 3)
                            {
                              UnityEngine.Vector3 bj = new UnityEngine.Vector3(at.AdRects[bi], at.AdRects[bi + 1], at.AdRects[bi + 2]);
                              bh.AdRects.Add(bj);
                            }
                          }
                        }
                        ((UnityEngine.Behaviour) bg).enabled = true;
                        break;
                      }
                    }
                  }
                }
                else
                {
                  global::Core.Logger.b(LogCat.DIGA, "GameObject at '" + at.ObjectName + "' not found.", (UnityEngine.Object) null);
                }
              }
            }
          }
        }
      }
      finally
      {
        az.Dispose();
      }
      return true;
    }
    
    /// <summary>
    /// Sets the collecting flag, then does nothing more unless the banner store's A() is true. Each
    /// distinct SceneName found on any slot is loaded once per call, and LoadSceneAds results are
    /// ignored. It returns false only when the object search yields null.
    /// </summary>
    public bool BeginCollecting()
    {
      this.SetCollecting(true);
      if (!this.bannerStore.A())
        return true;
      System.Collections.Generic.List<string> q = new System.Collections.Generic.List<string>();
      UnityEngine.GameObject[] r = UnityEngine.Object.FindObjectsOfType(typeof (UnityEngine.GameObject)) as UnityEngine.GameObject[];
      if (r == null)
        return false;
      UnityEngine.GameObject[] s = r;
      foreach (UnityEngine.GameObject t in s)
      {
        AdSlotBase[] u = t.GetComponents<AdSlotBase>();
        if (u != null)
        {
          AdSlotBase[] v = u;
          foreach (AdSlotBase y in v)
          {
            string z = y.SceneName;
            if (!string.IsNullOrEmpty(z) && !q.Contains(z))
            {
              AdManager.LoadSceneAds(z);
              q.Add(z);
            }
          }
        }
      }
      // The group consistency check only runs inside the editor.
      if (UnityEngine.Application.isEditor)
        this.CheckAdGroupConsistency();
      return true;
    }
    
    public void OnApplicationPause()
    {
      global::Core.Logger.B(LogCat.DIGA, "application goes to background, saving DIGA data", (UnityEngine.Object) null);
      this.SaveStoredData(false);
    }
    
    /// <summary>
    /// Does nothing while this state is inactive. Passing true writes the data store but skips
    /// saving the user config.
    /// </summary>
    public void SaveStoredData(bool q = false)
    {
      if (!((Core.ControlNode) this).IsActive())
        return;
      global::Core.Logger.B(LogCat.DIGA, "saving stored data to profile", (UnityEngine.Object) null);
      this.dataStore.b();
      if (q)
        return;
      Startup.SceneState.aM<global::App.Gameplay.UserConfigStore>().ae();
    }
    
    /// <summary>
    /// Returns early when GetPreviousSibling gives no request, for example when inactive or in the
    /// debug mode. Otherwise it reuses or rebuilds the sender, calls a() and then A(false) on it,
    /// and hands it the request.
    /// </summary>
    public void SendDigaData()
    {
      global::Core.Logger.B(LogCat.DIGA, "AdManager.SendDigaData()", (UnityEngine.Object) null);
      global::Client.StatsDigaRequest q = this.GetPreviousSibling();
      if (q == null)
        return;
      if (this.commandSender == null)
      {
        AppSettings r = Startup.SceneState.aM<AppSettings>();
        J.DigaCallback s = new J.DigaCallback((Core.ControlNode) this);
        this.commandSender = new J.DigaCommandSender(s, r.b(0), 0, r.edition.FacebookGame);
      }
      this.commandSender.a();
      this.commandSender.A(false);
      ((J.IDigaCommand) this.commandSender).A((i.GhostData) q);
    }
    
    /// <summary>
    /// Returns true without texturing when the banner store's A() is false. It returns false only
    /// when AppSettings is missing, and the edition Id chooses which texture each group gets.
    /// </summary>
    public bool ApplyTextures()
    {
      if (!this.bannerStore.A())
        return true;
      AppSettings q = Startup.SceneState.aM<AppSettings>();
      if ((UnityEngine.Object) q == (UnityEngine.Object) null)
      {
        global::Core.Logger.a("AdManager.SetAdTextures failed, args == null", (UnityEngine.Object) null);
        return false;
      }
      else
      {
        AdManager.ApplyTexturesToSlots(q.edition.Id, (System.Collections.Generic.IEnumerable<AdSlotBase>) this.ActiveSlots, this.bannerStore, this.texturedMaterials);
        return true;
      }
    }
    
    /// <summary>
    /// Static so it can run on any slot set. Slots without a GameObject, renderer, shared material
    /// or AdGroup are skipped.
    /// </summary>
    public static void ApplyTexturesToSlots(string q, System.Collections.Generic.IEnumerable<AdSlotBase> r, BannerStore s, System.Collections.Generic.List<UnityEngine.Material> t = null)
    {
      if (r == null)
        return;
      using (System.Collections.Generic.IEnumerator<AdSlotBase> enumerator = r.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          AdSlotBase u = enumerator.Current;
          UnityEngine.GameObject y = ((UnityEngine.Component) u).gameObject;
          if ((bool) (UnityEngine.Object) y && (bool) (UnityEngine.Object) y.renderer && ((bool) (UnityEngine.Object) y.renderer.sharedMaterial && (bool) (UnityEngine.Object) u.AdGroup))
          {
            // Editions and Textures are parallel lists. For example, with Editions ["a","b"] and
            // edition "b", index 1 selects Textures[1]. If the edition is missing, or its index is
            // past the end of Textures, no texture is set.
            System.Collections.Generic.List<string> z = u.AdGroup.Editions;
            if (z != null)
            {
              int aa = -1;
              for (int ag = 0; ag < z.Count; ++ag)
              {
                if (z[ag] == q)
                {
                  aa = ag;
                  break;
                }
              }
              if (aa >= 0 && aa < u.AdGroup.Textures.Count)
              {
                UnityEngine.Texture ah = (UnityEngine.Texture) null;
                if (!string.IsNullOrEmpty(AdManager.textureSearchText) && !string.IsNullOrEmpty(AdManager.textureReplacementText))
                {
                  string ar = u.AdGroup.Textures[aa];
                  string s2 = ar.Replace(AdManager.textureSearchText, AdManager.textureReplacementText);
                  // When AssetLoader.a() is true, the path goes to ResourceLoader as is. Otherwise
                  // AssetLoader gets it with an "Assets/" prefix. The fallback below and
                  // LoadTextAsset pick the loader the same way.
                  ah = !global::App2.AssetLoader.a() ? global::App2.AssetLoader.A("Assets/" + s2) as UnityEngine.Texture : global::App.Configuration.ResourceLoader.A((global::App2.ScreenContext) u, s2) as UnityEngine.Texture;
                }
                if ((UnityEngine.Object) ah == (UnityEngine.Object) null)
                  ah = !global::App2.AssetLoader.a() ? global::App2.AssetLoader.A("Assets/" + u.AdGroup.Textures[aa]) as UnityEngine.Texture : global::App.Configuration.ResourceLoader.A((global::App2.ScreenContext) u, u.AdGroup.Textures[aa]) as UnityEngine.Texture;
                if ((UnityEngine.Object) ah != (UnityEngine.Object) null)
                {
                  // The texture goes onto the shared material, so every renderer using that
                  // material shows it. The material is recorded once so OnDeactivate can clear it.
                  y.renderer.sharedMaterial.mainTexture = ah;
                  if (t != null && !t.Contains(y.renderer.sharedMaterial))
                    t.Add(y.renderer.sharedMaterial);
                }
                else if (string.IsNullOrEmpty(u.AdGroup.Textures[aa]))
                {
                  global::Core.Logger.a(LogCat.DIGA, string.Format("error, Ad Group '{0}' (Id: {1}): No Texture was assigned for '{2}'", (object) ((UnityEngine.Object) u.AdGroup).name, (object) u.AdGroup.Id, (object) q), (UnityEngine.Object) null);
                }
                else
                {
                  global::Core.Logger.a(LogCat.DIGA, string.Format("error, Ad Group '{0}' (Id: {1}): Could not load '{2}'", (object) ((UnityEngine.Object) u.AdGroup).name, (object) u.AdGroup.Id, (object) u.AdGroup.Textures[aa]), (UnityEngine.Object) null);
                }
              }
              // Whenever a banner store is passed, the group's BannerId is refreshed for any slot
              // with an Editions list, even if no texture was found.
              if (s != null)
                u.AdGroup.BannerId = s.A(u.AdGroup.Id, u.AdGroup.Removeable);
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Static state that affects every later ApplyTexturesToSlots call. Passing an empty or null
    /// string turns the replacement off.
    /// </summary>
    public static void SetTextureReplacement(string q, string r)
    {
      AdManager.textureSearchText = q;
      AdManager.textureReplacementText = r;
    }
    
    /// <summary>
    /// A slot that RegisterSlot refuses is moved from ActiveSlots to RemovedSlots. If it has a
    /// renderer, a removable group hides it and any other slot only loses its material's texture.
    /// </summary>
    public void TryAddAdSlot(AdSlotBase q)
    {
      if ((UnityEngine.Object) q == (UnityEngine.Object) null)
        global::Core.Logger.a(LogCat.DIGA, "TryAddAdSlot: slot is null", (UnityEngine.Object) null);
      else if (!this.RegisterSlot(q))
      {
        this.ActiveSlots.Remove(q);
        this.RemovedSlots.Add(q);
        if (!(bool) (UnityEngine.Object) ((UnityEngine.Component) q).gameObject.renderer)
          return;
        if ((UnityEngine.Object) q.AdGroup != (UnityEngine.Object) null && q.AdGroup.Removeable)
          ((UnityEngine.Component) q).gameObject.renderer.enabled = false;
        else
        {
          UnityEngine.Material r = ((UnityEngine.Component) q).gameObject.renderer.sharedMaterial;
          if ((UnityEngine.Object) r != (UnityEngine.Object) null)
            r.mainTexture = (UnityEngine.Texture) null;
        }
      }
    }
    
    /// <summary>
    /// When UnregisterSlot refuses the slot, it calls ab() on the slot and drops it from
    /// RemovedSlots. A slot that unregisters normally gets no further handling here.
    /// </summary>
    public void TryRemoveAdSlot(AdSlotBase q)
    {
      if ((UnityEngine.Object) q == (UnityEngine.Object) null)
        global::Core.Logger.a(LogCat.DIGA, "TryRemoveAdSlot: slot is null", (UnityEngine.Object) null);
      else if (!this.UnregisterSlot(q))
      {
        q.ab();
        this.RemovedSlots.Remove(q);
      }
    }
    
    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    public void Update()
    {
      // The total covers all active slots, including those without a banner, so per-banner shares
      // can add up to less than one.
      float q = 0.0f;
      using (System.Collections.Generic.List<AdSlotBase>.Enumerator r = this.ActiveSlots.GetEnumerator())
      {
        while (r.MoveNext())
          q += r.Current.VisibleArea;
      }
      // Ranking is skipped when nothing is visible, which also avoids dividing by a zero total.
      if ((double) q > 0.0)
      {
        int s1;
        for (s1 = 0; s1 < this.bannerAreas.Length; ++s1)
          this.bannerAreas[s1] = 0.0f;
        System.Collections.Generic.List<AdSlotBase> s = this.ActiveSlots;
        if (AdManager.visibleBannerFilter == null)
          AdManager.visibleBannerFilter = new System.Func<AdSlotBase, bool>(AdManager.HasVisibleBanner);
        foreach (AdSlotBase t in System.Linq.Enumerable.Where<AdSlotBase>((System.Collections.Generic.IEnumerable<AdSlotBase>) s, AdManager.visibleBannerFilter))
        {
          int u;
          if (!this.bannerIndexById.TryGetValue(t.AdGroup.BannerId, out u))
            global::Core.Logger.B(LogCat.DIGA, "groupindex " + (object) t.AdGroup.BannerId + " not found for banner", (UnityEngine.Object) null);
          else
            this.bannerAreas[u] += t.VisibleArea;
        }
        System.Collections.Generic.List<AdSlotBase> v = this.ActiveSlots;
        if (AdManager.rankedBannerFilter == null)
          AdManager.rankedBannerFilter = new System.Func<AdSlotBase, bool>(AdManager.HasVisibleBannerArea);
        foreach (AdSlotBase y in System.Linq.Enumerable.Where<AdSlotBase>((System.Collections.Generic.IEnumerable<AdSlotBase>) v, AdManager.rankedBannerFilter))
        {
          int z;
          if (this.bannerIndexById.TryGetValue(y.AdGroup.BannerId, out z))
          {
            // The share is scaled to a bucket from 0 to 4. For example, with a total of 200 and a
            // banner area of 50, the share is 0.25, which becomes 1.25 and then bucket 1. A full
            // share gives 5, which is capped to 4.
            float aa = this.bannerAreas[z] / q;
            float ab = aa * 5f;
            if ((double) ab >= 5.0)
              ab = 4f;
            y.b((int) ab);
          }
        }
      }
      // aD() runs on every active slot each frame, whether or not anything was visible.
      using (System.Collections.Generic.List<AdSlotBase>.Enumerator ac = this.ActiveSlots.GetEnumerator())
      {
        while (ac.MoveNext())
          ac.Current.aD();
      }
    }
    
    /// <summary>
    /// Returns false when the banner store's A() is false, when the slot has no group, when no
    /// banner id can be obtained (0 means none) or when validation fails. A new banner id gets the
    /// next dense index. Reallocating bannerAreas loses nothing, since Update refills it every
    /// frame.
    /// </summary>
    private bool RegisterSlot(AdSlotBase q)
    {
      if (!this.bannerStore.A())
        return false;
      if ((UnityEngine.Object) q.AdGroup == (UnityEngine.Object) null)
      {
        global::Core.Logger.b(LogCat.DIGA, "error, adgroup for slot " + (object) q.Id + " is null", (UnityEngine.Object) ((UnityEngine.Component) q).gameObject);
        return false;
      }
      if (q.AdGroup.BannerId == 0)
      {
        q.AdGroup.BannerId = this.bannerStore.A(q.AdGroup.Id, q.AdGroup.Removeable);
        if (q.AdGroup.BannerId == 0)
        {
          if (!q.AdGroup.Removeable)
            global::Core.Logger.b(LogCat.DIGA, "error, no banner found for non-removeable slot " + (object) q.Id + ", group " + (object) q.AdGroup.Id, (UnityEngine.Object) ((UnityEngine.Component) q).gameObject);
          return false;
        }
      }
      if (!this.bannerIndexById.ContainsKey(q.AdGroup.BannerId))
      {
        this.bannerIndexById.Add(q.AdGroup.BannerId, this.bannerCount);
        ++this.bannerCount;
        this.bannerAreas = new float[this.bannerCount + 1];
      }
      // Each registered slot adds one to its group's count. UnregisterSlot subtracts it and frees
      // the banner index when the count reaches zero.
      ++q.AdGroup.AdRefCount;
      AdManager.CheckDuplicateIds((System.Collections.Generic.IList<AdSlotBase>) this.ActiveSlots);
      if (!this.ValidateSlotGroups(q))
        return false;
      // GUI slots have their renderer turned off once registered.
      if (q is AdSlotGui && (UnityEngine.Object) ((UnityEngine.Component) q).renderer != (UnityEngine.Object) null)
        ((UnityEngine.Component) q).renderer.enabled = false;
      return true;
    }
    
    /// <summary>
    /// Every active slot must already have an AdGroup. Slots sharing a banner id share one index,
    /// and each slot adds one to its group's count. For example, three distinct banners give
    /// indices 0 to 2 and a return of 4.
    /// </summary>
    private int InitBannerIndices()
    {
      this.BannerIndices = new System.Collections.Generic.List<int>(this.ActiveSlots.Count);
      this.bannerIndexById = new System.Collections.Generic.Dictionary<int, int>();
      this.bannerCount = 0;
      using (System.Collections.Generic.List<AdSlotBase>.Enumerator enumerator = this.ActiveSlots.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          AdSlotBase r = enumerator.Current;
          if (!this.bannerIndexById.ContainsKey(r.AdGroup.BannerId))
          {
            this.bannerIndexById.Add(r.AdGroup.BannerId, this.bannerCount);
            ++this.bannerCount;
          }
          ++r.AdGroup.AdRefCount;
        }
      }
      return this.bannerCount + 1;
    }
    
    /// <summary>
    /// Compares every AdGroup in the scene with the first one found: texture count, edition count
    /// and edition names in order. It logs the first mismatch and stops, and the loop starts with
    /// the first group compared against itself.
    /// </summary>
    private void CheckAdGroupConsistency()
    {
      AdGroup[] q = UnityEngine.Object.FindObjectsOfType(typeof (AdGroup)) as AdGroup[];
      if (q == null || q.Length == 0)
        return;
      bool r = true;
      for (int s = 0; s < q.Length; ++s)
      {
        AdGroup t = q[s];
        if (t.Textures.Count != q[0].Textures.Count)
          r = false;
        if (t.Editions.Count != q[0].Editions.Count)
          r = false;
        if (r)
        {
          for (int u = 0; u < t.Editions.Count; ++u)
          {
            if (!t.Editions[u].Equals(q[0].Editions[u]))
              r = false;
          }
        }
        if (!r)
        {
          global::Core.Logger.a("AdGroups have inconsistent Texture/Editions data. E.g. AdGroup " + (object) q[0].Id + " and " + (object) q[s].Id + ". Please investigate!", (UnityEngine.Object) null);
          break;
        }
      }
    }
    
    /// <summary>
    /// Checks every other slot on the same GameObject. Such slots share one renderer and therefore
    /// one shared material. It fails if either group is null, if both use the same group, or if
    /// their texture or edition lists differ in length or at any index.
    /// </summary>
    private bool ValidateSlotGroups(AdSlotBase q)
    {
      AdManager.AdSlotFilter filter = new AdManager.AdSlotFilter();
      filter.slot = q;
      if ((UnityEngine.Object) filter.slot == (UnityEngine.Object) null)
        return false;
      UnityEngine.GameObject q1 = ((UnityEngine.Component) filter.slot).gameObject;
      if ((UnityEngine.Object) q1 == (UnityEngine.Object) null)
        return false;
      AdSlotBase[] r = ((UnityEngine.Component) filter.slot).gameObject.GetComponents<AdSlotBase>();
      if (r == null)
        return false;
      AdSlotBase[] s = r;
      foreach (AdSlotBase t in System.Linq.Enumerable.Where<AdSlotBase>((System.Collections.Generic.IEnumerable<AdSlotBase>) s, new System.Func<AdSlotBase, bool>(filter.IsOtherSlot)))
      {
        if ((UnityEngine.Object) filter.slot.AdGroup != (UnityEngine.Object) null && (UnityEngine.Object) t.AdGroup != (UnityEngine.Object) null)
        {
          if ((UnityEngine.Object) filter.slot.AdGroup == (UnityEngine.Object) t.AdGroup)
          {
            global::Core.Logger.a(LogCat.DIGA, "Identical AdGroup used by multiple slots on '" + (object) ((UnityEngine.Object) ((UnityEngine.Component) filter.slot).gameObject).name + "'.", (UnityEngine.Object) ((UnityEngine.Component) filter.slot).gameObject);
            return false;
          }
          else if (filter.slot.AdGroup.Textures.Count == t.AdGroup.Textures.Count && filter.slot.AdGroup.Editions.Count == t.AdGroup.Editions.Count)
          {
            // Both matcher fields point at the other slot. The lists are compared index by index
            // through Where's indexed overload, which the length check above keeps in range.
            AdManager.AdGroupMatcher matcher = new AdManager.AdGroupMatcher();
            matcher.firstSlot = t;
            if (System.Linq.Enumerable.Any<string>(System.Linq.Enumerable.Where<string>((System.Collections.Generic.IEnumerable<string>) filter.slot.AdGroup.Textures, new System.Func<string, int, bool>(matcher.TexturesDiffer))))
            {
              global::Core.Logger.a(LogCat.DIGA, "Multiple AdSlots on '" + (object) ((UnityEngine.Object) ((UnityEngine.Component) filter.slot).gameObject).name + "' use AdGroups with non matching Textures.", (UnityEngine.Object) ((UnityEngine.Component) filter.slot).gameObject);
              return false;
            }
            matcher.secondSlot = t;
            if (System.Linq.Enumerable.Any<string>(System.Linq.Enumerable.Where<string>((System.Collections.Generic.IEnumerable<string>) filter.slot.AdGroup.Editions, new System.Func<string, int, bool>(matcher.EditionsDiffer))))
            {
              global::Core.Logger.a(LogCat.DIGA, "Multiple AdSlots on '" + (object) ((UnityEngine.Object) ((UnityEngine.Component) filter.slot).gameObject).name + "' use AdGroups with non matching Editions.", (UnityEngine.Object) ((UnityEngine.Component) filter.slot).gameObject);
              return false;
            }
          }
          else
          {
            global::Core.Logger.a(LogCat.DIGA, "Multiple AdSlots on '" + (object) ((UnityEngine.Object) ((UnityEngine.Component) filter.slot).gameObject).name + "' use AdGroups with a non matching amount of Editions or Textures.", (UnityEngine.Object) ((UnityEngine.Component) filter.slot).gameObject);
            return false;
          }
        }
        else
          return false;
      }
      return true;
    }
    
    /// <summary>
    /// Compares every pair of active slots and logs each pair that shares an Id. It never rejects a
    /// slot.
    /// </summary>
    private static void CheckDuplicateIds(System.Collections.Generic.IList<AdSlotBase> q)
    {
      for (int r = 0; r < q.Count; ++r)
      {
        for (int s = r + 1; s < q.Count; ++s)
        {
          if (q[r].Id == q[s].Id)
            global::Core.Logger.a(LogCat.DIGA, string.Format("ERROR: duplicate adslot IDs ({0}) found on gameobjects '{1}' and '{2}'", (object) q[r].Id, (object) ((UnityEngine.Object) ((UnityEngine.Component) q[r]).gameObject).name, (object) ((UnityEngine.Object) ((UnityEngine.Component) q[s]).gameObject).name), (UnityEngine.Object) null);
        }
      }
    }
    
    /// <summary>
    /// Definitions live under "Ads/Tracks/&lt;scene&gt;". Outside the editor, or in the editor when
    /// Logger.G() is true, the protobuf asset is tried first. A missing asset, a null result or a
    /// deserialization exception all fall through to the XML.
    /// </summary>
    private static XmlAdScene LoadAdScene(string q)
    {
      string r = "Ads/Tracks/" + q;
      if (!UnityEngine.Application.isEditor || global::Core.Logger.G())
      {
        string s = r + ".ad.protobuf.bytes";
        UnityEngine.TextAsset t = AdManager.LoadTextAsset(s);
        if ((UnityEngine.Object) t == (UnityEngine.Object) null)
        {
          global::Core.Logger.b("could not load '" + s + "', loading xml instead", (UnityEngine.Object) null);
        }
        else
        {
          System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(t.bytes);
          
          try
          {
            XmlAdScene q2 = ProtoBuf.Serializer.Deserialize<XmlAdScene>((System.IO.Stream) memoryStream);
            if (q2 != null)
              return q2;
          }
          catch (System.Exception ex)
          {
            global::Core.Logger.a("deserialization of '" + s + "' failed, exception " + (object) ex + " " + (object) ex.InnerException, (UnityEngine.Object) null);
          }
          finally
          {
            if (memoryStream != null)
              memoryStream.Dispose();
          }
        }
      }
      // In the editor the XML is read straight from the file system under Assets. In a player it
      // is loaded as a TextAsset through the same loader choice as textures. A result that is not
      // an XmlAdScene becomes null.
      if (UnityEngine.Application.isEditor)
      {
        string q3 = "Assets/" + r + ".ad.xml";
        byte[] q4 = global::Core.Logger.A(new System.IO.FileInfo(q3));
        if (q4 == null)
          return (XmlAdScene) null;
        string r2 = System.Text.Encoding.UTF8.GetString(q4);
        if (r2 == null)
        {
          global::Core.Logger.a("could not load '" + q3 + "'", (UnityEngine.Object) null);
          return (XmlAdScene) null;
        }
        else
          return XmlTools.LoadXmlFromString(r2, (System.Type) null, true) as XmlAdScene;
      }
      else
      {
        UnityEngine.TextAsset s2 = !global::App2.AssetLoader.a() ? global::App2.AssetLoader.A("Assets/Ads/Tracks/" + q + ".ad.xml") as UnityEngine.TextAsset : global::App.Configuration.ResourceLoader.A((global::App2.ScreenContext) null, "Ads/Tracks/" + q + ".ad.xml") as UnityEngine.TextAsset;
        if ((UnityEngine.Object) s2 == (UnityEngine.Object) null)
          return (XmlAdScene) null;
        else
          return XmlTools.LoadXmlFromString(s2.text, (System.Type) null, true) as XmlAdScene;
      }
    }
    
    /// <summary>
    /// With AssetLoader.a() true, the relative path goes to ResourceLoader. Otherwise AssetLoader
    /// is asked for it under "Assets/".
    /// </summary>
    private static UnityEngine.TextAsset LoadTextAsset(string q)
    {
      if (!global::App2.AssetLoader.a())
        return global::App2.AssetLoader.A("Assets/" + q) as UnityEngine.TextAsset;
      else
        return global::App.Configuration.ResourceLoader.A((global::App2.ScreenContext) null, q) as UnityEngine.TextAsset;
    }
    
    /// <summary>
    /// Returns false for slots that RegisterSlot could not have counted, meaning those with no
    /// group or a removable group with no banner. It passes the slot to the data store's a() object
    /// before decrementing the group count.
    /// </summary>
    private bool UnregisterSlot(AdSlotBase q)
    {
      if ((UnityEngine.Object) q.AdGroup == (UnityEngine.Object) null || q.AdGroup.Removeable && q.AdGroup.BannerId == 0)
        return false;
      this.dataStore.a().A(q);
      --q.AdGroup.AdRefCount;
      if (q.AdGroup.AdRefCount == 0)
      {
        int r;
        if (!this.bannerIndexById.TryGetValue(q.AdGroup.BannerId, out r))
        {
          global::Core.Logger.a(LogCat.DIGA, string.Format("banner {0} not found in groupindex list, list size = {1}", (object) q.AdGroup.BannerId, (object) this.bannerIndexById.Count), (UnityEngine.Object) null);
          return true;
        }
        else
        {
          // Removes the banner and shifts every higher index down by one to keep them dense. For
          // example, {10:0, 20:1, 30:2} without 20 becomes {10:0, 30:1}. bannerAreas is not
          // shrunk, so it stays large enough.
          this.bannerIndexById.Remove(q.AdGroup.BannerId);
          System.Collections.Generic.Dictionary<int, int> s = new System.Collections.Generic.Dictionary<int, int>(this.bannerIndexById.Count);
          foreach (System.Collections.Generic.KeyValuePair<int, int> t in this.bannerIndexById)
          {
            int u = t.Key;
            int y = t.Value;
            if (y > r)
              --y;
            s.Add(u, y);
          }
          this.bannerIndexById = s;
          --this.bannerCount;
        }
      }
      return true;
    }
    
    /// <summary>
    /// True only for slots whose group has a banner and whose visible area is positive.
    /// </summary>
    private static bool HasVisibleBanner(AdSlotBase q)
    {
      if (q.AdGroup.BannerId != 0)
        return (double) q.VisibleArea > 0.0;
      else
        return false;
    }
    
    private static bool HasVisibleBannerArea(AdSlotBase q)
    {
      if (q.AdGroup.BannerId != 0)
        return (double) q.VisibleArea > 0.0;
      else
        return false;
    }
    
    /// <summary>
    /// Captures the slot being validated so Where can exclude it by reference.
    /// </summary>
    private sealed class AdSlotFilter
    {
      internal AdSlotBase slot;
      
      internal bool IsOtherSlot(AdSlotBase q)
      {
        return (UnityEngine.Object) q != (UnityEngine.Object) this.slot;
      }
    }
    
    /// <summary>
    /// Holds the slot whose group lists the current group's lists are compared against. The field
    /// must be set before its predicate runs.
    /// </summary>
    private sealed class AdGroupMatcher
    {
      internal AdSlotBase firstSlot;
      internal AdSlotBase secondSlot;
      
      internal bool TexturesDiffer(string q, int r)
      {
        return !q.Equals(this.firstSlot.AdGroup.Textures[r]);
      }
      
      internal bool EditionsDiffer(string q, int r)
      {
        return !q.Equals(this.secondSlot.AdGroup.Editions[r]);
      }
    }
  }
}
