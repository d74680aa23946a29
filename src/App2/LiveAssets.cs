/*
 * Downloads an asset archive from the update server, decodes it into a shared ProfileData and
 * answers byte lookups from it and from any archives added later. OnActivate starts a download and
 * registers OnSyncCompleted to call Download again, and those calls do nothing once IsLoaded is
 * set. Tick polls the pending request each frame. On completion it stores and may cache the
 * archive, raises LiveAssetsUpdated, then runs the queued callbacks with a failure flag.
 * OnBundleLoadFailed is static and reads the shared archive, which falls back to the local cache
 * or an empty archive when no download has finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App2
{
	public class LiveAssets : Startup.SceneState
	{
		/// <summary>
		/// Null while idle and set while a download is in flight; Download checks it so that a
		/// second request is not started.
		/// </summary>
		private UnityEngine.WWW request;

		/// <summary>
		/// The callbacks receive true on failure and false on success, and Tick clears them after
		/// each completed request.
		/// </summary>
		private event Action<bool> downloadFinished;

		public bool IsLoaded;

		public const string ArchiveFileName = "liveassets.par.bin";

		private const string StorageKey = "par";

		/// <summary>
		/// Static and filled by AddLiveAsset; FindAsset searches these in the order they were
		/// added, before the main archive.
		/// </summary>
		private static List<ProfileData> additionalArchives = new List<ProfileData>();

		private static ProfileData archive;

		public LiveAssets()
		{
		}

		/// <summary>
		/// False on the Windows web player and in the Windows editor, so there the archive is
		/// neither saved to nor read from local storage.
		/// </summary>
		private static bool CanCacheLocally
		{
			get
			{
				RuntimePlatform platform = UnityEngine.Application.platform;
				return platform != RuntimePlatform.WindowsWebPlayer && platform != RuntimePlatform.WindowsEditor;
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();
			this.Download(null);
			Startup.SceneState.TickGuarded<Startup.SyncManager>().OnChildRemoved(new Action<Startup.SyncManager>(this.OnSyncCompleted));
		}

		public override void Tick()
		{
			base.Tick();
			if (this.request == null)
			{
				return;
			}
			if (!this.request.isDone)
			{
				return;
			}
			if (this.request.error == null)
			{
				byte[] arg = ClientUpdate.fF.A(this.request.bytes);
				LiveAssets.archive = eO.A<ProfileData>(arg);
				// A null result is logged and not cached, but the steps below still run.
				if (LiveAssets.archive == null)
				{
					Core.Logger.a("failed to deserialize " + this.request.url, null);
				}
				else if (LiveAssets.CanCacheLocally)
				{
					new Startup.LocalStorage().SaveObject<ProfileData>(StorageKey, LiveAssets.archive);
				}
				Core.Logger.B(LogCat.NETWORK, string.Concat(new object[]
				{
					"received latest liveasset archive from ",
					this.request.url,
					" size=",
					this.request.bytes.Length
				}), null);
				this.IsLoaded = true;
				// The app configuration is reloaded only when it was loaded before and the code is
				// not running in the editor.
				if (App.Configuration.AppConfigLoader.IsLoaded && !UnityEngine.Application.isEditor)
				{
					App.Configuration.AppConfigLoader.Load(true);
				}
				Core.ControlNode.RaiseRootEvent(new LiveAssets.LiveAssetsUpdated(), true);
				if (this.downloadFinished != null)
				{
					this.downloadFinished(false);
				}
			}
			else
			{
				Core.Logger.B(LogCat.NETWORK, string.Format("failed to download liveasset archive '{0}', error='{1}'", this.request.url, this.request.error), null);
				if (this.downloadFinished != null)
				{
					this.downloadFinished(true);
				}
			}
			// Clearing both fields makes each callback fire only once and lets the next Download
			// call start a new request.
			this.downloadFinished = null;
			this.request = null;
		}

		/// <summary>
		/// Decodes the bytes the same way as a downloaded archive; if decoding fails, the result is
		/// logged and dropped.
		/// </summary>
		public void AddLiveAsset(byte[] q)
		{
			byte[] arg = ClientUpdate.fF.A(q);
			ProfileData profileData = eO.A<ProfileData>(arg);
			if (profileData == null)
			{
				Core.Logger.a("AddLiveAsset, failed to deserialize", null);
			}
			else
			{
				LiveAssets.additionalArchives.Add(profileData);
			}
		}

		/// <summary>
		/// The callback is queued before the checks, so a caller who arrives during an in-flight
		/// request is notified when Tick finishes it. If the archive is already loaded, the
		/// callback is also invoked at once with false.
		/// </summary>
		public void Download(Action<bool> q = null)
		{
			if (q != null)
			{
				this.downloadFinished += q;
			}
			if (this.request != null)
			{
				return;
			}
			if (this.IsLoaded)
			{
				if (q != null)
				{
					q(false);
				}
				return;
			}
			this.request = new UnityEngine.WWW(ClientUpdate.UpdateManager.GetServerBaseUrl() + "/" + LiveAssets.ArchiveFileName + "?r=" + ClientUpdate.UpdateManager.CreateSessionId());
		}

		/// <summary>
		/// Looks up q under versioned prefixes from the main bundle version down to 0, then under
		/// the bare name, and returns null if nothing matches. For example, with version 3 and q
		/// "ui.bin" it tries "3/ui.bin", "2/ui.bin", "1/ui.bin", "0/ui.bin" and then "ui.bin".
		/// </summary>
		public static byte[] OnBundleLoadFailed(string q)
		{
			if (LiveAssets.archive == null)
			{
				if (LiveAssets.CanCacheLocally)
				{
					LiveAssets.archive = new Startup.LocalStorage().b<ProfileData>(StorageKey);
				}
				if (LiveAssets.archive == null)
				{
					LiveAssets.archive = new ProfileData();
				}
			}
			int MainBundleVersion;
			if (UnityEngine.Application.isEditor)
			{
				// In the editor the search starts at version 1.
				MainBundleVersion = 1;
			}
			else
			{
				MainBundleVersion = ClientUpdate.ff.A().MainBundleVersion;
			}
			for (int i = MainBundleVersion; i >= 0; i--)
			{
				byte[] array = LiveAssets.FindAsset(i + "/" + q);
				if (array != null)
				{
					return array;
				}
			}
			return LiveAssets.FindAsset(q);
		}

		/// <summary>
		/// Added archives win over the main archive. This relies on archive being non-null, which
		/// OnBundleLoadFailed ensures before calling.
		/// </summary>
		private static byte[] FindAsset(string q)
		{
			foreach (ProfileData current in LiveAssets.additionalArchives)
			{
				byte[] result;
				if ((result = current.A(q)) != null)
				{
					return result;
				}
			}
			return LiveAssets.archive.A(q);
		}

		private void OnSyncCompleted(Startup.SyncManager q)
		{
			this.Download(null);
		}

		public class LiveAssetsUpdated
		{
			public LiveAssetsUpdated()
			{
			}
		}
	}
}
