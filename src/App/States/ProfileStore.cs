/*
 * Manages the list of login profiles in the persisted XmlProfiles config, with CurrentProfile as
 * the selected index. Logins select or append a profile, selection moves cyclically, and removal
 * keeps the index in range. Each login or removal raises a ProfileChangedMessage through
 * ControlNode.RaiseRootEvent, which AdOverrideState listens for. Logins also make sure
 * OfflineProfileStore holds a matching offline profile.
 */
using Magic.Game.Common.Profile;

using Core;

using Ads;
using Startup;

namespace App.States
{
	public class ProfileStore : PersistentConfig<XmlProfiles>
	{
		#region Public

		public XmlProfile GetCurrentProfile()
		{
			if(GetConfig().ProfilList == null || GetConfig().ProfilList.Count == 0)
			{
				base.OnChildRemoved((XmlProfiles)null);
			}

			// Clamps the stored index into 0..Count-1 before reading. For example, CurrentProfile
			// 5 with 3 profiles is rewritten as 2.
			GetConfig().CurrentProfile = UnityEngine.Mathf.Clamp(GetConfig().CurrentProfile, 0, GetConfig().ProfilList.Count - 1);
			return GetConfig().ProfilList[GetConfig().CurrentProfile];
		}

		/// <summary>
		/// For an existing nickname (case-sensitive match), that profile becomes current and its
		/// password is replaced. Otherwise a new profile is appended and selected, and every
		/// "DefaultUser" profile is removed.
		/// </summary>
		public virtual XmlProfile LoginOrCreate(string nickname, string password)
		{
			XmlProfile profile = null;
			for(int i = 0; i < GetConfig().ProfilList.Count; i++)
			{
				if(GetConfig().ProfilList[i].Player.Nickname == nickname)
				{
					GetConfig().CurrentProfile = i;
					profile = GetConfig().ProfilList[i];
					profile.Player.Password = password;
					break;
				}
			}

			ProfileChangedMessage message = new ProfileChangedMessage();
			if(profile == null)
			{
				GetConfig().ProfilList.Add(new XmlProfile(nickname, password));
				GetConfig().CurrentProfile = GetConfig().ProfilList.Count - 1;
				// Runs after the new profile is selected, so the index correction in
				// removeDefaultProfiles keeps pointing at it; that is why the profile is re-read
				// on the next line. Example: [DefaultUser, A] plus B gives index 2, and removing
				// DefaultUser shifts the index to 1, still B.
				this.removeDefaultProfiles();
				profile = GetConfig().ProfilList[GetConfig().CurrentProfile];
				message.IsNewlyCreated = true;
			}

			// Raised for both found and created profiles; only a created one sets IsNewlyCreated.
			ControlNode.RaiseRootEvent(message, true);
			SceneState.aM<OfflineProfileStore>().GetOrCreateProfile(nickname);
			return profile;
		}

		public XmlProfile SelectNextProfile()
		{
			// Wraps forward, so with 3 profiles index 2 moves to 0. Requires a non-empty list,
			// since the modulo divides by Count.
			GetConfig().CurrentProfile = (GetConfig().CurrentProfile + 1) % GetConfig().ProfilList.Count;
			return GetCurrentProfile();
		}

		public XmlProfile SelectPreviousProfile()
		{
			// Adding Count before the modulo keeps the value non-negative, so with 3 profiles
			// index 0 moves to 2.
			GetConfig().CurrentProfile = (GetConfig().CurrentProfile - 1 + GetConfig().ProfilList.Count) % GetConfig().ProfilList.Count;
			return GetCurrentProfile();
		}

		public bool HasNonDefaultProfile()
		{
			// Reads the config field directly, so an unloaded or empty config yields false.
			if(config == null || config.ProfilList == null || config.ProfilList.Count <= 0)
				return false;

			return config.ProfilList.Find(p => !p.IsDefaultProfile) != null;
		}

		public void RemoveCurrentProfile()
		{
			this.OnChildRemoved(GetCurrentProfile());
		}

		public void OnChildRemoved(XmlProfile profile)
		{
			if(profile == null)
				return;

			GetConfig().ProfilList.Remove(profile);
			if(GetConfig().ProfilList.Count > 0)
			{
				// Example: with 3 profiles and index 2, removing one leaves Count 2 and index 0.
				// When the list becomes empty, the index is left as it was.
				GetConfig().CurrentProfile %= GetConfig().ProfilList.Count;
			}

			ControlNode.RaiseRootEvent(new ProfileChangedMessage(), true);
		}

		public virtual XmlProfile UpdateCurrentCredentials(string nickname, string password)
		{
			// Must run before Player.Nickname changes, because the offline lookup matches on the
			// current online nickname and would not find the old entry afterwards.
			SceneState.aM<OfflineProfileStore>().OnSceneLoadFailed(nickname);

			XmlProfile profile = GetConfig().ProfilList[GetConfig().CurrentProfile];
			profile.Player.Nickname = nickname;
			profile.Player.Password = password;
			return profile;
		}

		#endregion

		#region Private

		/// <summary>
		/// Walks forward and steps i back after each RemoveAt, so the element shifted into slot i
		/// is checked too. CurrentProfile is decremented for each removal before it, so it keeps
		/// naming the same profile.
		/// </summary>
		private void removeDefaultProfiles()
		{
			for(int i = 0; i < GetConfig().ProfilList.Count; i++)
			{
				if(GetConfig().ProfilList[i].IsDefaultProfile)
				{
					GetConfig().ProfilList.RemoveAt(i);
					if(i < GetConfig().CurrentProfile)
					{
						GetConfig().CurrentProfile--;
					}
					i--;
				}
			}
		}

		#endregion

		public class ProfileChangedMessage
		{
			public bool IsNewlyCreated;
		}
	}
}
