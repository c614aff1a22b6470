// Stand-in for an NTP time server: answers NTP requests with its own clock, shifted by a given offset.

using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Answers each NTP client request on a UDP end point with a stratum 1 server reply whose receive and
/// transmit times are this machine's UTC clock plus the offset.
/// </summary>
public class NtpServer : IDisposable
{
    private const int PacketSize = 48;
    private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private Socket socket;
    private TimeSpan offset;

    public void Start(IPEndPoint endPoint, TimeSpan offset)
    {
        this.offset = offset;
        socket = new Socket(endPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        socket.Bind(endPoint);
        Thread thread = new Thread(Serve);
        thread.IsBackground = true;
        thread.Start();
    }

    public void Stop()
    {
        socket?.Close();
    }

    public void Dispose()
    {
        Stop();
    }

    private void Serve()
    {
        byte[] request = new byte[1024];
        EndPoint client = new IPEndPoint(IPAddress.Any, 0);
        try
        {
            while (true)
            {
                int size = socket.ReceiveFrom(request, ref client);
                DateTime received = DateTime.UtcNow + offset;
                if (size < PacketSize) { continue; }
                byte[] reply = new byte[PacketSize];
                reply[0] = 0x24; // no leap warning, version 4, mode 4 (server)
                reply[1] = 1; // stratum 1: a reference clock of its own
                Array.Copy(request, 40, reply, 24, 8); // originate = the client's transmit time
                WriteTimestamp(reply, 16, received); // reference time
                WriteTimestamp(reply, 32, received);
                WriteTimestamp(reply, 40, DateTime.UtcNow + offset);
                socket.SendTo(reply, client);
            }
        }
        catch (SocketException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Writes the time as NTP's 64-bit fixed point: seconds since 1900, then the fraction of a second.
    /// </summary>
    private static void WriteTimestamp(byte[] packet, int index, DateTime time)
    {
        ulong ticks = (ulong)(time - Epoch).Ticks;
        ulong seconds = ticks / TimeSpan.TicksPerSecond;
        ulong fraction = (ticks % TimeSpan.TicksPerSecond << 32) / TimeSpan.TicksPerSecond;
        BinaryPrimitives.WriteUInt64BigEndian(packet.AsSpan(index), seconds << 32 | fraction);
    }
}
