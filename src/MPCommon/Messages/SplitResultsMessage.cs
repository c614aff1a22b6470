/*
 * Carries a batch of split results tagged with a short Index, which is written before the result
 * collection and read back in the same order. Recycle clears only the results and leaves Index
 * unchanged; IsEmpty checks for no results.
 */
using System;
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class SplitResultsMessage : IMPNetSerializable, IRecyclable
    {
        public List<SplitResult> Results { get; } = new List<SplitResult>();
        public short Index { get; set; }

        public bool IsEmpty => Results.Count <= 0;

        public void Recycle() => Results.Clear();

        public void AddResult(SplitResult result) => Results.Add(result);
        public void AddResultRange(IEnumerable<SplitResult> results) => Results.AddRange(results);

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(Index);
            w.PutCollection(version, Results);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            Index = r.GetShort();
            r.GetCollection(version, Results);
        }
    }
}
