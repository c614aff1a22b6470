using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Network;
using Assets.Scripts.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Assets.Scripts.Messaging
{
    /// <summary>
    /// The line connection to the host app: one message a line, its name, then a space and JSON where it carries data.
    /// Received lines are handled in Update, in order.
    /// </summary>
    public class MessagingController : MonoBehaviourWithLog
    {
        /// <summary>
        /// Read once in Start, so it must be set before Start runs.
        /// </summary>
        public int port = 5151;
        public RouteTrainingController trainingController;
        public SettingsController settingsController;
        public NetworkController networkController;
        public OnlineRaceNetworkController onlineRaceNetworkController;

        private TcpClient client;
        private StreamWriter writer;
        private readonly object sendLock = new object();
        /// <summary>
        /// Filled only by the receive thread and drained only inside HandleLines, so the two
        /// threads share nothing else.
        /// </summary>
        private readonly ConcurrentQueue<string> receivedLines = new ConcurrentQueue<string>();
        /// <summary>
        /// Also the lock object of HandleLines, because HandleLines runs both from Update and from
        /// the training controller's background timer.
        /// </summary>
        private readonly List<string> waitingLines = new List<string>();
        /// <summary>
        /// Keyed by message name and guarded by sendLock, like writer and client.
        /// </summary>
        private readonly Dictionary<string, DateTime> lastSendTimes = new Dictionary<string, DateTime>();

        void Start()
        {
            try
            {
                client = new TcpClient();
                // Blocks Start until connected; on failure the error is logged and writer stays
                // null, so Send only records times and drops its lines.
                client.Connect("127.0.0.1", port);
                var stream = client.GetStream();
                // UTF-8 without a byte order mark and "\n" line ends match the line protocol;
                // AutoFlush puts each WriteLine on the wire at once.
                writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                // A background thread does not keep the process alive at quit; the reader shares
                // the stream that writer uses.
                new Thread(() => Receive(reader)) { IsBackground = true, Name = "MessagingReceive" }.Start();
            }
            catch (Exception e)
            {
                logger.Error(e, "Connection to the host failed");
            }
        }

        private void Receive(StreamReader reader)
        {
            try
            {
                string line;
                // ReadLine returns null when the host closes the connection, which ends the thread
                // without an error.
                while ((line = reader.ReadLine()) != null)
                    receivedLines.Enqueue(line);
            }
            catch (Exception e)
            {
                // closing the connection ends the read with an exception
                logger.Debug("Receiving ended: {0}", e.Message);
            }
        }

        void Update()
        {
            HandleLines();
        }

        /// <summary>
        /// Handles the received lines, in order: in Update, and on the training controller's background timer.
        /// </summary>
        public void HandleLines()
        {
            lock (waitingLines)
            {
                // All received lines are moved first, so the trimming below sees them all.
                // Example: waiting [rider_data, set_splits, close_route, start_ride] while loading
                // gives FindIndex 2, and the first two go. With no close_route or quit, FindIndex
                // is -1, and Math.Max turns it into 0, so nothing is removed.
                while (receivedLines.TryDequeue(out string received))
                    waitingLines.Add(received);

                // While the route loads, close_route (whose Destroy cancels the load) and quit are taken at once;
                // the lines before them were for the route they end.
                if (trainingController.Initializing)
                    waitingLines.RemoveRange(0, Math.Max(0, waitingLines.FindIndex(EndsRoute)));

                // Other messages wait while the route is being loaded or closed, so they reach a complete controller.
                while (waitingLines.Count > 0 && !trainingController.Destroying
                    && (!trainingController.Initializing || EndsRoute(waitingLines[0])))
                {
                    // Removed before Handle runs, so a line that fails or is unknown is not
                    // handled again.
                    string line = waitingLines[0];
                    waitingLines.RemoveAt(0);
                    // The name ends at the first space. "set_slope {\"ID\":3,\"slope\":2}" gives
                    // name set_slope and the JSON after it; "start_ride" has no space and gives a
                    // null json.
                    int space = line.IndexOf(' ');
                    string name = space < 0 ? line : line.Substring(0, space);
                    string json = space < 0 ? null : line.Substring(space + 1);
                    Handle(name, json);
                    // The closed route's objects go at the end of the frame: the next line waits for the next frame.
                    if (name == "close_route")
                        break;
                }
            }
        }

        private static bool EndsRoute(string line)
        {
            // Exact matches only: a close_route or quit followed by anything more does not end the
            // route here.
            return line == "close_route" || line == "quit";
        }

        private void Handle(string name, string json)
        {
            logger.Debug("Received {0} {1}", name, json);
            // Unknown names are only logged, so later lines still run.
            switch (name)
            {
                case "set_settings":
                    settingsController.Settings = JsonUtility.FromJson<Settings>(json);
                    break;
                case "set_route":
                    SetRoute(JsonUtility.FromJson<SetRouteData>(json));
                    break;
                case "set_splits":
                    trainingController.SetSplits(JsonUtility.FromJson<SplitsData>(json).splits);
                    break;
                case "add_rider":
                    AddRider(JsonUtility.FromJson<RiderProfileData>(json));
                    break;
                case "remove_rider":
                    RemoveRider(JsonUtility.FromJson<RiderIdData>(json).ID);
                    break;
                case "rider_data":
                    SetRiderData(JsonUtility.FromJson<RiderSampleData>(json));
                    break;
                case "start_ride":
                    trainingController.StartRide();
                    break;
                case "pause_ride":
                    trainingController.PauseRide();
                    break;
                case "resume_ride":
                    trainingController.ResumeRide();
                    break;
                case "finish_ride":
                    trainingController.FinishRide();
                    break;
                case "restart_training":
                    trainingController.RestartTraining();
                    break;
                case "set_reality_level":
                    // Value in percent, as the host sends it in set_reality_level.
                    trainingController.RealityLevel = JsonUtility.FromJson<RealityLevelData>(json).value;
                    break;
                case "add_virtual_rider":
                    AddVirtualRider(JsonUtility.FromJson<VirtualRiderData>(json));
                    break;
                case "remove_virtual_rider":
                    trainingController.RemoveVirtualRider(JsonUtility.FromJson<RiderIdData>(json).ID);
                    break;
                case "set_online":
                    SetOnline(JsonUtility.FromJson<SetOnlineData>(json));
                    break;
                case "delete_activities":
                    trainingController.DeleteActivities();
                    break;
                case "close_route":
                    // A coroutine: while it runs, trainingController.Destroying holds the
                    // following lines in waitingLines.
                    StartCoroutine(trainingController.Destroy());
                    break;
                case "quit":
                    Quit();
                    break;
                default:
                    logger.Error("Unknown message {0}", name);
                    break;
            }
        }

        /// <summary>
        /// The network controller of the route: the online race's when it is one.
        /// </summary>
        public NetworkController NetworkController
        {
            // The flags it reads are set by SetRoute; before any route, whichever controller is
            // enabled in the scene decides.
            get { return onlineRaceNetworkController.enabled ? onlineRaceNetworkController : networkController; }
        }

        /// <summary>
        /// Enables the route's network controller; the other one, updated no more, ends its connection.
        /// </summary>
        private void SetRoute(SetRouteData data)
        {
            // An onlineRaceId of 0 marks a route that is not an online race.
            bool onlineRace = data.onlineRaceId != 0;
            onlineRaceNetworkController.enabled = onlineRace;
            networkController.enabled = !onlineRace;
            (onlineRace ? networkController : onlineRaceNetworkController).EndClient();
            // While this coroutine runs, Initializing is true, so HandleLines holds back all lines
            // but close_route and quit.
            StartCoroutine(trainingController.Initialize(data));
        }

        /// <summary>
        /// Both controllers take the server, as set_online may come before the route.
        /// </summary>
        private void SetOnline(SetOnlineData data)
        {
            // Both controllers are set, not only the enabled one, so the server is ready whichever
            // one the next route enables.
            foreach (INetworkProvider provider in new INetworkProvider[] { networkController, onlineRaceNetworkController })
            {
                provider.IpAddress = data.ipAddress;
                provider.ClientAppId = data.clientAppId;
            }
        }

        private void AddRider(RiderProfileData data)
        {
            trainingController.AddRealRider(new RouteRealRider {
                UserID = data.ID,
                Name = data.name,
                Sex = (Sex)data.sex,
                Weight = data.weight,
                BikeWeight = data.bikeWeight,
                FTP = data.ftp,
                Country = data.country,
                AvatarURL = data.avatarURL,
                MainTrainingFilePath = data.mainTrainingFilePath
            });
        }

        private void RemoveRider(int userId)
        {
            // An unknown user id is ignored.
            var rider = trainingController.GetRealRiderByUserID(userId);
            if (rider != null)
                trainingController.RemoveRealRider(rider.ID);
        }

        private void SetRiderData(RiderSampleData data)
        {
            // Samples for riders not added (or already removed) are dropped.
            var rider = trainingController.GetRealRiderByUserID(data.ID);
            if (rider == null)
                return;
            // Each value is checked on its own. Example: power 250, cadence -1, heartRate 140 sets
            // power and heart rate and leaves cadence at its last sample.
            SetSample(rider, SampleType.Power, data.power);
            SetSample(rider, SampleType.Cadence, data.cadence);
            SetSample(rider, SampleType.HeartRate, data.heartRate);
        }

        private static void SetSample(RouteRealRider rider, SampleType type, float value)
        {
            // a negative value was not measured
            if (value >= 0)
                rider.SetCurrentSample(new Sample(type, value, VTTimestamp.Now));
        }

        private void AddVirtualRider(VirtualRiderData data)
        {
            trainingController.AddVirtualRider(new VirtualRider {
                Name = data.name,
                Sex = (Sex)data.sex,
                Weight = data.weight,
                BikeWeight = data.bikeWeight,
                Power = data.power
            });
        }

        /// <summary>
        /// Sends one line to the host: the name, then a space and the JSON when there is any. Thread-safe.
        /// </summary>
        public void Send(string name, string json)
        {
            lock (sendLock)
            {
                // Recorded before the writer check, so the interval counts attempts, even with no
                // connection.
                lastSendTimes[name] = DateTime.UtcNow;
                if (writer == null)
                    return;
                try
                {
                    // An empty json is sent like a null one: the name alone.
                    writer.WriteLine(string.IsNullOrEmpty(json) ? name : name + " " + json);
                }
                catch (Exception e)
                {
                    // The writer is kept after a failure, so the next Send tries again.
                    logger.Error(e, "Sending failed");
                }
            }
        }

        /// <summary>
        /// Seconds since the message was last sent; double.MaxValue before it was sent.
        /// </summary>
        public double IntervalFromLastMessageSend(string name)
        {
            lock (sendLock)
            {
                // double.MaxValue makes checks such as "interval above N seconds" pass for a name
                // never sent.
                if (!lastSendTimes.TryGetValue(name, out DateTime time))
                    return double.MaxValue;
                // UTC keeps local clock shifts such as daylight saving out of the interval.
                return DateTime.UtcNow.Subtract(time).TotalSeconds;
            }
        }

        public void Quit()
        {
            Close();
            // The connection is closed before the application quits, so the host sees it end.
            Application.Quit();
        }

        void OnDestroy()
        {
            Close();
        }

        private void Close()
        {
            lock (sendLock)
            {
                // Cleared under sendLock first, so a concurrent Send returns instead of writing to
                // a closed stream.
                writer = null;
                // Closing the client ends the receive thread's read. The null check matters
                // because Close runs again in OnDestroy after Quit.
                client?.Close();
                client = null;
            }
        }
    }
}
