namespace App.Gameplay
{
    using ProtoBuf;
    using System;

    /// <summary>
    /// Field numbers are out of declaration order on purpose. Version is 3 and code is 2, and the
    /// numbers define the wire format.
    /// </summary>
    [ProtoContract]
    public class TrackInfo
    {
        [ProtoMember(1)]
        public string TrackName = string.Empty;
        [ProtoMember(3)]
        public int Version = 1;
        [ProtoMember(2)]
        public string TrackCode = string.Empty;

        public TrackInfo()
        {
        }

        /// <summary>
        /// The player's nickname (TrackName), the name the race screens use.
        /// </summary>
        public string aob
        {
            get { return this.TrackName; }
        }

        /// <summary>
        /// The player's home location (Version), the name the race screens use.
        /// </summary>
        public int aoa
        {
            get { return this.Version; }
        }
    }
}
