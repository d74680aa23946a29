/*
 * Keeps the offline achievement profiles, one per nickname, inside the persisted
 * XmlOfflineProfiles config. The current offline profile is the one whose nickname equals the
 * current online profile's nickname from ProfileStore. A profile that does not exist yet is
 * created on demand: first by renaming an entry flagged as default, else by deriving one from
 * DefaultProfile.
 */
using System.Collections.Generic;

using Magic.Game.Common.Profile;

using Ads;
using Startup;

namespace App.States
{
	public class OfflineProfileStore : PersistentConfig<XmlOfflineProfiles>
	{
		#region Public

		public XmlOfflineProfile GetCurrentOfflineProfile()
		{
			// Replaces a null list so the lookups below can iterate it.
			if(GetConfig().ProfilList == null)
			{
				GetConfig().ProfilList = new List<XmlOfflineProfile>();
			}

			string nickname = SceneState.aM<ProfileStore>().GetCurrentProfile().Player.Nickname;
			// Exact, case-sensitive match on the current online nickname.
			XmlOfflineProfile profile = GetConfig().ProfilList.Find(p => p.Nickname.Equals(nickname));
			if(profile == null)
			{
				profile = this.GetOrCreateProfile(nickname);
			}
			return profile;
		}

		public XmlOfflineProfile GetDefaultOfflineProfile()
		{
			if(GetConfig() == null)
			{
				global::Core.Logger.j();
				return null;
			}
			return GetConfig().DefaultProfile;
		}

		public XmlOfflineProfile GetOrCreateProfile(string nickname)
		{
			XmlOfflineProfile profile = null;
			// Expects ProfilList to be non-null. GetCurrentOfflineProfile ensures this, while
			// direct callers such as ProfileStore.LoginOrCreate rely on the list's field
			// initializer.
			for(int i = 0; i < GetConfig().ProfilList.Count; i++)
			{
				if(GetConfig().ProfilList[i].Nickname == nickname)
				{
					profile = GetConfig().ProfilList[i];
					break;
				}
			}

			if(profile == null)
			{
				// A "DefaultUser" entry is renamed in place rather than copied, so the first real
				// nickname takes over that entry's achievements.
				profile = this.reuseDefaultProfile(nickname);
				if(profile == null)
				{
					// The new profile is a copy of DefaultProfile. If no default exists this
					// returns null, and nothing is added to the list.
					profile = this.DumpTree(nickname);
					if(profile != null)
					{
						GetConfig().ProfilList.Add(profile);
					}
				}
			}
			return profile;
		}

		public virtual XmlOfflineProfile DumpTree(string nickname)
		{
			XmlOfflineProfile defaultProfile = GetDefaultOfflineProfile();
			if(defaultProfile == null)
			{
				global::Core.Logger.j();
				return null;
			}

			XmlOfflineProfile profile = global::Core.Logger.a<XmlOfflineProfile>(defaultProfile);
			profile.Nickname = nickname;
			return profile;
		}

		/// <summary>
		/// Renames the profile matching the current online nickname. For example, with online
		/// nickname "A", a call with "B" turns offline profile "A" into "B".
		/// </summary>
		public XmlOfflineProfile OnSceneLoadFailed(string nickname)
		{
			return this.setNickname(GetCurrentOfflineProfile(), nickname);
		}

		#endregion

		#region Private

		private XmlOfflineProfile setNickname(XmlOfflineProfile profile, string nickname)
		{
			profile.Nickname = nickname;
			return profile;
		}

		private XmlOfflineProfile reuseDefaultProfile(string nickname)
		{
			for(int i = 0; i < GetConfig().ProfilList.Count; i++)
			{
				if(GetConfig().ProfilList[i].IsDefaultProfile)
				{
					return this.setNickname(GetConfig().ProfilList[i], nickname);
				}
			}
			return null;
		}

		#endregion
	}
}
