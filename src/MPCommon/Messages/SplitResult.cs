/*
 * Pairs a rider id with a time and serializes them as an int followed by a uint, 8 bytes per
 * result.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class SplitResult : IMPNetSerializable
    {
        public int RiderId { get; set; }
        public uint Time { get; set; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(RiderId);
            w.Put(Time);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            RiderId = r.GetInt();
            Time = r.GetUInt();
        }
    }
}
