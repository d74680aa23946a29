namespace App.Gameplay
{
    using ProtoBuf;

    /// <summary>
    /// Protobuf field 2 is part of the uploaded race format.
    /// </summary>
    [ProtoContract]
    public class PhysicsSettings
    {
        [ProtoMember(2)]
        public float Speed;

        public PhysicsSettings()
        {
        }
    }
}
