/*
 * Small utilities are checked here: the lowest free id, the timing of PollTimer and
 * TimeOutDecision against a 50 ms timeout, JSON pretty printing, and SafeDictionary's Add and
 * indexer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Scripts.Utils;
using fastJSON;
using MPCommon;
using Xunit;

namespace Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Each 70 ms sleep passes this timeout with 20 ms to spare.
        /// </summary>
        private static readonly TimeSpan TimeOut = TimeSpan.FromMilliseconds(50);

        [Theory]
        [InlineData(new[] { 1, 2, 4 }, 1, 3)]
        [InlineData(new int[0], 1, 1)]
        [InlineData(new[] { 0, 1, 2 }, 0, 3)]
        [InlineData(new[] { 9, -3, 1, 1 }, 1, 2)]
        public void GenerateIdTakesFirstFreeId(int[] reserved, int minId, int expected)
        {
            // The result is the lowest id at or above minId that is not in the list: {9, −3, 1, 1}
            // from 1 gives 2, and an empty list gives minId.
            Assert.Equal(expected, IdGenerator.GenerateId(new List<int>(reserved), minId));
        }

        [Fact]
        public void PollTimerFiresAfterTimeOutWhileEnabled()
        {
            int calls = 0;
            var timer = new PollTimer(() => calls++, TimeOut);
            timer.Poll();
            Assert.Equal(0, calls);
            Thread.Sleep(70);
            timer.Poll();
            timer.Poll();
            // A second poll right after a firing does not fire again.
            Assert.Equal(1, calls);

            timer.Enabled = false;
            Thread.Sleep(70);
            timer.Poll();
            Assert.Equal(1, calls);

            timer.Enabled = true;
            timer.Poll();
            // Re-enabling does not fire at once, even though over 50 ms have passed; a full
            // timeout must pass again.
            Assert.Equal(1, calls);
            Thread.Sleep(70);
            timer.Poll();
            Assert.Equal(2, calls);
        }

        [Fact]
        public void TimeOutDecisionAllowsOncePerTimeOut()
        {
            var decision = new TimeOutDecision(TimeOut);
            DateTime time;
            decision.Reset(out time);
            // After Reset the first check passes and sets the time, so the next check fails.
            Assert.True(decision.CheckAndSet(ref time));
            Assert.False(decision.CheckAndSet(ref time));

            decision.Set(out time);
            // Set blocks checks until the timeout has passed.
            Assert.False(decision.CheckAndSet(ref time));
            Thread.Sleep(70);
            Assert.True(decision.CheckAndSet(ref time));
        }

        [Fact]
        public void PrettyPrintIndentsOutsideStrings()
        {
            // The brace inside the key and the escaped quote inside the value are string content,
            // so they neither indent nor end the string.
            var output = Formatter.PrettyPrint("{\"a{\": \"x\\\"}\" , \"b\":[1, 2]}", "  ");
            var expected = string.Join(Environment.NewLine,
                "{", "  \"a{\" : \"x\\\"}\",", "  \"b\" : [", "    1,", "    2", "  ]", "}");
            Assert.Equal(expected, output);
        }

        [Fact]
        public void SafeDictionaryAddKeepsFirstIndexerOverwrites()
        {
            var d = new SafeDictionary<int, string>();
            d.Add(1, "a");
            d.Add(1, "b");
            Assert.Equal("a", d[1]);
            d[1] = "c";
            // The indexer replaces the value without adding an entry, and Add ignored the
            // duplicate key.
            Assert.Equal(("c", 1), (d[1], d.Count));
            Assert.Throws<KeyNotFoundException>(() => d[2]);
        }
    }
}
