// Stand-in for the multiplayer game server: runs MPServer on 127.0.0.1 until standard input closes.
// Options: --port N (default 14325), --min-version N (the lowest protocol version it accepts, default 0).
using System;

int port = 14325;
uint minVersion = 0;
for (int i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--port") { port = int.Parse(args[i + 1]); }
    if (args[i] == "--min-version") { minVersion = uint.Parse(args[i + 1]); }
}

using (var server = new MPServer(minVersion))
{
    server.Start(port);
    Console.WriteLine("MP server on 127.0.0.1:{0}, minimum version {1}", server.Port, minVersion);
    Console.In.ReadToEnd();
}
