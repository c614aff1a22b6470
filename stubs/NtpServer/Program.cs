// Stand-in for an NTP time server: runs NtpServer on 127.0.0.1:123 until standard input closes or Ctrl+C.

using System;
using System.Globalization;
using System.Net;

public static class Program
{
    /// <summary>
    /// Options: --offset-ms N shifts the served clock by N milliseconds.
    /// </summary>
    public static void Main(string[] args)
    {
        int index = Array.IndexOf(args, "--offset-ms");
        TimeSpan offset = index >= 0 ? TimeSpan.FromMilliseconds(double.Parse(args[index + 1], CultureInfo.InvariantCulture)) : TimeSpan.Zero;
        using (NtpServer server = new NtpServer())
        {
            server.Start(new IPEndPoint(IPAddress.Loopback, 123), offset);
            Console.WriteLine("NTP server on 127.0.0.1:123, offset {0} ms", offset.TotalMilliseconds);
            Console.In.ReadToEnd();
        }
    }
}
