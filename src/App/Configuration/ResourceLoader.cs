using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App2;
using ClientUpdate;
using Startup;
using UnityEngine;

namespace App.Configuration {

	/// <summary>
	/// Loads what states ask for, one step per frame: bundles first, then scenes, then post-loading
	/// actions once no bundle or scene is pending. A bundle is the folder of that name in the
	/// project's Assets folder (Application.dataPath), opened as an AssetBundle, or, where the version
	/// history names it (UpdateManager.TryGetBundle), that folder downloaded as a gzip-compressed tar
	/// into the download cache (persistent Versions/{name}_v{version}); assets are named by
	/// their path below Assets ("Gui/Textures/Logo.png") and are taken from the loaded bundle that
	/// holds them, else from Resources.
	/// </summary>
	public class ResourceLoader : SceneState {

		/// <summary>
		/// The scene last loaded as a level (not additively).
		/// </summary>
		public class SceneInfo {
			public string Name;
			public string ResourcePath;
		}

		private enum RequestKind {
			Bundle,
			Scene,
			PostAction
		}

		private class Request {
			public SceneState Owner;
			public string Name;
			public RequestKind Kind;
			public Action OnFinished;
			public Action OnFailed;
			public Callbacks.Callback Action;
			public bool Additive;
			public bool SceneIssued;
			public WWW Download;
		}

		private readonly List<Request> requests = new List<Request>();

		private readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

		private readonly HashSet<string> bundlesToUnload = new HashSet<string>();

		private readonly Dictionary<string, int> cachedVersions = new Dictionary<string, int>();

		private SceneInfo currentScene;

		private int filesTotal;

		private int filesLoaded;

		private int filesFailed;

		private int bytesLoaded;

		private int bytesTarget;

		public ResourceLoader() {
		}

		///////////////////////////////////////////////////////////////////////////
		// assets

		/// <summary>
		/// The asset at a path below Assets, with its extension, from the loaded bundles or else
		/// from Resources; null (logged) when neither has it.
		/// </summary>
		public static UnityEngine.Object A(ScreenContext context, string path) {
			ResourceLoader loader = SceneState.TickGuarded<ResourceLoader>();
			UnityEngine.Object asset = loader != null ? loader.LoadFromBundle(null, path) : null;
			if (asset == null) {
				asset = Resources.Load(StripExtension(path));
			}
			if (asset == null) {
				Core.Logger.a("ResourceLoader: asset '" + path + "' not found" + (context != null ? " (for " + context.name + ")" : string.Empty), null);
			}
			return asset;
		}

		public static UnityEngine.Object Load(ScreenContext context, string path) {
			return A(context, path);
		}

		/// <summary>
		/// An asset of a loaded bundle (path below Assets); with no bundle name every loaded bundle
		/// whose folder holds the path is searched.
		/// </summary>
		public UnityEngine.Object LoadFromBundle(string bundleName, string path) {
			string normalized = path.Replace('\\', '/');
			foreach (KeyValuePair<string, AssetBundle> entry in this.bundles) {
				if (bundleName != null && entry.Key != bundleName) {
					continue;
				}
				string prefix = entry.Key + "/";
				if (!normalized.StartsWith(prefix, StringComparison.Ordinal)) {
					continue;
				}
				string name = normalized.Substring(prefix.Length);
				if (entry.Value.Contains(name)) {
					return entry.Value.Load(name);
				}
			}
			return null;
		}

		/// <summary>
		/// The asset at a project path ("Assets/..."), read from the Assets folder itself.
		/// </summary>
		public static UnityEngine.Object LoadProjectAsset(string assetPath) {
			const string prefix = "Assets/";
			string name = assetPath.Replace('\\', '/');
			if (name.StartsWith(prefix, StringComparison.Ordinal)) {
				name = name.Substring(prefix.Length);
			}
			AssetBundle project = AssetBundle.CreateFromFile(Application.dataPath);
			if (project == null || !project.Contains(name)) {
				return null;
			}
			return project.Load(name);
		}

		/// <summary>
		/// The names (paths below Assets) of all files in a loaded bundle, or null when the bundle
		/// is not loaded.
		/// </summary>
		public string[] GetBundleFileNames(string bundleName, bool logErrors) {
			AssetBundle bundle;
			if (!this.bundles.TryGetValue(bundleName, out bundle)) {
				if (logErrors) {
					Core.Logger.LogError("ResourceLoader.GetBundleFileNames: bundle " + bundleName + " is not loaded");
				}
				return null;
			}
			return bundle.GetAllAssetNames().Select(x => bundleName + "/" + x).ToArray();
		}

		/// <summary>
		/// The version of a bundle loaded from the download cache, -1 when it is not loaded from
		/// there: a newer version of a loaded bundle is only reached after a restart.
		/// </summary>
		public int g(string bundleName) {
			int version;
			return this.cachedVersions.TryGetValue(bundleName, out version) ? version : -1;
		}

		public SceneInfo w() {
			return this.currentScene;
		}

		/// <summary>
		/// Marks a loaded bundle to be unloaded by the next Z().
		/// </summary>
		public void H(string bundleName) {
			if (this.bundles.ContainsKey(bundleName)) {
				this.bundlesToUnload.Add(bundleName);
			}
		}

		/// <summary>
		/// Unloads the bundles marked with H().
		/// </summary>
		public static void Z() {
			ResourceLoader loader = SceneState.TickGuarded<ResourceLoader>();
			if (loader == null) {
				return;
			}
			foreach (string name in loader.bundlesToUnload) {
				AssetBundle bundle;
				if (loader.bundles.TryGetValue(name, out bundle)) {
					bundle.Unload(false);
					loader.bundles.Remove(name);
					loader.cachedVersions.Remove(name);
					Core.Logger.B(LogCat.STREAMING, "ResourceLoader: bundle " + name + " unloaded", null);
				}
			}
			loader.bundlesToUnload.Clear();
		}

		public static void UnloadUnusedAssets() {
			Resources.UnloadUnusedAssets();
		}

		public static void UnloadUnused() {
			UnloadUnusedAssets();
		}

		public static string StripExtension(string path) {
			string extension = Path.GetExtension(path);
			return string.IsNullOrEmpty(extension) ? path : path.Substring(0, path.Length - extension.Length);
		}

		///////////////////////////////////////////////////////////////////////////
		// requests

		/// <summary>
		/// Loads a bundle for a state.
		/// </summary>
		public void A(SceneState owner, string bundleName, Action onFinished, Action onFailed) {
			this.AddRequest(new Request { Owner = owner, Name = bundleName, Kind = RequestKind.Bundle, OnFinished = onFinished, OnFailed = onFailed });
		}

		/// <summary>
		/// Loads a scene for a state, as the level or added to it.
		/// </summary>
		public void A(SceneState owner, string sceneName, Action onFinished, Action onFailed, bool additive) {
			this.AddRequest(new Request { Owner = owner, Name = sceneName, Kind = RequestKind.Scene, OnFinished = onFinished, OnFailed = onFailed, Additive = additive });
		}

		/// <summary>
		/// Runs an action once nothing else is loading; an action that returns false is run again
		/// the next frame.
		/// </summary>
		public void A(SceneState owner, string actionName, Callbacks.Callback action, Action onFinished, Action onFailed) {
			this.AddRequest(new Request { Owner = owner, Name = actionName, Kind = RequestKind.PostAction, Action = action, OnFinished = onFinished, OnFailed = onFailed });
		}

		/// <summary>
		/// Drops a state's pending bundle request.
		/// </summary>
		public void A(SceneState owner, string bundleName) {
			this.requests.RemoveAll(x => x.Owner == owner && x.Kind == RequestKind.Bundle && x.Name == bundleName);
		}

		/// <summary>
		/// Drops a state's pending scene request.
		/// </summary>
		public void a(SceneState owner, string sceneName) {
			this.requests.RemoveAll(x => x.Owner == owner && x.Kind == RequestKind.Scene && x.Name == sceneName);
		}

		/// <summary>
		/// Drops a pending post-loading action.
		/// </summary>
		public void A(Callbacks.Callback action) {
			this.requests.RemoveAll(x => x.Kind == RequestKind.PostAction && x.Action == action);
		}

		/// <summary>
		/// Drops every pending request of a state (when it is deactivated).
		/// </summary>
		public static void A(SceneState owner) {
			ResourceLoader loader = SceneState.TickGuarded<ResourceLoader>();
			if (loader == null || loader == owner) {
				return;
			}
			loader.requests.RemoveAll(x => x.Owner == owner);
		}

		/// <summary>
		/// Bytes downloaded and to download (the sizes the version history gives) since loading last
		/// went idle, pending and failed requests.
		/// </summary>
		public void GetProgress(out int loaded, out int target, out int pending, out int failed) {
			loaded = this.bytesLoaded;
			target = this.bytesTarget;
			pending = this.requests.Count;
			failed = this.filesFailed;
		}

		/// <summary>
		/// Bytes as in GetProgress, and bundles and scenes loaded of those asked for since loading
		/// last went idle.
		/// </summary>
		public void A(out int loaded, out int total, out int loadedFiles, out int totalFiles) {
			loaded = this.bytesLoaded;
			total = this.bytesTarget;
			loadedFiles = this.filesLoaded;
			totalFiles = this.filesTotal;
		}

		public override void Tick() {
			base.Tick();
			if (this.requests.Count == 0) {
				this.filesTotal = 0;
				this.filesLoaded = 0;
				this.filesFailed = 0;
				this.bytesLoaded = 0;
				this.bytesTarget = 0;
				return;
			}
			Request bundle = this.requests.FirstOrDefault(x => x.Kind == RequestKind.Bundle);
			if (bundle != null) {
				bool? loaded = this.LoadBundle(bundle);
				if (loaded.HasValue) {
					this.Complete(bundle, loaded.Value);
				}
				return;
			}
			Request scene = this.requests.FirstOrDefault(x => x.Kind == RequestKind.Scene);
			if (scene != null) {
				this.StepScene(scene);
				return;
			}
			foreach (Request action in this.requests.Where(x => x.Kind == RequestKind.PostAction).ToList()) {
				bool done;
				try {
					done = action.Action();
				} catch (Exception e) {
					Core.Logger.LogException("ResourceLoader: post-loading action " + action.Name + " failed", e, null);
					this.Complete(action, false);
					continue;
				}
				if (done) {
					this.Complete(action, true);
				}
			}
		}

		private void AddRequest(Request request) {
			this.requests.Add(request);
			if (request.Kind != RequestKind.PostAction) {
				this.filesTotal++;
			}
			if (request.Kind == RequestKind.Bundle && !this.bundles.ContainsKey(request.Name)) {
				string url;
				int version;
				int size;
				this.FindBundle(request.Name, out url, out version, out size);
				this.bytesTarget += size;
			}
		}

		/// <summary>
		/// A scene is loaded in one frame and counts as loaded the frame after.
		/// </summary>
		private void StepScene(Request scene) {
			if (scene.SceneIssued) {
				if (!scene.Additive) {
					this.currentScene = new SceneInfo { Name = scene.Name, ResourcePath = scene.Name };
				}
				this.Complete(scene, true);
				Core.ControlNode.RaiseRootEvent(new SceneChangedEvent(), true);
				return;
			}
			scene.SceneIssued = true;
			Core.Logger.B(LogCat.STREAMING, "ResourceLoader: loading scene " + scene.Name + (scene.Additive ? " (additive)" : string.Empty), null);
			if (scene.Additive) {
				Application.LoadLevelAdditive(scene.Name);
			} else {
				Application.LoadLevel(scene.Name);
			}
		}

		/// <summary>
		/// The folder a bundle loads from: where the version history names it, its folder in the
		/// download cache (version: the one named), with the URL and size to download when the cache
		/// lacks it (else null and 0); otherwise the Assets folder's (version -1).
		/// </summary>
		private string FindBundle(string name, out string url, out int version, out int size) {
			UpdateManager updates = SceneState.TickGuarded<UpdateManager>();
			if (updates == null || !updates.GetActivationLevel() || !updates.TryGetBundle(name, out url, out version, out size)) {
				url = null;
				version = -1;
				size = 0;
				return Path.Combine(Application.dataPath, name);
			}
			string path = Path.Combine(Core.Logger.c(), UpdateManager.VersionsFolder, name + UpdateManager.VersionSeparator + version);
			if (Directory.Exists(path)) {
				url = null;
				size = 0;
			}
			return path;
		}

		/// <summary>
		/// Loads a bundle, downloading it into the download cache first where FindBundle gives a
		/// URL (null while the download runs).
		/// </summary>
		private bool? LoadBundle(Request request) {
			string name = request.Name;
			if (this.bundles.ContainsKey(name)) {
				this.bundlesToUnload.Remove(name);
				return true;
			}
			string url;
			int version;
			int size;
			string path = this.FindBundle(name, out url, out version, out size);
			if (url != null) {
				if (request.Download == null) {
					Core.Logger.B(LogCat.STREAMING, "ResourceLoader: downloading bundle " + name + ", version " + version + " from " + url, null);
					request.Download = new WWW(url);
					return null;
				}
				if (!request.Download.isDone) {
					return null;
				}
				WWW download = request.Download;
				request.Download = null;
				this.bytesLoaded += size;
				if (download.error != null || !Unpack(download.bytes, name, path)) {
					Core.Logger.LogError("ResourceLoader: download of bundle " + name + " from " + url + " failed: " + download.error);
					return false;
				}
			}
			AssetBundle bundle = AssetBundle.CreateFromFile(path);
			if (bundle == null) {
				Core.Logger.LogError("ResourceLoader: bundle " + name + " not found in " + Path.GetDirectoryName(path));
				return false;
			}
			this.bundles.Add(name, bundle);
			if (version >= 0) {
				this.cachedVersions[name] = version;
			}
			Core.Logger.B(LogCat.STREAMING, "ResourceLoader: bundle " + name + " loaded", null);
			return true;
		}

		/// <summary>
		/// Unpacks a downloaded bundle into its cache folder, in place of the bundle's other
		/// versions; false when the data is no bundle.
		/// </summary>
		private static bool Unpack(byte[] data, string name, string folder) {
			try {
				Directory.CreateDirectory(folder);
				foreach (string old in Directory.GetDirectories(Path.GetDirectoryName(folder), name + UpdateManager.VersionSeparator + "*").Where(x => x != folder)) {
					Directory.Delete(old, true);
				}
				System.Formats.Tar.TarFile.ExtractToDirectory(new MemoryStream(BundleCompression.A(data)), folder, true);
				return true;
			} catch (Exception e) {
				Core.Logger.LogException("ResourceLoader: bundle " + name + " unreadable", e, null);
				Directory.Delete(folder, true);
				return false;
			}
		}

		private void Complete(Request request, bool success) {
			this.requests.Remove(request);
			if (request.Kind != RequestKind.PostAction) {
				if (success) {
					this.filesLoaded++;
				} else {
					this.filesFailed++;
				}
			}
			Action callback = success ? request.OnFinished : request.OnFailed;
			if (callback != null) {
				callback();
			}
		}
	}
}
