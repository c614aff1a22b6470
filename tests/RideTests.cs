/*
 * Rides are driven end to end through SceneHost: each test calls Ride, which deletes the activity
 * file and sends settings, route, rider, start and one power sample as host lines, then steps
 * frames and checks the controller, the lines the game sends back, the screen text and the
 * activity JSON. ActivityPath is the shared state: the rider added here names it as its training
 * file, so a finished ride writes there and every ride starts without it. Send steps frames, up to
 * a cap, until the controller is done initializing or destroying, so its effects are in place
 * before the next frames run.
 */
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rides run from the start: the host's lines in, the game's lines and the screen out.
    /// </summary>
    public class RideTests
    {
        /// <summary>
        /// One fixed file serves every test, which works only because the assembly attribute in
        /// SceneHost runs tests one at a time.
        /// </summary>
        private static readonly string ActivityPath = Path.Combine(Path.GetTempPath(), "ride-test-42.json");
        /// <summary>
        /// Unlike SceneHost.AddRider, this rider carries mainTrainingFilePath, so the activity
        /// assertions can read ActivityPath.
        /// </summary>
        private static readonly string AddRider = "add_rider {\"ID\":42,\"name\":\"Ann\",\"sex\":1,\"weight\":60,\"bikeWeight\":8,\"ftp\":200,"
            + "\"country\":\"NL\",\"mainTrainingFilePath\":\"" + ActivityPath + "\"}";
        /// <summary>
        /// Zero power and cadence keep the rider idle, which is the input the auto-pause and
        /// auto-stop tests rely on.
        /// </summary>
        private const string Idle = "rider_data {\"ID\":42,\"power\":0,\"cadence\":0,\"heartRate\":-1}";

        /// <summary>
        /// SceneHost.Route leaves its JSON object open, so route must close it: the default "}"
        /// gives a plain route, and ",\"race\":true}" adds the race flag before closing.
        /// </summary>
        private static SceneHost Ride(string settings = "{}", string route = "}")
        {
            // File.Delete does nothing when the file is absent, so each ride starts with no
            // activity and File.Exists checks see only this ride's writes.
            File.Delete(ActivityPath);
            var host = new SceneHost();
            // The order matters: settings, then route, then the rider, then start, and last a
            // power sample so the rider has power once running.
            host.Send("set_settings " + settings, SceneHost.Route + route, AddRider, "start_ride", SceneHost.Power);
            return host;
        }

        [Fact]
        public void RideSendsTheSlopeWhileRunningAndPowerWhilePausedThenPausesAtTheFinish()
        {
            using var host = Ride();
            // Real-time frames let wall-clock time pass, so the game has time to send its outgoing
            // lines.
            host.Frames(12, 0.1f, true);
            var rider = host.Controller.MainRider;
            Assert.True(rider.RouteDistance > 0);
            // The first route segment climbs 20 m over 500 m, a 4 % slope.
            Assert.Contains("set_slope {\"ID\":42,\"slope\":4}", host.Lines("set_slope"));

            host.Send("set_reality_level {\"value\":50}", SceneHost.Power);
            host.Frames(12, 0.1f, true);
            // Reality level 50 halves the sent slope, from 4 to 2.
            Assert.Contains("set_slope {\"ID\":42,\"slope\":2}", host.Lines("set_slope"));

            host.Send("pause_ride");
            float distance = rider.RouteDistance;
            host.Frames(12, 0.1f, true);
            // A paused ride does not advance the route distance.
            Assert.Equal(distance, rider.RouteDistance);
            // While paused, the game sends a power target of 100 instead of a slope.
            Assert.Contains("set_power {\"ID\":42,\"power\":100}", host.Lines("set_power"));

            host.Send("resume_ride", SceneHost.Power);
            // The rider is placed 0.1 m short of the 1000 m route end, so the next frames reach
            // the finish.
            rider.RouteDistance = 999.9f;
            host.Frames(5);
            Assert.True(rider.IsAtFinish && host.Controller.Training.IsPaused);
            // Outside race mode, the finish only pauses the training and writes no activity.
            Assert.False(File.Exists(ActivityPath));
        }

        [Fact]
        public void RaceFinishWritesTheActivity()
        {
            // On a race route, reaching the finish ends the training and writes the activity file.
            using var host = Ride(route: ",\"race\":true}");
            host.Controller.MainRider.RouteDistance = 999.9f;
            host.Send(SceneHost.Power);
            host.Frames(5);
            Assert.True(host.Controller.Training.IsFinished);
            var activity = JsonUtility.FromJson<Activity>(File.ReadAllText(ActivityPath));
            // Route id 7 comes from SceneHost.Route, and user id 42 comes from the rider's ID.
            Assert.Equal(7, activity.routeId);
            Assert.True(activity.race);
            Assert.Equal(42, activity.userId);
        }

        [Theory]
        [InlineData("{\"autoPause\":true}", false, true)]
        [InlineData("{\"autoPause\":false}", false, false)]
        [InlineData("{\"autoPause\":true}", true, false)]
        public void AutoPauseAndResumeFollowTheSettingOffRaceMode(string settings, bool race, bool pauses)
        {
            // Rows: auto-pause on in a normal ride pauses it, auto-pause off does not, and race
            // mode ignores the setting.
            using var host = Ride(settings, race ? ",\"race\":true}" : "}");
            host.Send(Idle);
            // Forty frames of 0.1 s give 4 s of idle game time.
            host.Frames(40, 0.1f);
            Assert.Equal(pauses, host.Controller.Training.IsPaused);
            host.Send(SceneHost.Power);
            host.Frames(2);
            // In each row, a power sample leaves the training running, resuming it if it was
            // paused.
            Assert.True(host.Controller.Training.IsRunning);
        }

        [Fact]
        public void AutoStopFinishesTheRide()
        {
            using var host = Ride("{\"autoPause\":true}");
            host.Send(Idle);
            // Sixty-one frames of 10 s give 610 s of idle game time, within which the ride must be
            // auto-stopped.
            host.Frames(61, 10f);
            Assert.True(host.Controller.AutoStopped);
            Assert.True(host.Controller.Training.IsFinished);
            // An auto-stop counts as a finish and writes the activity.
            Assert.True(File.Exists(ActivityPath));
        }

        [Fact]
        public void RestartRemoveDeleteCloseAndQuit()
        {
            using var host = Ride();
            host.Frames(30);
            float distance = host.Controller.MainRider.RouteDistance;
            host.Send("restart_training");
            // Restart should put the rider back near the start; half the earlier distance leaves
            // room for the frames run inside Send.
            Assert.True(host.Controller.MainRider.RouteDistance < distance / 2);
            Assert.True(host.Controller.Training.IsRunning);

            // finish_ride writes the activity file, and delete_activities removes it again.
            host.Send("finish_ride");
            Assert.True(File.Exists(ActivityPath));
            host.Send("delete_activities");
            Assert.False(File.Exists(ActivityPath));

            host.Send("remove_rider {\"ID\":42}");
            // Removing the only rider leaves no main rider.
            Assert.Null(host.Controller.MainRider);

            // closed and the next route in one write, as a host switching routes sends them
            host.Send("close_route", SceneHost.Route + "}", AddRider);
            // After close_route, the new route and rider bring the map back with a main rider.
            Assert.True(host.Controller.Route && host.Controller.IsMapActive);
            Assert.NotNull(host.Controller.MainRider);

            host.Send("quit");
            // After quit, Player.Run is expected to return within the 3 s that ThreadPoolRun
            // allows.
            Assert.True(ThreadPoolRun(Player.Run));
        }

        [Fact]
        public void VirtualRidersRideAtTheirPowerBesideTheMainRider()
        {
            using var host = Ride();
            // No ID is given here; the game assigns one, which is read back from bot.ID for the
            // removal.
            host.Send("add_virtual_rider {\"name\":\"Bot\",\"sex\":0,\"weight\":70,\"bikeWeight\":8,\"power\":300}");
            host.Frames(30);
            var bot = host.Controller.VirtualRiders.Values.Single();
            Assert.Equal("Bot", bot.Name);
            Assert.True(bot.RouteDistance > 0);
            // A virtual rider keeps its given power of 300 W.
            Assert.Equal(300, bot.GetCurrentValue(SampleType.Power, out _));
            Assert.NotEqual(host.Controller.MainRider.Color, bot.Color);

            host.Send("remove_virtual_rider {\"ID\":" + bot.ID + "}");
            Assert.Empty(host.Controller.VirtualRiders);
        }

        [Fact]
        public void StatisticsPageShowsTheMainRidersValuesInTheUnitSystem()
        {
            // unitSystem 1 is the system shown as mi/h and ft below.
            using var host = Ride("{\"unitSystem\":1}");
            host.Frames(20);
            // 100 s paused count in no statistic
            host.Send("pause_ride");
            // Ten frames of 10 s give 100 s paused.
            host.Frames(10, 10f);
            host.Send("resume_ride", SceneHost.Power);
            var pager = host.Scene.pagerController;
            // The pager has two pages, map and statistics, and opens on the map.
            Assert.Equal(2, pager.PageCount);
            Assert.True(host.Controller.IsMapActive);

            pager.GoToPage((int)Assets.Scripts.UI.TrainingPagerController.Page.Statistics);
            host.Frames(2);
            Assert.True(host.Controller.IsStatisticsActive);
            var view = pager.GetStatisticsPageGameObject().GetComponent<StatisticsScript>().view;
            Assert.Equal("mi/h", view.SpeedUnits.text);
            // Max power and cadence come from SceneHost.Power (250 W, 90 rpm), and its heart rate
            // of -1 shows as N/A.
            Assert.Equal("250", view.MaxPower.text);
            Assert.Equal("90", view.MaxCadence.text);
            Assert.Equal("N/A", view.AvgHeartRate.text);
            Assert.Contains("ft", host.Screen());
            // The 1000 m route length is 1000 / 1609.344 ≈ 0.62 mi.
            Assert.Contains(" / 0.62 mi", host.Screen());
            host.Send("finish_ride");
            var activity = JsonUtility.FromJson<Activity>(File.ReadAllText(ActivityPath));
            // Work in joules cannot exceed 250 W times the running time, a bound that holds only
            // if the 100 s paused is left out.
            Assert.InRange(activity.work, 1, 250 * activity.runningTime);
            // The page shows energy in kilojoules with no decimals, so for example 12345 J shows
            // as 12.
            Assert.Equal((activity.work / 1000).ToString("0"), view.Energy.text);

            pager.GoToPage((int)Assets.Scripts.UI.TrainingPagerController.Page.Map);
            host.Frames(2);
            Assert.False(host.Controller.IsStatisticsActive);
        }

        [Fact]
        public void InTheBackgroundTheHostsPowerKeepsTheRiderGoingAndTheSlopeGoesEachSecond()
        {
            using var host = Ride("{\"autoPause\":true}");
            host.Frames(2);
            float distance = host.Controller.MainRider.RouteDistance;
            int slopes = host.Lines("set_slope").Length;
            // Pausing the player puts the game in its background state; the six sends below, each
            // a 900 ms sleep plus Send's 100 ms, give about 6 s of host power samples.
            Player.Pause(true);
            // no frame runs there
            for (int i = 0; i < 6; i++, Thread.Sleep(900))
                host.Send(SceneHost.Power);
            Player.Pause(false);
            host.Controller.MainRider.GetCurrentValue(SampleType.Power, out bool power);
            Assert.True(power && host.Controller.Training.IsRunning && host.Controller.MainRider.RouteDistance > distance);
            // One slope a second over about 6 s, with one line of slack either way for timing,
            // gives 5 to 7 lines.
            Assert.InRange(host.Lines("set_slope").Length - slopes, 5, 7);
        }

        internal static bool ThreadPoolRun(System.Action run)
        {
            // Wait returns false if the action has not finished within 3000 ms, and the task is
            // not cancelled.
            return System.Threading.Tasks.Task.Run(run).Wait(3000);
        }
    }
}
