/*
 * Tests the keyboard shortcuts, the button clicks and the layouts by driving a SceneHost through
 * whole frames, as a player would. Each key is queued with Player.PressKey and takes effect in the
 * next frame. The tests then check the commands sent out, the settings, the pager and the printed
 * screen. Most tests start a ride first, by sending settings, a route, a rider and start_ride.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Keyboard shortcuts, screenshots, the secondary view and the phone layout, run from the start.
    /// </summary>
    public class ControlsTests
    {

        /// <summary>
        /// A key pressed here is only read when the next frame runs. With no keys, one frame still
        /// runs, which is how a queued Player.Click is applied.
        /// </summary>
        private static void Press(SceneHost host, params KeyCode[] keys)
        {
            Array.ForEach(keys, Player.PressKey);
            host.Frames(1);
        }

        /// <summary>
        /// route is appended to SceneHost.Route to close its JSON object: the default "}" adds
        /// nothing, while ",\"race\":true}" adds a field first.
        /// </summary>
        private static SceneHost Ride(string settings = "{}", string route = "}")
        {
            var host = new SceneHost();
            host.Send("set_settings " + settings, SceneHost.Route + route, SceneHost.AddRider, "start_ride");
            return host;
        }

        [Fact]
        public void ShortcutsShiftGearsTurnPagesZoomAndCycleMapAndCamera()
        {
            using var host = new SceneHost();
            // M is pressed before any route or ride, and the map type must still be 0 once the
            // ride starts.
            Press(host, KeyCode.M);
            host.Send(SceneHost.Route + "}", SceneHost.AddRider, "start_ride");
            Assert.Equal(0, host.Scene.settingsController.Settings.mapType);

            Press(host, KeyCode.D, KeyCode.A);
            Player.Click("GearPlus");
            Press(host);
            // D and A in one frame, then the GearPlus click, give exactly these two set_gear
            // lines, 6 then 7.
            Assert.Equal(new[] { "set_gear {\"ID\":42,\"gear\":6}", "set_gear {\"ID\":42,\"gear\":7}" }, host.Lines("set_gear"));
            // Starting from gear 7, the eight alternating down keys send only six more lines,
            // ending at gear 1. The last two presses send nothing, so the total is 2 + 6 = 8.
            for (int i = 0; i < 8; i++)
                Press(host, i % 2 == 0 ? KeyCode.A : KeyCode.Keypad4);
            var gears = host.Lines("set_gear");
            Assert.Equal("set_gear {\"ID\":42,\"gear\":1}", gears[^1]);
            Assert.Equal(8, gears.Length);
            Assert.Contains("Gear: 1", host.Screen());

            var pager = host.Scene.pagerController.pager;
            Press(host, KeyCode.R);
            Assert.Equal(1, pager.CurrentPage);
            Press(host, KeyCode.KeypadEnter);
            Assert.Equal(0, pager.CurrentPage);

            // Each key gets its own frame, so each is handled as a separate key-down event.
            foreach (var key in new[] { KeyCode.Z, KeyCode.Y, KeyCode.X, KeyCode.M, KeyCode.V })
                Press(host, key);
            Assert.Contains("MapDistance: 0.00 / 1.00 km, type 1, zoom 2", host.Screen());
            Assert.Equal(CameraDistance.Near, host.Scene.settingsController.Settings.CameraDistance);

            Press(host, KeyCode.Space);
            Assert.True(host.Controller.Training.IsPaused);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void PauseKeyPausesOffRaceModeOnly(bool race, bool pauses)
        {
            using var host = Ride(route: race ? ",\"race\":true}" : "}");
            // Q should pause the training only when the route is not a race.
            Press(host, KeyCode.Q);
            Assert.Equal(pauses, host.Controller.Training.IsPaused);
        }

        [Fact]
        public void MapTypeWrapsAndZoomStaysInItsRange()
        {
            using var host = Ride("{\"mapType\":2}");
            // From map type 2, M wraps to 0. Six presses are taken to be enough to reach each end
            // of the zoom range.
            Press(host, KeyCode.M);
            for (int i = 0; i < 6; i++)
                Press(host, KeyCode.Plus);
            var settings = host.Scene.settingsController.Settings;
            Assert.Equal(0, settings.mapType);
            Assert.Equal(SettingsController.MaxMapZoom, settings.mapZoom);
            for (int i = 0; i < 6; i++)
                Press(host, KeyCode.KeypadMinus);
            Assert.Equal(SettingsController.MinMapZoom, settings.mapZoom);
        }

        [Fact]
        public void PrintScreenSavesAScreenshotIntoTheSettingsFolder()
        {
            // A fresh folder name for each run. The test never creates it, so the screenshot save
            // must create it.
            string dir = Path.Combine(Path.GetTempPath(), "shots-" + Guid.NewGuid());
            using var host = new SceneHost();
            host.Send("set_settings {\"screenshotsDir\":\"" + dir + "\"}");
            Press(host, KeyCode.SysReq);
            Assert.Single(Directory.GetFiles(dir, "*.png"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SecondaryViewHoldsTheMapOffTheMapPage()
        {
            using var host = Ride("{\"secondaryView\":true}");
            var view = host.Scene.secondaryViewScript.secondaryView.transform;
            var content = host.Scene.pagerController.pager.transform.GetChild(0);
            var map = host.Controller.GetComponentInChildren<MapController>();
            var mapPage = host.Scene.pagerController.GetMapPageGameObject().transform;

            // The first R moves the map page into the secondary view at 640×360 and leaves a
            // placeholder clone in its slot. The second R puts it back.
            Press(host, KeyCode.R);
            Assert.Same(view, mapPage.parent);
            Assert.Equal(new Vector2(640, 360), ((RectTransform)mapPage).sizeDelta);
            Assert.Equal("PlaceholderPrefab(Clone)", content.GetChild(0).name);
            Assert.True(map.SecondaryViewMode);

            Press(host, KeyCode.R);
            Assert.Same(mapPage, content.GetChild(0));
            Assert.Equal(2, content.childCount);
            Assert.False(map.SecondaryViewMode);

            // closed on the statistics page, then on the video page: the next route's map alone goes there
            Press(host, KeyCode.R);
            string video = VideoRideTests.VideoRoute(VideoRideTests.Video(false), false);
            host.Send("close_route", video);
            host.Frames(1);
            host.Send("close_route", video);
            host.Frames(1);
            mapPage = host.Scene.pagerController.GetMapPageGameObject().transform;
            // Count and child are checked together: the new route's map page is the view's only
            // child.
            Assert.Equal((1, mapPage), (view.childCount, view.GetChild(0)));
            // Turning the view off returns the map page to the pager content.
            host.Send("set_settings {\"secondaryView\":false}");
            Assert.Same(content, mapPage.parent);
            Assert.Equal(0, view.childCount);
        }

        /// <summary>
        /// An empty subclass, so the setup callback can add one and the test can later read its
        /// scale.
        /// </summary>
        private class Scaled : PhoneSizeScalingScript { }

        [Fact]
        public void PhoneLayoutFromTheCommandLineDropsStatisticsTabsAndScales()
        {
            Scaled scaled = null;
            using var host = new SceneHost(s => {
                // The screen size and dpi come from the command-line arguments given before the
                // scene starts.
                s.Configure(new[] { "-screen-width", "1080", "-screen-height", "2340", "-screen-dpi", "440" });
                scaled = new GameObject("Scaled").AddComponent<Scaled>();
            });
            host.Send(SceneHost.Route + "}");
            Press(host, KeyCode.R);
            host.Frames(1);
            var view = host.Scene.pagerController.GetStatisticsPageGameObject().GetComponent<StatisticsScript>().view;
            // The tabs are engine objects, so each counts as false when null or destroyed.
            Assert.False(view.WpKgTab || view.FtpTab || view.CadenceTab);
            Assert.Equal(new Vector3(0.7f, 0.7f, 1), view.PowerTab.transform.localScale);
            Assert.Equal(new Vector3(0.8f, 0.8f, 1), scaled.transform.localScale);
        }
    }
}
