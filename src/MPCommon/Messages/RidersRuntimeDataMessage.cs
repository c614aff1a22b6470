/*
 * Carries runtime data for several riders as one collection, written and read through the
 * versioned collection helpers. Recycle clears the list so the same message object can be filled
 * again.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class RidersRuntimeDataMessage : IMPNetSerializable, IRecyclable
    {
        public List<RiderRuntimeData> RidersData { get; } = new List<RiderRuntimeData>();

        public void Recycle() => RidersData.Clear();

        public void Serialize(NetDataWriter w, uint version)
        {
            w.PutCollection(version, RidersData);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            r.GetCollection(version, RidersData);
        }
    }
}
