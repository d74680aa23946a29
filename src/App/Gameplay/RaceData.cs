/*
 * Describes one race and converts it to and from Base64 protobuf text. CreateSerializedString
 * stamps Version 1, serializes through the default runtime model and returns an empty string on
 * failure. CreateFromString decodes as the requested type and returns null for non-RaceData types,
 * empty input, decoding errors, a result of the wrong type, or Version below 1. RaceRecord is
 * declared as a subtype under tag 10, so derived instances round-trip with their extra fields.
 */
namespace App.Gameplay
{
    using Core;
    using ProtoBuf;
    using ProtoBuf.Meta;
    using System;
    using System.IO;

    [ProtoContract, ProtoInclude(10, typeof(App.Achievements.RaceRecord))]
    public class RaceData
    {
        [ProtoMember(1)]
        public int Credit;
        [ProtoMember(5)]
        public PhysicsSettings Physics;
        /// <summary>
        /// Serialization writes 1 into Version and loading rejects anything lower, which matches
        /// this value.
        /// </summary>
        public const int CurrentVersion = 1;
        [ProtoMember(3)]
        public int OperatingSystem;
        [ProtoMember(4)]
        public int PhysicsVersion;
        [ProtoMember(7)]
        public int DataType2;
        /// <summary>
        /// Backing field for Version, which is serialized under tag 8 through the property.
        /// </summary>
        private int version;
        [ProtoMember(6)]
        public TrackInfo Track;
        [ProtoMember(9)]
        public int OverallTime;

        public RaceData()
        {
        }

        public RaceData(DataType dataType, int credit, TrackInfo track, PhysicsSettings physics)
        {
            // The enum is stored as a plain int, so DataType2 holds values such as 5 for
            // DATATYPE_CASH.
            this.DataType2 = (int) dataType;
            this.Credit = credit;
            this.Track = track;
            this.Physics = physics;
        }

        public virtual string CreateSerializedString()
        {
            // The version is stamped on every call, even when serialization then fails.
            this.Version = 1;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The default runtime model serializes the object's actual type, so a
                    // RaceRecord instance keeps its subtype data.
                    RuntimeTypeModel.Default.Serialize(stream, this);
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
            catch (Exception exception)
            {
                Logger.A("RaceData.CreateSerializedString failed:", exception, null);
                // InnerException is logged only when present.
                if (exception.InnerException != null)
                {
                    Logger.a("InnerException:\n" + exception.InnerException.Message, null);
                }
            }
            // TryCreateFromString treats this empty string as a failure, so a failed save cannot
            // be loaded back by mistake.
            return string.Empty;
        }

        public override string ToString()
        {
            return ("RaceData: OperatingSystem=" + this.OperatingSystem + " Credit=" + this.Credit + " PhysicsVersion=" + this.PhysicsVersion + " DataType=" + this.DataType2 + " OverallTime=" + this.OverallTime);
        }

        protected static T CreateFromString<T>(string encodedString) where T : class
        {
            T local;
            // Types outside RaceData and empty input are rejected before any decoding.
            if (!typeof(RaceData).IsAssignableFrom(typeof(T)) || string.IsNullOrEmpty(encodedString))
            {
                return default(T);
            }
            RaceData ir = null;
            try
            {
                byte[] buffer = Convert.FromBase64String(encodedString);
                MemoryStream stream = new MemoryStream(buffer);
                // Passing typeof(T) makes the model build the requested subtype.
                ir = (RaceData) RuntimeTypeModel.Default.Deserialize(stream, null, typeof(T));
            }
            catch (Exception exception)
            {
                Logger.b(exception.Message, null);
                return default(T);
            }
            local = ir as T;
            if (local == null)
            {
                Logger.b("CreateFromString failed.", null);
                return default(T);
            }
            // Data whose tag 8 was never written decodes with Version 0 and is rejected here.
            if (ir.Version < 1)
            {
                Logger.b("CreateFromString wrong version: " + ir.Version, null);
                return default(T);
            }
            return local;
        }

        public static bool TryCreateFromString(string encodedString, out RaceData raceData)
        {
            raceData = CreateFromString<RaceData>(encodedString);
            return (raceData != null);
        }

        /// <summary>
        /// The setter is protected, so outside code changes the version only through
        /// CreateSerializedString or deserialization.
        /// </summary>
        [ProtoMember(8)]
        public int Version
        {
            get
            {
                return this.version;
            }
            protected set
            {
                this.version = value;
            }
        }

        /// <summary>
        /// Numeric values are persisted in DataType2, so renumbering them changes the meaning of
        /// stored races.
        /// </summary>
        public enum DataType
        {
            DATATYPE_BROADCAST = 4,
            DATATYPE_CASH = 5,
            DATATYPE_DUEL = 6,
            DATATYPE_NONE = -1,
            DATATYPE_QUALIFYING = 1,
            DATATYPE_QUANTITY = 7,
            DATATYPE_TOURNAMENT = 2,
            DATATYPE_TOURNAMENT_CLOSED = 3,
            DATATYPE_TRAINING = 0
        }
    }
}
