/*
 * Keeps an online session going for a route ride. Update starts a client once the training
 * controller has a route and the training is neither prepared nor finished. It then polls the
 * client each frame, and ends it and drops every network rider when that condition no longer
 * holds. The controller passes itself to the client as its worker: FillRidersInfo and
 * FillRidersRuntimeData put local riders into outgoing messages, and UpdateRidersInfo and
 * UpdateRidersRuntimeData apply incoming ones. Profiles of unknown riders wait in riderInfos and
 * become network riders only when runtime data for them arrives; data for a rider with no cached
 * profile leads to an info request for its id.
 */
using MPCommon;
using MPCommon.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Network
{
    public class NetworkController : Assets.Scripts.Utils.MonoBehaviourWithLog, IRouteClientWorker, INetworkProvider
    {
        public int Port { get; set; } = 14325;

        public RouteTrainingController trainingController;

        public UIContainer uIContainer;

        #region Fields

        protected Client client;
        private ClientState lastClientState;
        private DateTime lastDisconnectCheck = DateTime.UtcNow;
        /// <summary>
        /// Cache of rider profiles keyed by user id, filled by UpdateRidersInfo for riders not yet
        /// on the training controller. UpdateDataForNetRider takes riders from here when their
        /// first runtime data arrives, and StartClient clears it.
        /// </summary>
        protected Dictionary<int, RouteNetRider> riderInfos = new Dictionary<int, RouteNetRider>();
        protected DateTime infosUpdated = DateTime.MinValue;

        #endregion

        #region Properties

        public string IpAddress { get; set; }
        public string ClientAppId { get; set; }

        #endregion

        #region Client

        protected virtual void StartClient()
        {
            // Does nothing while a client exists or no address is set, so calling this every frame
            // never creates a second client.
            if (client != null || String.IsNullOrEmpty(IpAddress)) { return; }

            // Profiles cached in an earlier session are dropped, so a new connection starts with
            // no stale riders.
            this.riderInfos.Clear();

            client = new Client(ClientAppId, this);
            // The handler is attached before Start, so state changes raised from Start onward
            // reach Client_StateChanged.
            client.StateChanged += Client_StateChanged;
            client.Start(IpAddress, Port);
        }

        public virtual void EndClient()
        {
            if (client != null)
            {
                client.StateChanged -= Client_StateChanged;
                client.Stop();
                // Clearing the field lets Update start a fresh client later through StartClient.
                client = null;
            }
        }

        private void Client_StateChanged(object sender, ClientState e)
        {
            // Repeated notifications of the same state are ignored. EndClient does not reset
            // lastClientState, so the same refusal after a restart shows no second message.
            if (lastClientState != e)
            {
                lastClientState = e;

                switch (e)
                {
                    case ClientState.ServerRefusedOldClient:
                        // Disabling the GameObject stops Unity from calling Update, so no new
                        // client is started after the server rejects this version.
                        gameObject.SetActive(false);
                        uIContainer.flashMessage.ShowFlashMessage("This version is NOT supported in online mode, please update app.");
                        break;
                    case ClientState.ServerRefusedRiderAlreadyConnected:
                        uIContainer.flashMessage.ShowFlashMessage("Online mode failed - User on this device is already connected on another device !");
                        break;
                }
            }
        }

        #endregion

        #region Monobehaviour implemantation

        public void OnDestroy()
        {
            EndClient();
        }

        protected virtual bool ShouldClientStart()
        {
            // Online mode runs only while the training is neither prepared nor finished; a paused
            // training still counts.
            return !(trainingController.Training.IsPrepared || trainingController.Training.IsFinished);
        }

        protected virtual void Update()
        {
            if (this.trainingController == null || this.trainingController.Route == null)
            {
                //not yet initialized
                return;
            }

            if (this.client == null)
            {
                // An auto-stopped training never starts a client, but this check does not end a
                // client that already exists.
                if (this.trainingController.AutoStopped)
                    return;

                if (ShouldClientStart())
                {
                    StartClient();
                }
            }
            else
            {
                // When the training becomes prepared or finished, the client is ended and all
                // network riders are removed. Returning here avoids polling the client that was
                // just stopped.
                if (!ShouldClientStart())
                {
                    EndClient();
                    trainingController.RemoveNetRiders();
                    return;
                }

                client.Poll();
                RemoveInactiveUsers();
            }
        }

        protected virtual void RemoveInactiveUsers()
        {
            // Pruning runs at most once every 5 seconds. A negative age, from the system clock
            // moving backwards, also triggers a run and resets the check time.
            var ageInSec = DateTime.UtcNow.Subtract(lastDisconnectCheck).TotalSeconds;

            if (ageInSec < 0 || ageInSec > 5)
            {
                lastDisconnectCheck = DateTime.UtcNow;
                // Snapshot to an array because RemoveNetRider changes the collection being looped
                // over.
                var riderCopy = trainingController.NetRiders.Values.ToArray();
                foreach (var rider in riderCopy)
                {
                    if (rider.LastUpdateAge > 30)
                    {
                        trainingController.RemoveNetRider(rider.ID);
                    }
                }
            }
        }

        #endregion
        
        #region IRouteClientWorker implementation

        /// <summary>
        /// The room key is the Route kind plus the current route's ID, e.g. route 42 gives
        /// Route/42.
        /// </summary>
        public virtual RoomId RoomId => new RoomId(RideKind.Route, trainingController.Route.ID);
        public virtual bool IsInitializationCompleted => true;

        /// <summary>
        /// Each channel in 0..1 is scaled to 0..255 and truncated, e.g. 0.5 gives 127.
        /// </summary>
        private MPColor GetMPColor(Color color)
        {
            //probably loss of precision, but we need store it only as 3 bytes
            return new MPColor((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255));
        }

        public void FillRidersInfo(RidersInfoMessage msg)
        {
            // Every local real rider is sent, not only the main rider.
            var riders = trainingController.RealRiders.Values.ToArray();
            foreach (var r in riders)
            {
                var info = new RiderInfo
                {
                    Username = r.Name,
                    Id = r.UserID,
                    IsRace = trainingController.RaceMode,
                    Gender = r.Sex == Sex.Male ? RiderGender.Male : RiderGender.Female,
                    Color = GetMPColor(r.Color),
                    AvatarUrl = r.AvatarURL,
                    Ftp = r.FTP,
                };

                msg.Riders.Add(info);
            }
        }

        /// <summary>
        /// Runtime data is built from the main rider only. A missing cadence is sent as NaN and a
        /// missing power as 0, and Time is always 0 here.
        /// </summary>
        protected virtual RiderRuntimeData GetRiderRuntimeData()
        {
            var data = new RiderRuntimeData();
            var rider = trainingController.MainRider;

            data.Id = rider.UserID;
            bool hasValue;
            float cadence = (float)rider.GetCurrentValue(SampleType.Cadence, out hasValue);
            data.Cadence = hasValue ? cadence : float.NaN;
            float power = (float)rider.GetCurrentValue(SampleType.Power, out hasValue);
            data.Power = hasValue ? power : 0;
            data.Time = 0;
            data.Distance = rider.RouteDistance;
            data.Speed = rider.Speed;
            // Prepared takes priority over Paused; any other state counts as Running.
            if (trainingController.Training.IsPrepared)
            {
                data.Status = RiderStatus.Prepared;
            }
            else if (trainingController.Training.IsPaused)
            {
                data.Status = RiderStatus.Paused;
            }
            else
            {
                data.Status = RiderStatus.Running;
            }

            return data;
        }

        public void FillRidersRuntimeData(RidersRuntimeDataMessage msg)
        {
            msg.RidersData.Add(GetRiderRuntimeData());
        }

        public virtual void UpdateRidersInfo(RidersInfoMessage msg)
        {
            // Records the time of the first info message only; later messages leave it unchanged.
            if (infosUpdated == DateTime.MinValue)
            {
                infosUpdated = DateTime.UtcNow;
            }

            foreach (var info in msg.Riders)
            {
                // A rider already on the training controller is updated in place, and the local
                // user's own real riders are skipped. Any other rider is only stored or refreshed
                // in riderInfos, and joins the ride when its runtime data arrives.
                var netInfo = trainingController.GetNetRiderByUserID(info.Id);

                if (netInfo != null)
                {
                    netInfo.UpdateWithNetworkInfo(info);
                }
                else
                {
                    var realRider = trainingController.GetRealRiderByUserID(info.Id);
                    if (realRider == null)
                    {
                        if (!this.riderInfos.TryGetValue(info.Id, out RouteNetRider netRider))
                        {
                            netRider = new RouteNetRider(info.Id);
                            this.riderInfos.Add(info.Id, netRider);
                        }
                        netRider.UpdateWithNetworkInfo(info);
                    }
                }
            }
        }

        protected virtual void SetRuntimeDataForRealRider(RouteRealRider realRider, RiderRuntimeData data)
        {
            //nothing done for base implementation
        }

        protected virtual void UpdateNetRiderWithData(RouteNetRider netRider, RiderRuntimeData data)
        {
            netRider.UpdateWithNetworkData(data);
        }
        
        /// <summary>
        /// Returns true only when the rider is unknown, is not a local real rider, is not
        /// disconnected and has no cached profile, which tells the caller to request its info. A
        /// Disconnected status removes an active network rider and is ignored for an unknown one.
        /// </summary>
        protected virtual bool UpdateDataForNetRider(RouteNetRider netRider, RiderRuntimeData data)
        {
            if (netRider != null)
            {
                if (data.Status == RiderStatus.Disconnected)
                {
                    trainingController.RemoveNetRiderByUserID(data.Id);
                }
                else
                {
                    UpdateNetRiderWithData(netRider, data);
                }
            }
            else
            {
                var realRider = trainingController.GetRealRiderByUserID(data.Id);

                if (realRider != null)
                {
                    SetRuntimeDataForRealRider(realRider, data);
                }
                else if (data.Status != RiderStatus.Disconnected)
                {
                    // The cached profile is updated with the runtime data and then added to the
                    // training controller. The cache entry stays, so the rider can be added again
                    // after a later removal.
                    if (this.riderInfos.ContainsKey(data.Id))
                    {
                        var rider = this.riderInfos[data.Id];
                        UpdateNetRiderWithData(rider, data);
                        trainingController.AddNetRider(rider);
                    }
                    else
                    {
                        //rider without info, request it
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            foreach (var data in msg.RidersData)
            {
                var netRider = trainingController.GetNetRiderByUserID(data.Id);

                // Ids that need info are collected into infoRequestMsg, whose list AddRiderId
                // creates lazily.
                if (UpdateDataForNetRider(netRider, data))
                {
                    infoRequestMsg.AddRiderId(data.Id);
                }
            }
        }

        #endregion
    }
}
