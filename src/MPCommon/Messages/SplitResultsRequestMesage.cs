/*
 * Requests the split results for one Index, serialized as a single short and read back the same
 * way.
 */
using System;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class SplitResultsRequestMesage : IMPNetSerializable
    {
        public short Index { get; set; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(Index);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            Index = r.GetShort();
        }
    }
}
