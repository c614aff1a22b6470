/*
 * Holds one rider's live state for the network and writes it in a fixed 18-byte layout: int id,
 * uint time, a status byte, float distance, two ushorts for speed and power, and a cadence byte.
 * Speed, power and cadence are stored only in their compact Inner fields, and the float properties
 * convert on each get and set.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class RiderRuntimeData : IMPNetSerializable
    {
        /// <summary>
        /// Sum of the field sizes written by Serialize: 4+4+1+4+2+2+1 = 18.
        /// </summary>
        public const int MaxSerializedSize = 18;

        public int Id { get; set; }
        public uint Time { get; set; }
        public RiderStatus Status { get; set; }
        public float Distance { get; set; }
        public ushort SpeedInner { get; set; }
        /// <summary>
        /// The setter packs value * 10 and the getter divides by 10, keeping one decimal place in
        /// the 16-bit field, e.g. 25.3 is packed from 253.
        /// </summary>
        public float Speed
        {
            get { return MPConvert.UShortToFloat(SpeedInner) / 10; }
            set { SpeedInner = MPConvert.FloatToUShort(value * 10); }
        }
        public ushort PowerInner { get; set; }
        public float Power
        {
            get { return MPConvert.UShortToFloat(PowerInner); }
            set { PowerInner = MPConvert.FloatToUShort(value); }
        }

        public float Cadence
        {
            get { return MPConvert.ByteToFloat(CadenceInner); }
            set
            {
                CadenceInner = MPConvert.FloatToByte(value);
            }
        }

        public byte CadenceInner { get; set; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(Id);
            w.Put(Time);
            w.Put((byte)Status);
            w.Put(Distance);
            w.Put(SpeedInner);
            w.Put(PowerInner);
            w.Put(CadenceInner);
        }

        /// <summary>
        /// Reads the fields in the same order and widths that Serialize writes them; neither method
        /// uses the version argument.
        /// </summary>
        public void Deserialize(NetDataReader r, uint version)
        {
            Id = r.GetInt();
            Time = r.GetUInt();
            Status = (RiderStatus)r.GetByte();
            Distance = r.GetFloat();
            SpeedInner = r.GetUShort();
            PowerInner = r.GetUShort();
            CadenceInner = r.GetByte();
        }
    }
}
