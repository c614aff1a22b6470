/*
 * Identifies a room by ride kind and numeric id, written as a short followed by an int. The
 * properties are get-only, so the struct is read through the reader constructor and Deserialize
 * throws. ToString gives the form Kind/Id, e.g. Route/42.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// Members take the values 0 to 3 in this order and are sent as those shorts, so reordering
    /// them changes the wire format.
    /// </summary>
    public enum RideKind : short
    {
        Route,
        World,
        Street,
        OnlineRace
    }

    public struct RoomId : IMPNetSerializable
    {
        public RoomId(RideKind kind, int id)
        {
            Kind = kind;
            Id = id;
        }

        public RoomId(NetDataReader r, uint version)
        {
            Kind = (RideKind)r.GetShort();
            Id = r.GetInt();
        }

        public RideKind Kind { get; }
        public int Id { get; }

        /// <summary>
        /// Checks if Id is not a valid (positive) room identifier.
        /// </summary>
        public bool IsFake => Id <= 0;

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put((short)Kind);
            w.Put(Id);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            throw new System.InvalidOperationException("use ctor to deserialize struct");
        }

        public override string ToString() => string.Format("{0}/{1}", Kind, Id);
    }
}
