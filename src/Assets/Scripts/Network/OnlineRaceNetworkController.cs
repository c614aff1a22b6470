using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using MPCommon;
using MPCommon.Messages;
using SplitTime = MPCommon.Messages.SplitResult;

namespace Assets.Scripts.Network
{
    /// <summary>
    /// The network controller of an online race: it starts the race clock's synchronization, sends
    /// the main rider's race time at each split and takes the room's split results. It stays
    /// connected after the finish, so the results of later finishers still arrive.
    /// </summary>
    public class OnlineRaceNetworkController : NetworkController
    {
        public event Action<int, List<UserSplitResult>> onSplitDataChanged;

        private readonly Dictionary<int, List<SplitTime>> splitResults = new Dictionary<int, List<SplitTime>>();
        private readonly List<SplitResultsMessage> unsentSplits = new List<SplitResultsMessage>();
        private bool synchronizeStarted;
        private int nextSplit;

        /// <summary>
        /// The room's results at the split, fastest first, with names and countries as far as the
        /// riders are known here.
        /// </summary>
        public List<UserSplitResult> GetSplitResults(int splitIndex)
        {
            if (!splitResults.TryGetValue(splitIndex, out var results))
            {
                return new List<UserSplitResult>();
            }
            return results.OrderBy(r => r.Time).Select(r => ToUserSplitResult(r, results)).ToList();
        }

        private UserSplitResult ToUserSplitResult(SplitTime result, List<SplitTime> results)
        {
            string name = null, country = null;
            var realRider = trainingController.GetRealRiderByUserID(result.RiderId);
            if (realRider != null)
            {
                name = realRider.Name;
                country = realRider.Country;
            }
            else
            {
                var netRider = trainingController.GetNetRiderByUserID(result.RiderId);
                if (netRider != null || riderInfos.TryGetValue(result.RiderId, out netRider))
                {
                    name = netRider.Name;
                }
            }
            // Time travels in milliseconds; the rank is 1 + the results faster.
            int position = results.Count(r => r.Time < result.Time) + 1;
            return new UserSplitResult(result.RiderId, name, result.Time / 1000.0, position, country);
        }

        /// <summary>
        /// An online race has a room of its own, named by its id, whatever route it is on.
        /// </summary>
        public override RoomId RoomId => new RoomId(RideKind.OnlineRace, trainingController.RouteData.onlineRaceId);

        protected override bool ShouldClientStart()
        {
            return !trainingController.Training.IsPrepared;
        }

        protected override void StartClient()
        {
            base.StartClient();
            if (client == null) { return; }

            splitResults.Clear();
            client.StateChanged += Client_StateChanged;
            client.SplitResultsReceived += Client_SplitResultsReceived;
        }

        private void Client_StateChanged(object sender, ClientState e)
        {
            // On each connection the room's results of every split are asked for.
            if (e != ClientState.Connected || trainingController.Splits == null) { return; }
            for (int i = 0; i < trainingController.Splits.Length; i++)
            {
                client.RequestSplitResults((short)i);
            }
        }

        private void Client_SplitResultsReceived(object sender, SplitResultsMessage e)
        {
            splitResults[e.Index] = new List<SplitTime>(e.Results);
            onSplitDataChanged?.Invoke(e.Index, GetSplitResults(e.Index));
        }

        protected override void Update()
        {
            base.Update();
            if (trainingController == null || trainingController.Route == null) { return; }

            StartSynchronize();
            if (trainingController.Training.IsPrepared)
            {
                nextSplit = 0;
                unsentSplits.Clear();
                return;
            }
            SendSplits();
        }

        /// <summary>
        /// The race clock runs on the synchronized UTC time; -ntpServer names the NTP server.
        /// </summary>
        private void StartSynchronize()
        {
            if (synchronizeStarted) { return; }
            synchronizeStarted = true;

            string server = new CommandLineArgsParser().NtpServer;
            if (server != null)
            {
                UtcTimeSource.NtpServer = server;
            }
            UtcTimeSource.StartSynchronize();
        }

        /// <summary>
        /// The main rider's race time (ms) at each split it passes, kept until connected.
        /// </summary>
        private void SendSplits()
        {
            var rider = trainingController.MainRider;
            var splits = trainingController.Splits;
            if (rider == null || splits == null) { return; }

            while (nextSplit < splits.Length && rider.RouteDistance >= splits[nextSplit].distance)
            {
                var msg = new SplitResultsMessage { Index = (short)nextSplit++ };
                msg.AddResult(new SplitTime { RiderId = rider.UserID, Time = (uint)(trainingController.OnlineRaceTime * 1000) });
                unsentSplits.Add(msg);
            }

            if (client == null || client.State != ClientState.Connected) { return; }
            unsentSplits.ForEach(client.SendSplitResults);
            unsentSplits.Clear();
        }
    }
}
