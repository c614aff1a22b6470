using MPCommon.Messages;

namespace MPCommon
{
    /// <summary>
    /// The game's side of a Client: it fills the messages sent and takes the ones received.
    /// </summary>
    public interface IRouteClientWorker
    {
        RoomId RoomId { get; }
        bool IsInitializationCompleted { get; }

        void FillRidersInfo(RidersInfoMessage msg);
        void FillRidersRuntimeData(RidersRuntimeDataMessage msg);
        void UpdateRidersInfo(RidersInfoMessage msg);
        /// <summary>
        /// Ids added to infoRequestMsg are asked of the server.
        /// </summary>
        void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg);
    }
}
