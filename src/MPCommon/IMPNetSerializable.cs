using LiteNetLib.Utils;

namespace MPCommon
{
    /// <summary>
    /// Like LiteNetLib's INetSerializable, with the peer's protocol version passed along.
    /// </summary>
    public interface IMPNetSerializable
    {
        void Serialize(NetDataWriter w, uint version);
        void Deserialize(NetDataReader r, uint version);
    }
}
