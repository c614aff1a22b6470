/*
 * Writes and reads a rider's profile field by field in one fixed order, with the colour handed to
 * MPColor. Deserialize must read exactly what Serialize wrote, so the two methods change together.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// What other peers show of a rider. A null string is written, and read back, as empty.
    /// </summary>
    public class RiderInfo : IMPNetSerializable
    {
        public string Username { get; set; }
        public int Id { get; set; }
        public bool IsRace { get; set; }
        public RiderGender Gender { get; set; }
        public MPColor Color { get; set; }
        public string AvatarUrl { get; set; }
        public float Ftp { get; set; }

        /// <summary>
        /// The version is only passed on to the colour, so every other field is laid out the same
        /// in each version.
        /// </summary>
        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(Username);
            w.Put(Id);
            w.Put(IsRace);
            w.Put((byte)Gender);
            Color.Serialize(w, version);
            w.Put(AvatarUrl);
            w.Put(Ftp);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            Username = r.GetString();
            Id = r.GetInt();
            IsRace = r.GetBool();
            // The gender travels as its byte value: 0 for Male and 1 for Female.
            Gender = (RiderGender)r.GetByte();
            Color = new MPColor(r, version);
            AvatarUrl = r.GetString();
            Ftp = r.GetFloat();
        }
    }
}
