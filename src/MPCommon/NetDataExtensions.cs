using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon
{
    /// <summary>
    /// A collection travels as its int count followed by each item.
    /// </summary>
    public static class NetDataExtensions
    {
        public static void PutCollection<T>(this NetDataWriter w, uint version, ICollection<T> items)
            where T : IMPNetSerializable
        {
            w.Put(items.Count);
            foreach (var item in items)
            {
                item.Serialize(w, version);
            }
        }

        /// <summary>
        /// Appends the read items to list.
        /// </summary>
        public static void GetCollection<T>(this NetDataReader r, uint version, List<T> list)
            where T : IMPNetSerializable, new()
        {
            int count = r.GetInt();
            for (int i = 0; i < count; ++i)
            {
                var item = new T();
                item.Deserialize(r, version);
                list.Add(item);
            }
        }
    }
}
