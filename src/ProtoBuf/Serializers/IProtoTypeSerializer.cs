/*
 * Serializer that reports whether it has a callback of a given type and invokes that callback on a
 * value.
 */
using ProtoBuf.Meta;

namespace ProtoBuf.Serializers
{
    internal interface IProtoTypeSerializer : IProtoSerializer
    {
        bool HasCallbacks(TypeModel.CallbackType callbackType);

        void Callback(object value, TypeModel.CallbackType callbackType);
    }
}
