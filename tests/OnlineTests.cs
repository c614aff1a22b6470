/*
 * End-to-end tests of the game online, in which a SceneHost drives the game through text commands
 * and an MPServer runs in process on a free port. OtherGame plays a second game through its own
 * Client, and Until steps game frames while polling that client until a condition holds, which is
 * how every network effect is waited for. The tests cover net riders arriving and leaving, refused
 * joins, and an online race with an NTP offset, splits and room results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MPCommon;
using MPCommon.Messages;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game online against an in-process server stand-in; the other game is a Client with a small worker.
    /// </summary>
    public class OnlineTests
    {
        private const string Online = "set_online {\"ipAddress\":\"127.0.0.1\",\"clientAppId\":\"game\"}";
        /// <summary>
        /// The main rider has id 42 and is named Ann.
        /// </summary>
        private const string AddRider = "add_rider {\"ID\":42,\"name\":\"Ann\",\"sex\":1,\"weight\":60,\"bikeWeight\":8,\"ftp\":200,\"country\":\"NL\"}";

        /// <summary>
        /// Another game on route 7 (or in the online race) with one rider, Bob, at Distance; it keeps what it receives.
        /// </summary>
        private sealed class OtherGame : IRouteClientWorker, IDisposable
        {
            public readonly Client Client;
            public readonly int Id;
            public float Distance;
            public readonly List<RiderRuntimeData> Data = new List<RiderRuntimeData>();
            public readonly List<MPCommon.Messages.SplitResult> Splits = new List<MPCommon.Messages.SplitResult>();

            private readonly int race;

            public OtherGame(MPServer server, int id, int race = 0)
            {
                Id = id;
                this.race = race;
                // The client connects as soon as the other game is constructed.
                Client = new Client("other", this);
                Client.SplitResultsReceived += (s, msg) => Splits.AddRange(msg.Results);
                Client.Start("127.0.0.1", server.Port);
            }

            /// <summary>
            /// Race 0 joins the room of route 7, and any other value joins that online race's room.
            /// </summary>
            public RoomId RoomId => race == 0 ? new RoomId(RideKind.Route, 7) : new RoomId(RideKind.OnlineRace, race);
            public bool IsInitializationCompleted => true;
            public void FillRidersInfo(RidersInfoMessage msg) => msg.Riders.Add(new RiderInfo { Id = Id, Username = "Bob" });
            public void FillRidersRuntimeData(RidersRuntimeDataMessage msg) => msg.RidersData.Add(new RiderRuntimeData { Id = Id, Distance = Distance, Status = RiderStatus.Running });
            public void UpdateRidersInfo(RidersInfoMessage msg) { }
            /// <summary>
            /// Every runtime record the other game receives is kept, so tests can see the main
            /// rider's status.
            /// </summary>
            public void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage request) => Data.AddRange(msg.RidersData);
            public void Dispose() => Client.Stop();
        }

        private static MPServer Server(uint minVersion = 0)
        {
            var server = new MPServer(minVersion);
            // Port 0 lets the server pick a free port, which is then read back through
            // server.Port.
            server.Start(0);
            return server;
        }

        private static SceneHost Game(MPServer server, string route = "}", string splits = "[]", bool start = true)
        {
            // Both network controllers are given the server's port.
            var host = new SceneHost(s => s.networkController.Port = s.onlineRaceNetworkController.Port = server.Port);
            // The default "}" closes the route JSON begun by SceneHost.Route, so callers can add
            // fields before it.
            host.Send("set_settings {}", Online, SceneHost.Route + route, "set_splits {\"splits\":" + splits + "}", AddRider);
            if (start)
                host.Send("start_ride", "rider_data {\"ID\":42,\"power\":250,\"cadence\":90,\"heartRate\":-1}");
            return host;
        }

        /// <summary>
        /// Runs frames of 20 ms in real time, polling the other game, until the condition holds.
        /// </summary>
        private static bool Until(SceneHost host, OtherGame other, Func<bool> condition, int frames = 150)
        {
            // The loop stops as soon as the condition holds; by default 150 frames of 20 ms give 3
            // s of real time.
            for (int i = 0; i < frames && !condition(); i++)
            {
                host.Frames(1, 0.02f, true);
                // other is null when no second game is running.
                other?.Client.Poll();
            }
            return condition();
        }

        [Fact]
        public void NetRiderComesWithTheOthersDataAndGoesWithItsConnectionOrTheFinish()
        {
            using var server = Server();
            var other = new OtherGame(server, 77) { Distance = 120 };
            using var host = Game(server, start: false);
            var riders = host.Controller.NetRiders;
            // Before start_ride the game sends no runtime data within 30 frames.
            Assert.False(Until(host, other, () => other.Data.Count > 0, 30));

            host.Send("start_ride");
            // The net rider's distance mirrors the other game's Distance.
            Assert.True(Until(host, other, () => riders.Count == 1 && riders.Values.Single().RouteDistance == 120));
            Assert.Equal("Bob", riders.Values.Single().Name);
            other.Distance = 300;
            Assert.True(Until(host, other, () => riders.Values.Single().RouteDistance == 300));

            other.Dispose();
            // Once the other game's client stops, its rider is removed.
            Assert.True(Until(host, null, () => riders.Count == 0));
            using var again = new OtherGame(server, 77);
            // A new client with the same id brings a net rider back.
            Assert.True(Until(host, again, () => riders.Count == 1));

            // 61 frames of 10 s, 610 s in all, put the main rider into auto stop.
            host.Frames(61, 10f);
            Assert.True(host.Controller.AutoStopped);
            // After auto stop the main rider is sent to the room as Disconnected, and no net rider
            // is shown again.
            Assert.True(Until(host, again, () => again.Data.Any(d => d.Id == 42 && d.Status == RiderStatus.Disconnected)));
            Assert.False(Until(host, again, () => riders.Count > 0, 30));
        }

        [Theory]
        [InlineData(Client.ProtocolVersion + 1, 0, "This version is NOT supported in online mode, please update app.")]
        [InlineData(0u, 42, "already connected on another device")]
        public void RefusedJoinFlashesWhyAndStopsTrying(uint minVersion, int otherId, string message)
        {
            using var server = Server(minVersion);
            // other is null when the case needs no second game, which using accepts.
            using var other = otherId == 0 ? null : new OtherGame(server, otherId);
            using var host = Game(server);
            Assert.True(Until(host, other, () => host.Screen().Contains(message)));
            // Only the version refusal deactivates the route network controller; the duplicate id
            // leaves it active.
            Assert.Equal(otherId == 0, !host.Scene.networkController.gameObject.activeSelf);
        }

        [Fact]
        public void OnlineRaceSendsTheRaceTimeAtEachSplitAndTakesTheRoomsResults()
        {
            using var ntp = new NtpServer();
            // The NTP server runs 30 s ahead, so the game's UTC clock gains a 30 s offset.
            ntp.Start(new IPEndPoint(IPAddress.Loopback, 123), TimeSpan.FromSeconds(30));
            UtcTimeSource.NtpServer = "127.0.0.1";
            using var server = Server();
            using var other = new OtherGame(server, 77, 5);
            // The race start is set one minute in the past, in the format the route JSON uses.
            string start = DateTime.UtcNow.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss");
            using var host = Game(server, ",\"onlineRaceId\":5,\"onlineRaceStart\":\"" + start + "\"}", "[{\"distance\":300},{\"distance\":1000}]");
            var controller = host.Scene.onlineRaceNetworkController;
            // For an online race the messaging controller uses the online race controller.
            Assert.Same(controller, host.Scene.messagingController.NetworkController);
            var changes = new List<(int, List<UserSplitResult>)>();
            controller.onSplitDataChanged += (index, results) => changes.Add((index, results));
            Assert.True(Until(host, other, () => UtcTimeSource.Offset.TotalSeconds > 29 && other.Client.State == ClientState.Connected));
            // Race time is the minute since the start plus the 30 s offset, about 90 s.
            Assert.InRange(host.Controller.OnlineRaceTime, 89.5, 93);

            var msg = new SplitResultsMessage { Index = 0 };
            // Bob's 80000 ms is 80 s, ahead of Ann's time of about 90 s.
            msg.AddResult(new MPCommon.Messages.SplitResult { RiderId = 77, Time = 80000 });
            other.Client.SendSplitResults(msg);
            Assert.True(Until(host, other, () => controller.GetSplitResults(0).Count == 1));
            // Reaching 300 m, the first split, makes the game post Ann's result to the room, where
            // the other game receives it.
            host.Controller.MainRider.RouteDistance = 300;
            Assert.True(Until(host, other, () => controller.GetSplitResults(0).Count == 2 && other.Splits.Any(r => r.RiderId == 42)));

            var split = controller.GetSplitResults(0);
            // Bob ranks first with 80 s and Ann second, with names and country taken from the
            // riders' info.
            Assert.Equal(new[] { (77, "Bob", 1), (42, "Ann", 2) }, split.Select(r => (r.userId, r.name, r.position)));
            Assert.Equal("NL", split[1].country);
            Assert.InRange(split[1].time, 89.5, 95);
            Assert.Equal((0, 2), (changes.Last().Item1, changes.Last().Item2.Count));
            // The 1000 m split has no results yet.
            Assert.Empty(controller.GetSplitResults(1));

            // race 6 on the same route has a room of its own, and a plain ride on it sees no racer
            host.Send("close_route", SceneHost.Route + ",\"onlineRaceId\":6,\"onlineRaceStart\":\"" + start + "\"}", "set_splits {\"splits\":[{\"distance\":300}]}", AddRider, "start_ride");
            int answers = changes.Count;
            // Race 6's room answers with its own split data, which holds no result at the first
            // split.
            Assert.True(Until(host, other, () => changes.Count > answers));
            Assert.Empty(controller.GetSplitResults(0));
            host.Send("close_route", SceneHost.Route + "}", AddRider, "start_ride");
            // A plain ride on the route joins no race room, so no net rider appears.
            Assert.False(Until(host, other, () => host.Controller.NetRiders.Count > 0, 30));

            // quit destroys every object: the other game sees the rider go at once
            host.Send("quit");
            // Quit lets Scene.Run on a pool thread come to an end.
            Assert.True(RideTests.ThreadPoolRun(Scene.Run));
            Assert.True(Until(host, other, () => other.Data.Any(d => d.Id == 42 && d.Status == RiderStatus.Disconnected), 40));
            // The offset is reset through reflection so that later tests start without the 30 s
            // shift.
            typeof(UtcTimeSource).GetProperty("Offset").SetValue(null, TimeSpan.Zero);
        }
    }
}
