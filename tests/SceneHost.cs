using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in and NLog are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A ride as the start runs it: the example's scene, connected to a listener that plays the host app.
    /// </summary>
    public sealed class SceneHost : IDisposable
    {
        public const string Route = "set_route {\"routeId\":7,\"title\":\"Hill\",\"points\":[{\"distance\":0,\"altitude\":100},"
            + "{\"distance\":500,\"altitude\":120},{\"distance\":1000,\"altitude\":110}]";
        public const string AddRider = "add_rider {\"ID\":42,\"name\":\"Ann\",\"sex\":1,\"weight\":60,\"bikeWeight\":8,\"ftp\":200}";
        public const string Power = "rider_data {\"ID\":42,\"power\":250,\"cadence\":90,\"heartRate\":-1}";

        public readonly Scene Scene;
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
        private readonly TcpListener listener;
        private readonly TcpClient client;
        private readonly StreamWriter writer;

        public SceneHost(Action<Scene> setUp = null)
        {
            Player.Reset();
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Scene = Scene.Build(((IPEndPoint)listener.LocalEndpoint).Port);
            setUp?.Invoke(Scene);
            var accept = listener.AcceptTcpClientAsync();
            Player.Step(0.02f);
            client = accept.Result;
            writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(client.GetStream());
            new Thread(() => { try { string l; while ((l = reader.ReadLine()) != null) Received.Enqueue(l); } catch (Exception e) when (e is IOException || e is ObjectDisposedException) { } }) { IsBackground = true }.Start();
        }

        public RouteTrainingController Controller => Scene.trainingController;

        /// <summary>
        /// Sends the host's lines, then runs frames until the game has handled them.
        /// </summary>
        public void Send(params string[] lines)
        {
            foreach (var line in lines)
                writer.WriteLine(line);
            Thread.Sleep(100);
            Frames(5);
            for (int i = 0; i < 150 && (Controller.Initializing || Controller.Destroying); i++)
                Frames(1, 0.02f, true);
        }

        /// <summary>
        /// Runs frames of deltaTime game seconds each; realTime also waits that long between them.
        /// </summary>
        public void Frames(int count, float deltaTime = 0.1f, bool realTime = false)
        {
            for (int i = 0; i < count; i++)
            {
                if (realTime)
                    Thread.Sleep((int)(deltaTime * 1000));
                Player.Step(deltaTime);
            }
        }

        public string[] Lines(string name)
        {
            Thread.Sleep(100);
            return Received.Where(l => l.StartsWith(name + " ")).ToArray();
        }

        public string Screen()
        {
            var text = new StringWriter();
            Player.PrintScreen(text);
            return text.ToString();
        }

        public void Dispose()
        {
            client.Dispose();
            listener.Stop();
            Player.Reset();
        }
    }
}
