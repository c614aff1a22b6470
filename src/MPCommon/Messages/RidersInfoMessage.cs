/*
 * Carries a list of rider profiles. Serialize and Deserialize pass the list through the versioned
 * collection helpers, and Recycle empties it so the message object can be reused.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class RidersInfoMessage : IMPNetSerializable, IRecyclable
    {
        public List<RiderInfo> Riders { get; } = new List<RiderInfo>();

        public void Recycle() =>  Riders.Clear();

        public void Serialize(NetDataWriter w, uint version)
        {
            w.PutCollection(version, Riders);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            r.GetCollection(version, Riders);
        }
    }
}
