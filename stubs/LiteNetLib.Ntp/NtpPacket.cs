// Stand-in for LiteNetLib.Ntp of an older LiteNetLib (2.1.5 keeps its NtpRequest internal): hands on to the package's NtpPacket.

using System;

namespace LiteNetLib.Ntp
{
    /// <summary>
    /// A server's response to an NTP request.
    /// </summary>
    public class NtpPacket
    {
        private readonly Utils.NtpPacket packet;

        internal NtpPacket(Utils.NtpPacket packet)
        {
            this.packet = packet;
        }

        /// <summary>
        /// What to add to the local time to get the server's time.
        /// </summary>
        public TimeSpan CorrectionOffset
        {
            get { return packet.CorrectionOffset; }
        }
    }
}
