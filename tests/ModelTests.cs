/*
 * Tests of the ride model: routes are built from distance and altitude pairs, riders are attached
 * to a Training and stepped in whole seconds, and the checks cover speed from power, slopes, the
 * finish, sample freshness, recorded statistics, auto pause and stop, and riders fed from the
 * network. Training.Start, Pause and Resume decide whether riders move and record. Ride advances
 * the training before each rider's Update and LateUpdate, the order that these tests rely on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Scripts.Messaging.Data;
using MPCommon.Messages;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        /// <summary>A route from (distance, altitude) pairs.</summary>
        private static Route MakeRoute(params float[] profile)
        {
            var route = new GameObject("Route").AddComponent<Route>();
            // Integer division pairs up the profile, so an odd trailing value is dropped;
            // MakeRoute(0, 0, 10000, 500) gives two points, a rise of 500 m over 10 km.
            var points = Enumerable.Range(0, profile.Length / 2)
                .Select(i => new RoutePoint { distance = profile[2 * i], altitude = profile[2 * i + 1] }).ToArray();
            route.LoadRouteData(new SetRouteData { points = points });
            return route;
        }

        private static T Join<T>(T rider, Training training, Route route, float power = float.NaN) where T : Rider
        {
            // A 70 kg rider plus a 10 kg bike gives the 80 kg used in the speed check below.
            rider.Weight = 70;
            rider.BikeWeight = 10;
            rider.Initialize(training, route);
            // NaN means no starting power sample is set, leaving the rider's own source of power
            // in place.
            if (!float.IsNaN(power))
                rider.SetCurrentSample(new Sample(SampleType.Power, power, VTTimestamp.Now));
            return rider;
        }

        private static void Ride(Training training, int seconds, params Rider[] riders)
        {
            for (int i = 0; i < seconds; i++) {
                // The training advances one second before the riders, so each rider's Update sees
                // that second's training state.
                training.Update(1);
                foreach (var rider in riders) {
                    rider.Update();
                    rider.LateUpdate();
                }
            }
        }

        [Fact]
        public void RiderMovesByPowerOnlyWhileRunning()
        {
            var training = new Training();
            var rider = Join(new VirtualRider { Power = 200 }, training, MakeRoute(0, 0, 100000, 0));
            Ride(training, 10, rider);
            // Before Start the rider does not move, however many seconds are stepped.
            Assert.Equal(0, rider.RouteDistance);

            training.Start();
            Ride(training, 300, rider);
            // After 300 s at constant power the speed has settled.
            double v = rider.Speed;
            // At the steady speed the power balances rolling and air resistance.
            Assert.Equal(200, v * (80 * 9.81 * 0.004 + 0.5 * 1.225 * 0.32 * v * v), 0);

            training.Pause();
            float paused = rider.RouteDistance;
            Ride(training, 10, rider);
            Assert.Equal(paused, rider.RouteDistance);
            // With no finish crossed, total distance and route distance stay equal.
            Assert.Equal(rider.Distance, rider.RouteDistance);
        }

        [Fact]
        public void UphillSlowsAndRealityLevelScalesIt()
        {
            var training = new Training();
            var climb = MakeRoute(0, 0, 10000, 500);
            // 500 m over 10000 m is a 5% grade.
            var full = Join(new RouteRealRider(), training, climb, 250);
            // RealityLevel 50 is expected to ride the 5% climb like a 2.5% one, which the
            // halfSlope rider on a 250 m rise checks.
            var half = Join(new RouteRealRider { RealityLevel = 50 }, training, climb, 250);
            var halfSlope = Join(new RouteRealRider(), training, MakeRoute(0, 0, 10000, 250), 250);
            var flat = Join(new RouteRealRider(), training, MakeRoute(0, 0, 10000, 0), 250);
            training.Start();
            Ride(training, 120, full, half, halfSlope, flat);

            Assert.True(flat.RouteDistance > half.RouteDistance);
            Assert.True(half.RouteDistance > full.RouteDistance);
            Assert.Equal(halfSlope.RouteDistance, half.RouteDistance, 1);
            // Climb is the height gained, 5% of the distance covered on this route.
            Assert.Equal(full.RouteDistance * 0.05f, full.Climb, 1);
            Assert.Equal(0, flat.Climb);
        }

        [Fact]
        public void RiderStopsAtFinishAndGoesBackToStart()
        {
            var training = new Training();
            // A 100 m route at 300 W is finished well within the 60 s ridden.
            var rider = Join(new VirtualRider { Power = 300 }, training, MakeRoute(0, 0, 100, 0));
            training.Start();
            Ride(training, 60, rider);
            Assert.True(rider.IsAtFinish);
            // The rider is held at the finish and not carried past 100 m.
            Assert.Equal(100, rider.RouteDistance);
            Assert.Equal(100, rider.Distance);

            rider.BackToStart();
            Assert.False(rider.IsAtFinish);
            Assert.Equal(0, rider.RouteDistance);
            Ride(training, 2, rider);
            Assert.True(rider.RouteDistance > 0);
            // BackToStart resets only the route distance, so the total keeps the first 100 m and
            // adds the new progress.
            Assert.Equal(100 + rider.RouteDistance, rider.Distance, 3);
        }

        [Theory]
        [InlineData(2, true)]
        [InlineData(4, false)]
        public void CurrentSampleGoesStaleAfterThreeSeconds(double age, bool exists)
        {
            var rider = new GhostRider();
            // The sample is dated age seconds in the past: at 2 s it is still current, and at 4 s
            // it is stale.
            rider.SetCurrentSample(new Sample(SampleType.Cadence, 90, new VTTimestamp(UnixTimestamp.Now - age)));
            double value = rider.GetCurrentValue(SampleType.Cadence, out bool present);
            Assert.Equal(exists, present);
            // A stale value reads as NaN.
            Assert.Equal(exists ? 90 : double.NaN, value);
            rider.GetCurrentValue(SampleType.Speed, out present);
            // A GhostRider reports speed as present even though no speed sample was set.
            Assert.True(present);
        }

        [Fact]
        public void SamplesAreRecordedWhileRunningAndTheStatisticsLeaveThePauseOut()
        {
            var training = new Training();
            var rider = Join(new RouteRealRider { FTP = 300 }, training, MakeRoute(0, 0, 100000, 0), 100);
            Ride(training, 5, rider);
            // Nothing is recorded before Start, so there are no samples, the average is NaN and
            // there are no extremes.
            Assert.Null(rider.GetSamples(SampleType.Power));
            Assert.Equal(double.NaN, rider.GetAverageValue(SampleType.Power));
            Assert.False(rider.GetExtremeValues(SampleType.Power, out _, out _));

            training.Start();
            Ride(training, 10, rider);
            // Power was 100 W from Join through the first 10 running seconds and is now raised to
            // 300 W.
            rider.SetCurrentSample(new Sample(SampleType.Power, 300, VTTimestamp.Now));
            Ride(training, 10, rider);
            training.Pause();
            // The 500 W set during the pause must not be recorded until Resume.
            rider.SetCurrentSample(new Sample(SampleType.Power, 500, VTTimestamp.Now));
            Ride(training, 5, rider);
            // While paused, the recorded power ends at 20 s.
            Assert.Equal(20, rider.GetSamples(SampleType.Power).End);
            training.Resume();
            Ride(training, 10, rider);

            // Running 1..10 s hold 100 W, 11..20 s 300 W, 21..30 s 500 W: (900 + 200 + 2700 + 400 + 4500) / 29;
            // the one 30 s window of NP averages the same.
            Assert.Equal(300, rider.GetAverageValue(SampleType.Power), 6);
            Assert.True(rider.GetExtremeValues(SampleType.Power, out double min, out double max));
            Assert.Equal((100.0, 500.0), (min, max));
            // Work of 8700 J is power integrated over time, the numerator of the average above.
            Assert.Equal(8700, rider.Work, 6);
            // FTP 300 and a normalized power of 300 give an intensity of 1.
            Assert.Equal(1, rider.IntensityFactor, 6);
            // 30/36 is 30 s at intensity 1 as a share of an hour, times 100: 30 / 3600 * 100.
            Assert.Equal(30 / 36.0, rider.TrainingStressScore, 6);
            Assert.True(rider.GetExtremeValues(SampleType.Speed, out _, out max) && max > 0);
            // No heart rate sample was ever set, so there are no extremes, and with no cadence the
            // average is NaN.
            Assert.False(rider.GetExtremeValues(SampleType.HeartRate, out _, out _));
            Assert.Equal(double.NaN, rider.GetAverageValue(SampleType.Cadence));
        }

        [Fact]
        public void SplineAverageIsTimeWeightedOverClampedWindow()
        {
            var spline = new LinearSpline();
            // An empty spline averages to NaN.
            Assert.Equal(double.NaN, spline.Average(0, 1));
            spline.Add(0, 0);
            spline.Add(10, 100);
            spline.Add(20, 100);
            // The points are (0,0), (10,100) and (20,100), and the ramp from 0 to 100 averages 50.
            Assert.Equal(50, spline.Average(0, 10), 6);
            // From 5 to 10 the values run from 50 to 100, a mean of 75.
            Assert.Equal(75, spline.Average(5, 10), 6);
            // The window is clamped to the data, so -10..5 becomes 0..5, where values run from 0
            // to 50, a mean of 25.
            Assert.Equal(25, spline.Average(-10, 5), 6);
            // Past the last point the value stays at 100.
            Assert.Equal(100, spline.Average(30, 40), 6);
            // The area is 500 under the ramp plus 1000 under the flat part.
            Assert.Equal(1500, spline.Integral(0, 20), 6);
        }

        [Fact]
        public void IntensityAndStressAgainstFtp()
        {
            var training = new Training();
            var rider = Join(new RouteRealRider { FTP = 200 }, training, MakeRoute(0, 0, 100000, 0), 200);
            // Before any riding the stress score is NaN.
            Assert.Equal(double.NaN, rider.TrainingStressScore);
            training.Start();
            rider.LateUpdate();
            for (int i = 0; i < 3600; i++) {
                // Power is re-sent every second so that it never goes stale under the three-second
                // rule.
                rider.SetCurrentSample(new Sample(SampleType.Power, 200, VTTimestamp.Now));
                Ride(training, 1, rider);
            }
            Assert.Equal(1, rider.IntensityFactor, 6);
            // One hour at intensity 1 gives a score of 100.
            Assert.Equal(100, rider.TrainingStressScore, 6);
            // 200 W for 3600 s is 720000 J.
            Assert.Equal(720000, rider.Work, 3);
            rider.FTP = 0;
            // With FTP 0 the intensity is NaN instead of a division by zero.
            Assert.Equal(double.NaN, rider.IntensityFactor);
        }

        [Fact]
        public void PedalingRaisesAutoPauseResumeAndStopAtThresholds()
        {
            var training = new Training();
            var rider = Join(new RouteRealRider(), training, MakeRoute(0, 0, 100000, 0), 100);
            var changes = new List<PedalingChangeType>();
            rider.OnPedalingChanged += c => changes.Add(c.ChangeType);
            training.Start();
            Ride(training, 10, rider);
            rider.SetCurrentSample(new Sample(SampleType.Power, 0, VTTimestamp.Now));
            Ride(training, 2, rider);
            // Two seconds of zero power raise nothing yet.
            Assert.Empty(changes);
            Ride(training, 5, rider);
            // By seven seconds AutoPause has been raised exactly once.
            Assert.Equal(new[] { PedalingChangeType.AutoPause }, changes);

            training.Pause();
            rider.SetCurrentSample(new Sample(SampleType.Cadence, 80, VTTimestamp.Now));
            Ride(training, 2, rider);
            // Cadence during the pause brings AutoResume within 2 s.
            Assert.Equal(PedalingChangeType.AutoResume, changes.Last());
            Assert.Equal(2, changes.Count);

            rider.SetCurrentSample(new Sample(SampleType.Cadence, 0, VTTimestamp.Now));
            Ride(training, 599, rider);
            // With cadence 0, nothing is raised within 599 s.
            Assert.Equal(2, changes.Count);
            Ride(training, 5, rider);
            // AutoStop follows within 5 more seconds, so the threshold lies near ten minutes.
            Assert.Equal(new[] { PedalingChangeType.AutoStop }, changes.Skip(2));
        }

        [Fact]
        public void NetRiderTakesInfoAndRuntimeData()
        {
            var training = new Training();
            var rider = new RouteNetRider(7);
            rider.UpdateWithNetworkInfo(new RiderInfo {
                Username = "Ann", Gender = RiderGender.Female, Color = new MPColor(255, 0, 51), AvatarUrl = "a.png", Ftp = 250
            });
            rider.UpdateWithNetworkData(new RiderRuntimeData { Distance = 120, Speed = 8, Power = 210, Cadence = float.NaN });
            Assert.Equal(("Ann", Sex.Female, "a.png", 250f), (rider.Name, rider.Sex, rider.AvatarURL, rider.FTP));
            // Color bytes map to the 0..1 range, so 51 becomes 51/255.
            Assert.Equal(new Color(1, 0, 51 / 255f), rider.Color);
            Assert.Equal((120f, 8f), (rider.RouteDistance, rider.Speed));
            Assert.Equal(210, rider.GetCurrentValue(SampleType.Power, out bool exists));
            rider.GetCurrentValue(SampleType.Cadence, out exists);
            // A NaN cadence from the network counts as no value.
            Assert.False(exists);

            rider.Initialize(training, MakeRoute(0, 0, 1000, 0));
            training.Start();
            Ride(training, 2, rider);
            // Starting at 120 m at speed 8, two 1 s steps give 120 + 2 * 8 = 136.
            Assert.Equal(136, rider.RouteDistance, 3);

            double age = rider.LastUpdateAge;
            Thread.Sleep(20);
            age = rider.LastUpdateAge - age;
            Assert.True(age >= 0.02);
            rider.UpdateWithNetworkData(new RiderRuntimeData { Distance = 200, Cadence = 90 });
            // New network data resets the age of the last update.
            Assert.True(rider.LastUpdateAge < age);
            Assert.Equal(90, rider.GetCurrentValue(SampleType.Cadence, out exists));
        }
    }
}
