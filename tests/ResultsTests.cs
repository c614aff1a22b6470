/*
 * Tests of the results dialog shown at the finish and of the splits leaderboard during a ride, for
 * local routes, local races and online races. Splits builds set_splits commands from record times,
 * and Ride sends a route and starts it. Rows, Row and Board read the shown rows back as rank, name
 * and a "+" for a visible gap, so each case compares a single string. Race runs an online race
 * against an in-process server, with a second client posting split results.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts.Utils;
using MPCommon;
using MPCommon.Messages;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The results dialogs at the finish and the splits leaderboards on the way, from the start.
    /// </summary>
    public class ResultsTests
    {

        // Records named by their times (s), at 500 m and 1000 m.
        private static string Splits(params int[] times)
        {
            // userId and position follow argument order, and names are R plus the time, so
            // Splits(100, 200) gives R100 at position 1 and R200 at position 2.
            var results = string.Join(",", times.Select((t, i) => $"{{\"userId\":{i + 1},\"name\":\"R{t}\",\"time\":{t},\"position\":{i + 1}}}"));
            // The same records are listed at both the 500 m and 1000 m splits.
            return $"set_splits {{\"splits\":[{{\"distance\":500,\"results\":[{results}]}},{{\"distance\":1000,\"results\":[{results}]}}]}}";
        }

        private static SceneHost Ride(string route, string splits, SceneHost host = null, string rider = SceneHost.AddRider)
        {
            // A new host is made unless the test continues on an existing one.
            host ??= new SceneHost();
            host.Send("set_settings {}", SceneHost.Route + route, splits, rider, "start_ride", SceneHost.Power);
            return host;
        }

        // Shown rows: rank (unset until shown), name, "+" for a shown gap.
        private static string Rows(Component parent) => string.Join(" ", parent.GetComponentsInChildren<Transform>().Where(t => t.parent == parent.transform)
            .Select(t => Row(t.GetComponent<ResultScript>()?.result ?? t.GetComponent<RiderSplitResult>().view)));

        private static string Row(Result r) => r.userRank.text + r.userName.text + (r.userTimeDifference.gameObject.activeSelf ? "+" : "");

        private static string Board(SceneHost host) => Rows(host.Scene.splitsWrapper.GetComponent<SplitsScript>().resultsGrid);

        [Theory]
        [InlineData(false, 100, "1.Ann 2.R100+ 3.R200+ 4.R300+ 5.R400+", "1.Ann")]
        [InlineData(true, 100, "1.Ann 2.R100+ 3.R200+", "1.Ann")]
        [InlineData(false, 0, "1.R0 2.R0+ 3.R0+ 4.R0+ 5.R0+", "7+Ann+")]
        [InlineData(false, -1, "1.Ann", "1.Ann")]
        public void RouteResultsListTheRecordsWithTheRiderAfterTheirDelay(bool phone, int step, string rows, string you)
        {
            // step -1: a route without records
            var records = step < 0 ? "set_settings {}" : Splits(step, 2 * step, 3 * step, 4 * step, 5 * step, 6 * step);
            // A screen dpi of 600 gives the phone layout.
            using var host = Ride("}", records, new SceneHost(s => s.Configure(phone ? new[] { "-screen-dpi", "600" } : new string[0])));
            host.Controller.MainRider.RouteDistance = 1000;
            var dialog = host.Scene.resultsWrapper.GetComponent<RouteResultsDialogScript>();
            // The dialog is still hidden after 44 frames and is shown by frame 60.
            host.Frames(44);
            Assert.False(dialog.GetComponent<Canvas>().enabled);
            host.Frames(16);
            Assert.True(dialog.GetComponent<Canvas>().enabled);
            // The phone lists three rows and other screens five; with all record times at 0 the
            // rider comes after all six records, and without records the rider stands alone.
            Assert.Equal((rows, you), (Rows(dialog.resultsCanvas), Row(dialog.result)));
        }

        [Fact]
        public void LocalRaceAfterARouteShowsItsOwnSplitsAndResultsThenAPlainRouteNone()
        {
            // A plain route comes first, so the test also checks that its splits and results do
            // not carry into the race after close_route.
            using var host = Ride("}", Splits(1, 4, 5, 6, 7));
            host.Controller.MainRider.RouteDistance = 1000;
            host.Frames(60);
            host.Send("close_route");
            Ride(",\"race\":true}", Splits(0, 2, 3, 100, 200, 300, 400), host);
            host.Frames(1);
            // Before the first split, the race board lists the leader and records near the rider.
            Assert.Equal("1.R0 Ann R2 R3 R100 R200", Board(host));
            host.Frames(30);
            // After 30 frames, R2 and R3 no longer appear beside Ann.
            Assert.Equal("1.R0 Ann R100 R200 R300 R400", Board(host));

            host.Controller.MainRider.RouteDistance = 500;
            host.Frames(3);
            // At 500 m Ann ranks 4th after R0, R2 and R3, and the later records take the ranks
            // that follow.
            Assert.Equal("1.R0 4.Ann 4.R100 5.R200 6.R300 7.R400", Board(host));
            Assert.Contains("SplitTime: 0:00:03", host.Screen());
            host.Frames(50);
            // The split notice is gone after 50 more frames.
            Assert.DoesNotContain("OnSplit", host.Screen());

            host.Controller.MainRider.RouteDistance = 1000;
            host.Frames(44);
            var dialog = host.Scene.resultsWrapper.GetComponent<RouteResultsDialogScript>();
            Assert.False(dialog.GetComponent<Canvas>().enabled);
            host.Frames(16);
            // At the finish Ann is 4th, behind the three faster records.
            Assert.Equal("1.R0 2.R2+ 3.R3+ 4.Ann+ 5.R100+", Rows(dialog.resultsCanvas));
            host.Send("close_route");
            Ride("}", Splits(0, 2), host).Frames(2);
            // A plain route after the race shows an empty board.
            Assert.Equal("", Board(host));
        }

        [Fact]
        public void WrappersPickTheRidesDialogAndSplitsAndAvatarsLoad()
        {
            var dir = Directory.CreateDirectory(Path.GetTempPath() + "results-avatars").FullName;
            // Only 1.png exists, which is the avatar file for user id 1.
            File.WriteAllBytes(Path.Combine(dir, "1.png"), new byte[1]);
            using var host = Ride("}", Splits(100, 200));
            var s = host.Scene.splitsWrapper;
            // On a plain route both splits scripts stay disabled.
            Assert.False(s.GetComponent<SplitsScript>().enabled || s.GetComponent<OnlineRaceSplitsScript>().enabled);
            // Avatars are downloaded from the temporary directory through a file URL.
            DownloadManager.AvatarBaseUrl = new Uri(dir).AbsoluteUri + "/";
            host.Controller.MainRider.RouteDistance = 1000;
            host.Frames(10, 0.1f, true);
            var r = host.Scene.resultsWrapper;
            Assert.True(r.GetComponent<RouteResultsDialogScript>().enabled && !r.GetComponent<OnlineRaceResultsDialogScript>().enabled);
            // Only the second of the three results shows an avatar.
            Assert.Equal(new[] { false, true, false }, r.GetComponentsInChildren<ResultScript>().Select(x => x.result.userAvatar.gameObject.activeSelf));
        }

        // An online race started a minute ago on an in-process server, and the other game there (77 Bob, 78 Cid).
        private sealed class Race : IRouteClientWorker, IDisposable
        {
            public readonly SceneHost Host;
            private readonly MPServer server = new MPServer();
            private readonly Client others;

            public Race()
            {
                UtcTimeSource.NtpServer = "127.0.0.1";
                server.Start(0);
                others = new Client("other", this);
                others.Start("127.0.0.1", server.Port);
                Host = new SceneHost(s => s.onlineRaceNetworkController.Port = server.Port);
                Host.Send("set_online {\"ipAddress\":\"127.0.0.1\",\"clientAppId\":\"game\"}");
                // This joins race 5, which started a minute ago, with no split records.
                Ride(",\"race\":true,\"onlineRaceId\":5,\"onlineRaceStart\":\"" + DateTime.UtcNow.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss") + "\"}", Splits(), Host);
                Assert.True(Until(() => others.State == ClientState.Connected));
            }

            public bool Until(Func<bool> condition)
            {
                // Runs up to 150 frames of 20 ms, polling the other client after each one.
                for (int i = 0; i < 150 && !condition(); i++, others.Poll())
                    Host.Frames(1, 0.02f, true);
                return condition();
            }

            public void Send(short index, int id, uint seconds)
            {
                var msg = new SplitResultsMessage { Index = index };
                // Seconds are sent as milliseconds.
                msg.AddResult(new MPCommon.Messages.SplitResult { RiderId = id, Time = seconds * 1000 });
                others.SendSplitResults(msg);
            }

            public void Dispose()
            {
                // The client is stopped, then the host and the server are disposed, and time
                // synchronization is stopped last so none of it outlasts the test.
                others.Stop();
                Host.Dispose();
                server.Dispose();
                UtcTimeSource.StopSynchronize();
            }

            public RoomId RoomId => new RoomId(RideKind.OnlineRace, 5);
            public bool IsInitializationCompleted => true;
            /// <summary>
            /// The other game supplies two riders, 77 Bob and 78 Cid.
            /// </summary>
            public void FillRidersInfo(RidersInfoMessage m) => m.Riders.AddRange(new[] { "Bob", "Cid" }.Select((n, i) => new RiderInfo { Id = 77 + i, Username = n }));
            public void FillRidersRuntimeData(RidersRuntimeDataMessage m) { }
            public void UpdateRidersInfo(RidersInfoMessage m) { }
            public void UpdateRidersRuntimeData(RidersRuntimeDataMessage m, RidersInfoRequestMessage r) { }
        }

        [Fact]
        public void OnlineRaceResultsShowTheLeaderTheRidersRankAndLaterFinishers()
        {
            using var race = new Race();
            var scene = race.Host.Scene;
            var dialog = scene.resultsWrapper.GetComponent<OnlineRaceResultsDialogScript>();
            // Bob's time at split 1, the 1000 m finish, is 50 s.
            race.Send(1, 77, 50);
            Assert.True(race.Until(() => scene.onlineRaceNetworkController.GetSplitResults(1).Any()));
            scene.trainingController.MainRider.RouteDistance = 1000;
            // Ann, finishing after Bob, is placed 2nd with a gap shown.
            Assert.True(race.Until(() => dialog.enabled && Row(dialog.result) == "2.Ann+" && Rows(dialog.resultsCanvas) == "1.Bob 2.Ann+"));
            race.Send(1, 78, 55);
            // Cid's 55 s places him between Bob and Ann.
            Assert.True(race.Until(() => Rows(dialog.resultsCanvas) == "1.Bob 2.Cid+ 3.Ann+"));
        }

        [Fact]
        public void OnlineRaceResultsOfALoneFinisherShowTheRiderAsLeaderThenTheNextFinisher()
        {
            using var race = new Race();
            var dialog = race.Host.Scene.resultsWrapper.GetComponent<OnlineRaceResultsDialogScript>();
            race.Host.Controller.MainRider.RouteDistance = 1000;
            Assert.True(race.Until(() => Rows(dialog.resultsCanvas) == "1.Ann"));
            race.Send(1, 77, 70);
            // Bob's 70 s is listed after Ann's finish.
            Assert.True(race.Until(() => Rows(dialog.resultsCanvas) == "1.Ann 2.Bob+"));
        }

        [Fact]
        public void OnlineRaceSplitsShowTheRoomsResultsAndTheSplitTime()
        {
            using var race = new Race();
            Assert.False(race.Host.Scene.splitsWrapper.GetComponent<SplitsScript>().enabled);
            race.Send(0, 77, 30);
            // At the 500 m split Bob leads with 30 s, and Ann is listed without a rank until she
            // reaches it.
            Assert.True(race.Until(() => Board(race.Host) == "1.Bob Ann"));
            race.Send(0, 78, 40);
            Assert.True(race.Until(() => Board(race.Host) == "1.Bob Ann Cid"));
            race.Host.Controller.MainRider.RouteDistance = 500;
            // At 500 m Ann ranks 3rd behind Cid's 40 s, and her split time is about a minute from
            // the start.
            Assert.True(race.Until(() => Board(race.Host) == "1.Bob 3.Ann 2.Cid"));
            Assert.Contains("SplitTime: 0:01:0", race.Host.Screen());
        }
    }
}
