// Stand-in for the desktop host app that launches the game and drives the trainer: it forwards its
// standard input to the game line by line and prints each line the game sends; it computes nothing.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

int port = 5151;
for (int i = 0; i < args.Length - 1; i++) {
    if (args[i] == "--port") {
        port = int.Parse(args[i + 1]);
    }
}

// Lines read before the game connects wait here and are sent once it does.
var lines = new BlockingCollection<string>();
new Thread(() => {
    string line;
    while ((line = Console.In.ReadLine()) != null) {
        lines.Add(line);
    }
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
using TcpClient client = listener.AcceptTcpClient();
listener.Stop();
NetworkStream stream = client.GetStream();

var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
new Thread(() => {
    try {
        foreach (string line in lines.GetConsumingEnumerable()) {
            writer.WriteLine(line);
        }
    } catch (IOException) {
        // the game has gone
    }
}) { IsBackground = true }.Start();

// Runs until the game closes the connection, also after the standard input has ended.
var reader = new StreamReader(stream);
try {
    string received;
    while ((received = reader.ReadLine()) != null) {
        Console.WriteLine(received);
    }
} catch (IOException) {
    // the connection was reset
}
