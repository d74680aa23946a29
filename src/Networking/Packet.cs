namespace Networking {
    /// <summary>
    /// A unit of data passed through an IPacketSink.
    /// </summary>
    public class Packet {
    }
}
