/*
 * Runs video-backed and AR rides end to end through a SceneHost. Each test writes a temporary MP4
 * (with or without metadata) and sometimes a route asset, sends a route built by VideoRoute
 * together with rider and ride commands, advances frames, and then checks the controller, the
 * video player and the error dialog.
 */
using System.IO;
using System.Linq;
using Assets.VideoInterpolator.Scripts;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Video and AR rides run from the start.
    /// </summary>
    public class VideoRideTests
    {

        internal static string VideoRoute(string url, bool opticalFlow, string more = "")
        {
            // SceneHost.Route is extended and closed here, so any text in more must begin with a
            // comma. The two video points map frame 0 to distance 0 and frame 3000 to distance
            // 1000. At 30 fps that makes distance 500 fall at frame 1500, which is 50 seconds.
            return SceneHost.Route + ",\"videoUrl\":\"" + url + "\",\"videoFps\":30,\"useOpticalFlow\":" + (opticalFlow ? "true" : "false")
                + ",\"videoPoints\":[{\"frame\":0,\"distance\":0},{\"frame\":3000,\"distance\":1000}]" + more + "}";
        }

        internal static string Video(bool withInfo)
        {
            // The name embeds withInfo as True or False, so the two variants get separate files
            // and each call overwrites its own.
            string path = Path.Combine(Path.GetTempPath(), "ride-video-" + withInfo + ".mp4");
            File.WriteAllBytes(path, VideoInfoReaderTests.Mp4(withInfo));
            return path;
        }

        [Fact]
        public void VideoPlaysAtTheRidersSpeedAndSeeksOverALargeGap()
        {
            using var host = new SceneHost();
            // AbsoluteUri turns the temp path into a file URI; the other tests pass the bare path.
            host.Send(VideoRoute(new System.Uri(Video(true)).AbsoluteUri, true), SceneHost.AddRider, "start_ride", SceneHost.Power);
            var interpolator = host.Controller.videoInterpolator;
            Assert.Equal(new Vector2Int(1920, 1080), interpolator.videoResolution);
            Assert.Equal(2.5f, interpolator.displacement);
            Assert.Equal(3, host.Scene.pagerController.PageCount);
            Assert.True(host.Controller.IsVideoActive);

            host.Frames(20, 0.1f, true);
            var player = host.Scene.videoPlayer;
            Assert.True(player.isPlaying);
            Assert.True(player.time > 0);
            Assert.InRange(player.playbackSpeed, 0.01f, 1.25f);
            Assert.NotEqual(0.5f, player.playbackSpeed);

            // Distance 500 maps to frame 1500, or 50 s. After only two frames the player time is
            // expected near there, so it must seek rather than play forward.
            host.Controller.MainRider.RouteDistance = 500;
            host.Frames(2);
            Assert.InRange(player.time, 45, 51);
        }

        [Theory]
        [InlineData(false, true, "Video metadata loading error.")]
        [InlineData(null, false, "Video loading error.")]
        public void VideoErrorsShowADialogWhoseButtonQuits(bool? withInfo, bool opticalFlow, string error)
        {
            using var host = new SceneHost();
            // A null withInfo uses a path that does not exist, giving the loading error. False
            // writes an MP4 without info, giving the metadata error.
            host.Send(VideoRoute(withInfo == null ? "/no/such/video.mp4" : Video(false), opticalFlow), SceneHost.AddRider);
            host.Frames(3);
            var ui = host.Scene.uiContainer;
            Assert.True(ui.errorDialog.activeSelf);
            Assert.StartsWith(error, ui.errorDialogText.text);
            // a video that never loads: the host's quit ends the game
            if (withInfo == null)
                host.Send("quit");
            else
                Player.Click("ErrorButton");
            // The test passes only if RideTests.ThreadPoolRun reports that Player.Run finished
            // after the quit or the button click.
            Assert.True(RideTests.ThreadPoolRun(Player.Run));
        }

        [Fact]
        public void ArRideFromAnAssetFilePlacesRidersInLanesFollowsTheCameraAndAddsGhosts()
        {
            // There are 3001 positions, with z equal to the index, covering frames 0 through 3000
            // of the video points.
            string asset = Path.Combine(Path.GetTempPath(), "route.asset"), positions = string.Join(",", Enumerable.Range(0, 3001).Select(f => "{\"z\":" + f + "}"));
            File.WriteAllText(asset, "{\"scene\":\"route_scene\",\"objects\":[{\"name\":\"Route\",\"components\":{\"Route\":{\"cameraPositions\":[" + positions
                + "],\"filteredCameraPositions\":[" + positions + "],\"cameraRotations\":[{}],\"cameraFieldOfView\":[60]}}}]}");
            using var host = new SceneHost(scene => scene.Configure(new[] { "-showGhostRiders" }));
            string bot = "add_virtual_rider {\"name\":\"Bot\",\"sex\":0,\"weight\":70,\"bikeWeight\":8,\"power\":200}";
            // Two identical bots plus the added rider give the three rider controllers asserted
            // below.
            host.Send(VideoRoute(Video(false), false, ",\"routeAssetFilePath\":\"" + asset + "\""), SceneHost.AddRider, bot, bot, "start_ride", SceneHost.Power);
            host.Frames(20, 0.1f, true);
            var riders = host.Controller.GetComponentsInChildren<RouteRiderController>(true);
            Assert.Equal(3, riders.Length);
            Assert.Contains(riders, r => r.Lane > 0);
            var route = host.Controller.Route;
            Assert.Equal(route.GetCameraPosition(host.Controller.CameraFrame, route.cameraPositions), Camera.main.transform.position);
            Assert.Contains("Sign finish", host.Screen() + string.Join(",", host.Controller.GetComponentsInChildren<Transform>(true).Select(t => t.name)));

            host.Controller.MainRider.RouteDistance = 150;
            host.Send(SceneHost.Power);
            host.Frames(3);
            Assert.Equal(2, host.Controller.GhostRiders.Count);
        }

        [Fact]
        public void MissingArAssetFileShowsAnError()
        {
            using var host = new SceneHost();
            host.Send(VideoRoute(Video(false), false, ",\"routeAssetFilePath\":\"/no/such/route.asset\""));
            // No frames are advanced, so the error text is expected to be set while the route
            // command itself is handled.
            Assert.Equal("AR asset file loading error.", host.Scene.uiContainer.errorDialogText.text);
        }
    }
}
