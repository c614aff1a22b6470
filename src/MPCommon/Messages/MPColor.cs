using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// A rider's colour as three bytes R, G, B.
    /// </summary>
    public struct MPColor : IMPNetSerializable
    {
        public MPColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// Like RoomId, it is read through this constructor; Deserialize throws.
        /// </summary>
        public MPColor(NetDataReader r, uint version)
        {
            R = r.GetByte();
            G = r.GetByte();
            B = r.GetByte();
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(R);
            w.Put(G);
            w.Put(B);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            throw new System.InvalidOperationException("use ctor to deserialize struct");
        }
    }
}
