/*
 * Keeps a player's tournament medals, triggered achievements and collectible achievements together
 * as one protobuf message, and moves it to and from the current offline profile as a Base64
 * string. Save serializes the container, writes the string to the profile's Achievements.Encoded,
 * marks the profile as having received achievements and then calls the store's ae(). Load reads
 * that string back and returns an empty container when the string is null or empty, or when
 * decoding fails. Both methods log failures and never rethrow them.
 */
namespace App.Gameplay
{
    using App.States;
    using ProtoBuf;
    using Startup;
    using System;
    using System.Collections.Generic;
    using System.IO;

    [ProtoContract]
    public class AchievementContainer
    {
        /// <summary>
        /// Tags 1 to 3 identify the lists in strings that are already saved. Renumbering them stops
        /// existing profiles from decoding.
        /// </summary>
        [ProtoMember(1)]
        public List<Client.TournamentMedal> TournamentAchievements = new List<Client.TournamentMedal>();
        [ProtoMember(2)]
        public List<Client.TriggeredAchievement> TriggeredAchievements = new List<Client.TriggeredAchievement>();
        [ProtoMember(3)]
        public List<Client.CollectibleAchievement> CollectibleAchievements = new List<Client.CollectibleAchievement>();

        public AchievementContainer()
        {
        }

        public void ClearAll()
        {
            this.TournamentAchievements.Clear();
            this.CollectibleAchievements.Clear();
            this.TriggeredAchievements.Clear();
        }

        public void Save()
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    ProtoBuf.Serializer.Serialize<AchievementContainer>(stream, this);
                    string str = Convert.ToBase64String(stream.ToArray());
                    Core.Logger.A(LogCat.ACHIEVEMENTS, "saving achievements to profile");
                    SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile().Achievements.Encoded = str;
                    // AchievementManager.RecordAchievement grants credit only once this flag is
                    // true. The first save into a profile therefore enables rewards for later
                    // fetches.
                    SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile().ReceivedAchievements = true;
                    SceneState.aM<OfflineProfileStore>().ae();
                }
            }
            catch (Exception exception)
            {
                // On failure nothing is written, so the profile keeps its previous encoded string
                // and flag.
                Core.Logger.A(LogCat.ACHIEVEMENTS, "AchievementManager.CreateSerializedString failed:", exception, null);
                // Like Load, this falls back to the exception's own message when there is no
                // inner exception.
                Core.Logger.a(LogCat.ACHIEVEMENTS, "InnerException:\n" + ((exception.InnerException != null) ? exception.InnerException.Message : exception.Message), null);
            }
        }

        public static AchievementContainer Load()
        {
            string encoded;
            encoded = SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile().Achievements.Encoded;
            AchievementContainer local;
            try
            {
                AchievementContainer o = null;
                // A profile that has never saved gets a fresh empty container without any log
                // line.
                if (string.IsNullOrEmpty(encoded))
                {
                    return new AchievementContainer();
                }
                // Malformed Base64 (FormatException) and protobuf decoding errors both land in the
                // catch below.
                byte[] buffer = Convert.FromBase64String(encoded);
                MemoryStream source = new MemoryStream(buffer);
                o = ProtoBuf.Serializer.Deserialize<AchievementContainer>(source);
                Core.Logger.A(LogCat.ACHIEVEMENTS, "Successfully loaded achievements from profile");
                return o;
            }
            catch (Exception exception)
            {
                Core.Logger.A(LogCat.ACHIEVEMENTS, "Achievements.Load(): deserialization failed:", exception, null);
                string message = (exception.InnerException != null) ? exception.InnerException.Message : exception.Message;
                Core.Logger.a(LogCat.ACHIEVEMENTS, "Achievements:\n" + message, null);
                Core.Logger.A(LogCat.ACHIEVEMENTS, "returning empty Achievements");
                // A corrupt string yields an empty container instead of an exception. The bad
                // string stays in the profile until the next Save overwrites it.
                local = new AchievementContainer();
            }
            return local;
        }
    }
}
