/*
 * Protobuf message holding Speed at tag 2, with RiderAppearance serialized as a subtype under tag
 * 10.
 */
namespace App.Gameplay
{
    using ProtoBuf;

    [ProtoContract, ProtoInclude(10, typeof(App.Achievements.RiderAppearance))]
    public class PhysicsSettings
    {
        [ProtoMember(2)]
        public float Speed;

        public PhysicsSettings()
        {
        }
    }
}
