/*
 * Round-trip tests for the multiplayer messages: each message is written with NetDataWriter at
 * protocol version 1, read back into a fresh instance and compared. This pins down the default
 * values and the limits that the encoding applies to out-of-range numbers. Two tests also look at
 * the raw writer to fix the wire size of an empty request and of a RoomId.
 */
using System;
using System.Collections.Generic;
using LiteNetLib.Utils;
using MPCommon;
using MPCommon.Messages;
using Xunit;

namespace Tests
{
    using SplitResult = MPCommon.Messages.SplitResult;

    public class MessagesTests
    {
        private const uint Version = 1;

        /// <summary>
        /// The helper serializes the message and reads it back into a new T. It fails if any
        /// written byte is left unread, so Serialize and Deserialize must agree exactly on the
        /// layout.
        /// </summary>
        private static T RoundTrip<T>(T message) where T : IMPNetSerializable, new()
        {
            var w = new NetDataWriter();
            message.Serialize(w, Version);
            var r = new NetDataReader(w);
            var result = new T();
            result.Deserialize(r, Version);
            Assert.Equal(0, r.AvailableBytes);
            return result;
        }

        [Fact]
        public void RidersInfoMessageRoundTrips()
        {
            var msg = new RidersInfoMessage();
            msg.Riders.Add(new RiderInfo { Username = "Anna", Id = 7, IsRace = true, Gender = RiderGender.Female,
                Color = new MPColor(255, 128, 0), AvatarUrl = "http://127.0.0.1/7.png", Ftp = 250.5f });
            // Bo sets no gender, color or FTP, so those read back as defaults; his null avatar URL
            // may come back as null or empty.
            msg.Riders.Add(new RiderInfo { Username = "Bo", Id = 8, AvatarUrl = null });

            var read = RoundTrip(msg).Riders;

            Assert.Equal(2, read.Count);
            var a = read[0];
            Assert.Equal(("Anna", 7, true, RiderGender.Female), (a.Username, a.Id, a.IsRace, a.Gender));
            Assert.Equal((255, 128, 0), (a.Color.R, a.Color.G, a.Color.B));
            Assert.Equal(("http://127.0.0.1/7.png", 250.5f), (a.AvatarUrl, a.Ftp));
            // Bo's gender reads back as Male, the value used when none is set.
            Assert.Equal(("Bo", 8, RiderGender.Male), (read[1].Username, read[1].Id, read[1].Gender));
            Assert.True(string.IsNullOrEmpty(read[1].AvatarUrl));
        }

        [Fact]
        public void RidersRuntimeDataMessageRoundTripsPackedValues()
        {
            var msg = new RidersRuntimeDataMessage();
            // A NaN cadence checks that a missing value survives the trip, while the next two
            // riders carry values outside the packed ranges.
            msg.RidersData.Add(new RiderRuntimeData { Id = 3, Time = 1234, Status = RiderStatus.Paused,
                Distance = 1500.25f, Speed = 12.34f, Power = 250, Cadence = float.NaN });
            msg.RidersData.Add(new RiderRuntimeData { Id = 4, Power = -5, Cadence = 300 });
            msg.RidersData.Add(new RiderRuntimeData { Id = 5, Power = 70000, Cadence = -1 });

            var read = RoundTrip(msg).RidersData;

            Assert.Equal(3, read.Count);
            var d = read[0];
            Assert.Equal((3, 1234u, RiderStatus.Paused, 1500.25f), (d.Id, d.Time, d.Status, d.Distance));
            // Speed 12.34 reads back as 12.3, so speed keeps one decimal.
            Assert.Equal(12.3f, d.Speed);
            Assert.Equal(250f, d.Power);
            Assert.True(float.IsNaN(d.Cadence));
            // Out-of-range values are clamped: power -5 becomes 0 and cadence 300 becomes 254.
            Assert.Equal((0f, 254f), (read[1].Power, read[1].Cadence));
            // At the other ends, power 70000 becomes 65535 and cadence -1 becomes 0.
            Assert.Equal((65535f, 0f), (read[2].Power, read[2].Cadence));
        }

        [Fact]
        public void RidersInfoRequestMessageWritesNullAsZeroAndCapsCount()
        {
            var w = new NetDataWriter();
            new RidersInfoRequestMessage().Serialize(w, Version);
            // A request with no ids writes just a count of 0, four bytes in all.
            Assert.Equal(0, new NetDataReader(w).GetInt());
            Assert.Equal(4, w.Length);

            var request = new RidersInfoRequestMessage();
            request.AddRiderId(11);
            request.AddRiderId(12);
            Assert.Equal(new List<int> { 11, 12 }, RoundTrip(request).RiderIds);

            w = new NetDataWriter();
            // Hand-built input declares a count of 5, but only two ints and a single byte follow.
            w.Put(5);
            w.Put(21);
            w.Put(22);
            w.Put((byte)0);
            var capped = new RidersInfoRequestMessage();
            capped.Deserialize(new NetDataReader(w), Version);
            // Reading stops after the ids actually present, so a declared count larger than the
            // data cannot run past it.
            Assert.Equal(new List<int> { 21, 22 }, capped.RiderIds);
        }

        [Fact]
        public void SplitResultsMessagesRoundTrip()
        {
            var msg = new SplitResultsMessage { Index = 2 };
            msg.AddResult(new SplitResult { RiderId = 1, Time = 61000 });
            msg.AddResult(new SplitResult { RiderId = 9, Time = 59500 });

            var read = RoundTrip(msg);

            Assert.Equal(2, read.Index);
            // Times are in milliseconds, and results keep the order in which they were added.
            Assert.Equal(new[] { (1, 61000u), (9, 59500u) },
                read.Results.ConvertAll(s => (s.RiderId, s.Time)));
            // The request message carries only the split index.
            Assert.Equal(3, RoundTrip(new SplitResultsRequestMesage { Index = 3 }).Index);
        }

        [Fact]
        public void RoomIdIsReadThroughItsConstructor()
        {
            var w = new NetDataWriter();
            new RoomId(RideKind.World, 42).Serialize(w, Version);
            var r = new NetDataReader(w);

            var room = new RoomId(r, Version);

            Assert.Equal((RideKind.World, 42), (room.Kind, room.Id));
            // Kind and id together take six bytes.
            Assert.Equal(6, w.Length);
            // A RoomId that is already built refuses Deserialize, so its fields can only be set
            // through the constructor.
            Assert.Throws<InvalidOperationException>(() => room.Deserialize(new NetDataReader(w), Version));
        }
    }
}
