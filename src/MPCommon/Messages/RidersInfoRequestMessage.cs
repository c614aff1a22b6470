/*
 * Lists the user ids whose rider profiles are wanted, written as an int count followed by that
 * many int ids. The list is created lazily by AddRiderId or Deserialize and may be null;
 * HasRiderIds and Serialize treat null as empty.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class RidersInfoRequestMessage : IMPNetSerializable, IRecyclable
    {
        public List<int> RiderIds { get; set; }

        public bool HasRiderIds => RiderIds != null && RiderIds.Count > 0;

        public void Recycle()
        {
            if (HasRiderIds)
            {
                RiderIds.Clear();
            }
        }

        public void AddRiderId(int id)
        {
            if (RiderIds == null)
            {
                RiderIds = new List<int>();
            }

            RiderIds.Add(id);
        }

        public void Serialize(NetDataWriter w, uint version)
        {
            var count = RiderIds?.Count ?? 0;
            w.Put(count);

            if (count > 0)
            {
                foreach (var id in RiderIds)
                {
                    w.Put(id);
                }
            }
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            var count = r.GetInt();
            // The count is capped by the bytes that remain, so a corrupt count can neither read
            // past the packet nor size a huge list. For example, a claimed 1000 ids with 12 bytes
            // left reads 3.
            var maxCount = r.AvailableBytes / sizeof(int);
            if (count > maxCount)
            {
                count = maxCount;
            }

            if (count > 0)
            {
                if (RiderIds == null)
                {
                    RiderIds = new List<int>(count);
                }
                else
                {
                    RiderIds.Clear();
                }

                for (int i = 0; i < count; ++i)
                {
                    RiderIds.Add(r.GetInt());
                }
            }
        }
    }
}
