// Stand-in for LiteNetLib.Ntp of an older LiteNetLib (2.1.5 keeps its NtpRequest internal): hands on to the package's NtpPacket.

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LiteNetLib.Ntp
{
    /// <summary>
    /// Sends NTP requests to one server over a UDP socket and hands each response to the callback,
    /// received on a background thread until Close.
    /// </summary>
    public class NtpRequest
    {
        private const int DefaultPort = 123;

        private readonly IPEndPoint server;
        private readonly Action<NtpPacket> onResponse;
        private readonly Socket socket;

        private NtpRequest(IPEndPoint server, Action<NtpPacket> onResponse)
        {
            this.server = server;
            this.onResponse = onResponse;
            socket = new Socket(server.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(new IPEndPoint(server.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
            Thread thread = new Thread(Receive);
            thread.IsBackground = true;
            thread.Start();
        }

        public static NtpRequest Create(IPAddress address, Action<NtpPacket> onResponse)
        {
            return new NtpRequest(new IPEndPoint(address, DefaultPort), onResponse);
        }

        /// <summary>
        /// Sends a fresh client request stamped with the current time.
        /// </summary>
        public void Send()
        {
            socket.SendTo(new Utils.NtpPacket().Bytes, server);
        }

        /// <summary>
        /// Closes the socket, which ends the receiving.
        /// </summary>
        public void Close()
        {
            socket.Close();
        }

        private void Receive()
        {
            byte[] buffer = new byte[1024];
            while (true)
            {
                int size;
                DateTime received;
                try
                {
                    size = socket.Receive(buffer);
                    received = DateTime.UtcNow;
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                byte[] bytes = new byte[size];
                Array.Copy(buffer, bytes, size);
                onResponse(new NtpPacket(Utils.NtpPacket.FromServerResponse(bytes, received)));
            }
        }
    }
}
