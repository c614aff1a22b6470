/*
 * Start stores the address and connects, sending app id, protocol version, room and rider ids.
 * Poll then pumps LiteNetLib events. Once the client is connected and the worker has finished
 * initializing, it sends riders info every five seconds and runtime data every 200 ms. State moves
 * through Connecting and Connected to Disconnected or to a refusal taken from the server's byte.
 * Only Disconnected is retried, gated by a five-second TimeOutDecision. Each message type has a
 * single instance, recycled before every fill or read, so neither the worker nor a handler may
 * keep a message after the call returns.
 */
using System;
using System.Linq;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon
{
    /// <summary>
    /// Joins the worker's riders to their room on the multiplayer server. Events, sends and
    /// reconnects all happen in Poll, on the caller's thread.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Sent in the connect data and passed to every message's Serialize and Deserialize.
        /// </summary>
        public const uint ProtocolVersion = 1;

        private static readonly TimeSpan InfoInterval = TimeSpan.FromSeconds(5);

        private readonly string appId;
        private readonly IRouteClientWorker worker;
        private readonly NetManager manager;
        /// <summary>
        /// A single writer serves the connect data and every send. Each user resets it first, which
        /// works only because all of them run on the Poll thread.
        /// </summary>
        private readonly NetDataWriter writer = new NetDataWriter();
        private readonly PollTimer runtimeDataTimer;
        private readonly PollTimer infoTimer;
        private TimeOutDecision reconnect = new TimeOutDecision(TimeSpan.FromSeconds(5));
        private DateTime lastConnect;

        private readonly RidersInfoMessage infoMsg = new RidersInfoMessage();
        private readonly RidersRuntimeDataMessage runtimeDataMsg = new RidersRuntimeDataMessage();
        private readonly RidersInfoRequestMessage infoRequestMsg = new RidersInfoRequestMessage();
        private readonly SplitResultsMessage splitResultsMsg = new SplitResultsMessage();

        private NetPeer server;
        private string ip;
        private int port;

        public Client(string appId, IRouteClientWorker worker)
        {
            this.appId = appId;
            this.worker = worker;
            // These timers are driven only from Poll below, so their sends happen on the thread
            // that calls Poll.
            runtimeDataTimer = new PollTimer(SendRuntimeData, TimeSpan.FromMilliseconds(200));
            infoTimer = new PollTimer(SendInfo, InfoInterval);

            var listener = new EventBasedNetListener();
            listener.PeerConnectedEvent += Listener_PeerConnected;
            listener.PeerDisconnectedEvent += Listener_PeerDisconnected;
            listener.NetworkReceiveEvent += Listener_NetworkReceive;
            manager = new NetManager(listener);
        }

        public event EventHandler<ClientState> StateChanged;

        /// <summary>
        /// A split's results as the server holds them; the message is reused once the handlers
        /// return.
        /// </summary>
        public event EventHandler<SplitResultsMessage> SplitResultsReceived;

        public ClientState State { get; private set; }

        public void Start(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
            manager.Start();
            reconnect.Set(out lastConnect);
            Connect();
        }

        public void Stop()
        {
            manager.Stop();
            server = null;
        }

        public void Poll()
        {
            manager.PollEvents();

            if (State == ClientState.Connected)
            {
                // Until the worker finishes initializing, neither timer is polled and nothing is
                // sent, although the connection stays up.
                if (!worker.IsInitializationCompleted) { return; }
                infoTimer.Poll();
                runtimeDataTimer.Poll();
            }
            // A refused client stays refused: only a lost or failed connection is retried.
            else if (State == ClientState.Disconnected && reconnect.CheckAndSet(ref lastConnect))
            {
                Connect();
            }
        }

        public void SendSplitResults(SplitResultsMessage msg) { Send(MessageType.SplitResults, msg); }

        public void RequestSplitResults(short index)
        {
            Send(MessageType.SplitResultsRequest, new SplitResultsRequestMesage { Index = index });
        }

        /// <summary>
        /// The connection data: app id, protocol version, room and the ids of the worker's riders.
        /// </summary>
        private void Connect()
        {
            infoMsg.Recycle();
            worker.FillRidersInfo(infoMsg);
            writer.Reset();
            writer.Put(appId);
            writer.Put(ProtocolVersion);
            worker.RoomId.Serialize(writer, ProtocolVersion);
            // The rider ids come from the info message filled just above.
            writer.PutArray(infoMsg.Riders.Select(r => r.Id).ToArray());
            // The returned peer exists at once, but the state stays Connecting until the
            // PeerConnected event arrives.
            server = manager.Connect(ip, port, writer);
            SetState(ClientState.Connecting);
        }

        private void SetState(ClientState state)
        {
            // Setting the same state again raises no StateChanged.
            if (State == state) { return; }
            State = state;
            StateChanged?.Invoke(this, state);
        }

        private void Send(MessageType type, IMPNetSerializable msg)
        {
            // Messages sent while not connected are dropped, not queued.
            if (State != ClientState.Connected) { return; }
            writer.Reset();
            // The type byte precedes the body, and Listener_NetworkReceive switches on it.
            writer.Put((byte)type);
            msg.Serialize(writer, ProtocolVersion);
            server.Send(writer, DeliveryMethod.ReliableOrdered);
        }

        private void SendInfo()
        {
            // The first info goes at once after connecting, later ones at the interval.
            infoTimer.Restart(InfoInterval);
            // Cleared and refilled so that each send reflects the worker's current riders.
            infoMsg.Recycle();
            worker.FillRidersInfo(infoMsg);
            Send(MessageType.RidersInfo, infoMsg);
        }

        private void SendRuntimeData()
        {
            runtimeDataMsg.Recycle();
            worker.FillRidersRuntimeData(runtimeDataMsg);
            Send(MessageType.RidersRuntimeData, runtimeDataMsg);
        }

        private static void Read<T>(T msg, NetDataReader reader) where T : IMPNetSerializable, IRecyclable
        {
            msg.Recycle();
            msg.Deserialize(reader, ProtocolVersion);
        }

        private void Listener_PeerConnected(NetPeer peer)
        {
            // Restarted on every connect, reconnects included.
            infoTimer.Restart(TimeSpan.Zero);
            SetState(ClientState.Connected);
        }

        private void Listener_PeerDisconnected(NetPeer peer, DisconnectInfo info)
        {
            server = null;
            // A refusal carries its reason as one byte: the matching state.
            if (info.Reason == DisconnectReason.ConnectionRejected && info.AdditionalData.AvailableBytes > 0)
            {
                // The byte becomes the state directly; for example, 3 gives
                // ServerRefusedOldClient. Poll never retries a refused state.
                SetState((ClientState)info.AdditionalData.GetByte());
            }
            else
            {
                SetState(ClientState.Disconnected);
            }
        }

        private void Listener_NetworkReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
        {
            // Message types not listed here are ignored, and the reader is still recycled below.
            switch ((MessageType)reader.GetByte())
            {
                case MessageType.RidersInfo:
                    Read(infoMsg, reader);
                    worker.UpdateRidersInfo(infoMsg);
                    break;
                case MessageType.RidersRuntimeData:
                    Read(runtimeDataMsg, reader);
                    // Cleared before the worker adds ids to it. A request goes back only when the
                    // worker asked for at least one rider.
                    infoRequestMsg.Recycle();
                    worker.UpdateRidersRuntimeData(runtimeDataMsg, infoRequestMsg);
                    if (infoRequestMsg.HasRiderIds) { Send(MessageType.RidersInfoRequest, infoRequestMsg); }
                    break;
                case MessageType.SplitResults:
                    Read(splitResultsMsg, reader);
                    // Handlers get the shared instance, which the next SplitResults packet
                    // overwrites.
                    SplitResultsReceived?.Invoke(this, splitResultsMsg);
                    break;
            }
            // Hands the reader back to LiteNetLib's pool, so it must not be used after this
            // handler returns.
            reader.Recycle();
        }
    }
}
