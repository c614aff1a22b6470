// Stand-in for the multiplayer game server: accepts or refuses joins and relays the riders' messages within a room.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon;
using MPCommon.Messages;

/// <summary>
/// A LiteNetLib server on 127.0.0.1, polled on its own thread. A join brings the app id, the protocol
/// version, the room and the rider ids; a version below the minimum or a rider already connected is
/// refused with one byte, the client state it means. The server relays info and runtime data to the
/// room's other peers, keeps the infos and the split results of each room, and answers requests.
/// </summary>
public class MPServer : IDisposable
{
    private readonly NetManager manager;
    private readonly uint minVersion;
    private readonly NetDataWriter writer = new NetDataWriter();
    private readonly Dictionary<NetPeer, (RoomId Room, uint Version, int[] RiderIds)> peers = new Dictionary<NetPeer, (RoomId, uint, int[])>();
    private readonly Dictionary<RoomId, Dictionary<int, RiderInfo>> infos = new Dictionary<RoomId, Dictionary<int, RiderInfo>>();
    private readonly Dictionary<(RoomId, short), Dictionary<int, SplitResult>> splits = new Dictionary<(RoomId, short), Dictionary<int, SplitResult>>();
    private Thread thread;
    private volatile bool stop;

    public MPServer(uint minVersion = 0)
    {
        this.minVersion = minVersion;
        var listener = new EventBasedNetListener();
        listener.ConnectionRequestEvent += Listener_ConnectionRequest;
        listener.PeerDisconnectedEvent += Listener_PeerDisconnected;
        listener.NetworkReceiveEvent += Listener_NetworkReceive;
        manager = new NetManager(listener) { IPv6Enabled = false };
    }

    public int Port => manager.LocalPort;

    /// <summary>
    /// Port 0 takes a free port (see Port).
    /// </summary>
    public void Start(int port)
    {
        manager.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, port);
        thread = new Thread(() => { while (!stop) { manager.PollEvents(); Thread.Sleep(5); } }) { IsBackground = true };
        thread.Start();
    }

    public void Dispose()
    {
        stop = true;
        thread?.Join();
        manager.Stop();
    }

    private void Listener_ConnectionRequest(ConnectionRequest request)
    {
        NetDataReader data = request.Data;
        data.GetString(); // the app id
        uint version = data.GetUInt();
        RoomId room = new RoomId(data, version);
        int[] riderIds = data.GetIntArray();

        if (version < minVersion)
        {
            request.Reject(new[] { (byte)ClientState.ServerRefusedOldClient });
        }
        else if (peers.Values.Any(p => p.RiderIds.Intersect(riderIds).Any()))
        {
            request.Reject(new[] { (byte)ClientState.ServerRefusedRiderAlreadyConnected });
        }
        else
        {
            peers.Add(request.Accept(), (room, version, riderIds));
        }
    }

    /// <summary>
    /// The room learns of the leaving riders as runtime data with status Disconnected.
    /// </summary>
    private void Listener_PeerDisconnected(NetPeer peer, DisconnectInfo info)
    {
        if (!peers.Remove(peer, out var left)) { return; }
        var msg = new RidersRuntimeDataMessage();
        foreach (int id in left.RiderIds)
        {
            Held(infos, left.Room).Remove(id);
            msg.RidersData.Add(new RiderRuntimeData { Id = id, Status = RiderStatus.Disconnected });
        }
        Send(RoomPeers(left.Room, null), MessageType.RidersRuntimeData, msg);
    }

    private void Listener_NetworkReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
    {
        var (room, version, _) = peers[peer];
        var type = (MessageType)reader.GetByte();
        switch (type)
        {
            case MessageType.RidersInfo:
                var info = Read<RidersInfoMessage>(reader, version);
                info.Riders.ForEach(rider => Held(infos, room)[rider.Id] = rider);
                Send(RoomPeers(room, peer), type, info);
                break;
            case MessageType.RidersRuntimeData:
                Send(RoomPeers(room, peer), type, Read<RidersRuntimeDataMessage>(reader, version));
                break;
            case MessageType.RidersInfoRequest:
                var answer = new RidersInfoMessage();
                foreach (int id in Read<RidersInfoRequestMessage>(reader, version).RiderIds)
                {
                    if (Held(infos, room).TryGetValue(id, out var known)) { answer.Riders.Add(known); }
                }
                Send(new[] { peer }, MessageType.RidersInfo, answer);
                break;
            case MessageType.SplitResults:
                var results = Read<SplitResultsMessage>(reader, version);
                results.Results.ForEach(result => Held(splits, (room, results.Index))[result.RiderId] = result);
                Send(RoomPeers(room, null), type, SplitResults(room, results.Index));
                break;
            case MessageType.SplitResultsRequest:
                short index = Read<SplitResultsRequestMesage>(reader, version).Index;
                Send(new[] { peer }, MessageType.SplitResults, SplitResults(room, index));
                break;
        }
        reader.Recycle();
    }

    private SplitResultsMessage SplitResults(RoomId room, short index)
    {
        var msg = new SplitResultsMessage { Index = index };
        msg.AddResultRange(Held(splits, (room, index)).Values);
        return msg;
    }

    private static T Read<T>(NetDataReader reader, uint version) where T : IMPNetSerializable, new()
    {
        var msg = new T();
        msg.Deserialize(reader, version);
        return msg;
    }

    private static V Held<K, V>(Dictionary<K, V> held, K key) where V : new()
    {
        if (!held.TryGetValue(key, out V value)) { held[key] = value = new V(); }
        return value;
    }

    private List<NetPeer> RoomPeers(RoomId room, NetPeer except)
    {
        return peers.Where(p => p.Value.Room.Equals(room) && p.Key != except).Select(p => p.Key).ToList();
    }

    /// <summary>
    /// Each peer gets the message serialized for its own protocol version.
    /// </summary>
    private void Send(IEnumerable<NetPeer> to, MessageType type, IMPNetSerializable msg)
    {
        foreach (var peer in to)
        {
            writer.Reset();
            writer.Put((byte)type);
            msg.Serialize(writer, peers[peer].Version);
            peer.Send(writer, DeliveryMethod.ReliableOrdered);
        }
    }
}
