/*
 * Route is checked against a single set_route line: Parse strips the command word and reads the
 * JSON into SetRouteData, and LoadRoute feeds that into a new Route component. Each test therefore
 * starts from the same four-point profile and three video points, then checks length, slopes,
 * altitude, the mapping between frames and distances, and camera interpolation.
 */
using Assets.Scripts.Messaging.Data;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RouteTests
    {
        // As the host sends it: profile 0→100 m +5 m, flat to 300 m, −8 m to 400 m; video at 25 fps.
        private const string SetRouteLine = "set_route {\"routeId\":12,\"title\":\"Hill\","
            + "\"points\":[{\"distance\":0,\"altitude\":100},{\"distance\":100,\"altitude\":105},"
            + "{\"distance\":300,\"altitude\":105},{\"distance\":400,\"altitude\":97}],"
            + "\"videoUrl\":\"/tmp/hill.mp4\",\"videoPoints\":[{\"frame\":0,\"distance\":0},"
            + "{\"frame\":100,\"distance\":200},{\"frame\":200,\"distance\":300}],\"videoFps\":25,"
            + "\"useOpticalFlow\":true,\"routeAssetFilePath\":\"/tmp/hill.asset\",\"race\":true,"
            + "\"onlineRaceId\":5,\"onlineRaceStart\":\"2024-05-01 18:30:00\"}";

        private static SetRouteData Parse()
        {
            // Only the JSON after "set_route " is handed to JsonUtility.
            return JsonUtility.FromJson<SetRouteData>(SetRouteLine.Substring("set_route ".Length));
        }

        private static Route LoadRoute()
        {
            // Route is a component, so it needs a GameObject to live on.
            Route route = new GameObject("Route").AddComponent<Route>();
            route.LoadRouteData(Parse());
            return route;
        }

        [Fact]
        public void SetRouteDataParsesFromTheHostLine()
        {
            SetRouteData d = Parse();

            Assert.Equal((12, "Hill", "/tmp/hill.mp4", 25f), (d.routeId, d.title, d.videoUrl, d.videoFps));
            Assert.Equal((true, "/tmp/hill.asset", true, 5, "2024-05-01 18:30:00"),
                (d.useOpticalFlow, d.routeAssetFilePath, d.race, d.onlineRaceId, d.onlineRaceStart));
            Assert.Equal((400f, 97f), (d.points[3].distance, d.points[3].altitude));
            Assert.Equal((100, 200f), (d.videoPoints[1].frame, d.videoPoints[1].distance));
        }

        [Fact]
        public void ProfileGivesLengthSlopesAndAltitude()
        {
            Route route = LoadRoute();

            Assert.Equal((12, "Hill", 400f), (route.ID, route.title, route.Length));
            // Average slope is net climb over length: (97 − 100) / 400 m = −0.75 %. The steepest
            // segment is 5 m over 100 m, and 50 m lies halfway from 100 m to 105 m of altitude.
            Assert.Equal(-0.75f, route.AverageSlope, 4);
            Assert.Equal(5f, route.MaxSlope, 4);
            Assert.Equal(102.5f, route.GetAltitude(50), 4);
        }

        /// <summary>
        /// The slope at a point is that of the segment starting there, so 100 m already gives the
        /// flat segment's 0. The last point, 400 m, still gives −8 m over 100 m, and points before
        /// 0 or past 400 give 0.
        /// </summary>
        [Theory]
        [InlineData(50, 5)]
        [InlineData(100, 0)]
        [InlineData(400, -8)]
        [InlineData(-1, 0)]
        [InlineData(401, 0)]
        public void SlopeIsTheSegmentsAndZeroOffTheProfile(float distance, float slope)
        {
            Assert.Equal(slope, LoadRoute().GetSlope(distance), 4);
        }

        [Fact]
        public void FramesAndDistancesFollowTheVideoPoints()
        {
            Route route = LoadRoute();

            // Frame 50 is halfway from frame 0 (0 m) to frame 100 (200 m), so 100 m; 250 m is
            // halfway from 200 m to 300 m, so frame 150. Inputs out of range clamp to the ends.
            Assert.Equal(100f, route.GetDistanceForFrame(50), 4);
            Assert.Equal(150f, route.GetFrameForDistance(250), 4);
            Assert.Equal(300f, route.GetDistanceForFrame(999), 4);
            Assert.Equal(0f, route.GetFrameForDistance(-5), 4);
            // The first segment covers 200 m in 100 frames, which is 4 s at 25 fps, or 50 m/s; an
            // empty span gives 0.
            Assert.Equal(50f, route.AverageVideoSpeed(0, 100), 4);
            Assert.Equal(0f, route.AverageVideoSpeed(10, 10));
        }

        [Fact]
        public void CameraFollowsTheRecordedFrames()
        {
            Route route = LoadRoute();
            // A route without camera arrays is not AR.
            Assert.False(route.IsAR);

            route.cameraPositions = new[] { new Vector3(0, 1, 0), new Vector3(2, 1, 0) };
            route.cameraRotations = new[] { new Vector3(0, 0, 0), new Vector3(0, 90, 0) };
            route.cameraFieldOfView = new[] { 60f, 70f };
            Assert.True(route.IsAR);

            Transform transform = new GameObject("Camera").transform;
            // At 0.5 the camera sits between the two recordings: position (1, 1, 0) and a 45° yaw,
            // so forward is (0.7071, 0, 0.7071).
            route.SetCameraTransform(0.5f, transform);
            Assert.Equal((1f, 1f, 0f), (transform.position.x, transform.position.y, transform.position.z));
            Vector3 forward = transform.rotation * new Vector3(0, 0, 1);
            Assert.Equal(0.7071f, forward.x, 3);
            Assert.Equal(0.7071f, forward.z, 3);

            Camera camera = transform.gameObject.AddComponent<Camera>();
            // Without interpolation, the nearer frame's field of view is used: 60 at 0.4 and 70 at
            // 0.6. With interpolation, 0.5 blends to 65.
            route.SetCameraProjection(0.4f, camera, false);
            Assert.Equal(60f, camera.fieldOfView);
            route.SetCameraProjection(0.6f, camera, false);
            Assert.Equal(70f, camera.fieldOfView);
            route.SetCameraProjection(0.5f, camera, true);
            Assert.Equal(65f, camera.fieldOfView, 4);
        }
    }
}
