/*
 * Checks that an EventPool delivers a posted event only to handlers whose key matches and whose
 * args type the posted args can be assigned to. It also checks that a throwing handler does not
 * stop the others, and that Clear removes every subscription.
 */
using System;
using System.Collections.Generic;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Events;
using Xunit;

namespace Tobii.Cx.Common.Tests
{
    public class EventPoolTests
    {
        [Fact]
        public void EventsReachTheHandlersOfTheirKeyAndType()
        {
            var pool = new EventPool<PowerBoardEvent>();
            var received = new List<string>();
            pool.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.Temperature, (s, a) => received.Add("any"));
            pool.Subscribe<TemperatureEventArgs>(PowerBoardEvent.ChassiTemperature, (s, a) => received.Add("temperature " + a.ChassiTemperature));
            // This handler has the same key as the first, but the posted TemperatureEventArgs is
            // not a TextEventArgs, so it is skipped; the serial handler is skipped because of its
            // key.
            pool.Subscribe<TextEventArgs>(PowerBoardEvent.Temperature, (s, a) => received.Add("text"));
            pool.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.SerialNumber, (s, a) => received.Add("serial"));

            pool.PostEvent(PowerBoardEvent.Temperature, this, new TemperatureEventArgs(PowerBoardEvent.Temperature, true, "TMP,30,40,+"), false);

            // The ChassiTemperature handler is expected to receive the post made under Temperature
            // and to see 40, the second number of the answer.
            Assert.Equal(new[] { "any", "temperature 40" }, received);
        }

        [Fact]
        public void AFailingHandlerDoesNotStopTheOthers()
        {
            var pool = new EventPool<PowerBoardEvent>();
            int calls = 0;
            pool.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.Gps, (s, a) => { throw new InvalidOperationException(); });
            pool.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.Gps, (s, a) => calls++);

            pool.PostEvent(PowerBoardEvent.Gps, this, new EnabledEventArgs(PowerBoardEvent.Gps, true, true), false);
            // Clear drops both subscriptions, so the second post reaches no handler and calls
            // stays at the 1 from the first post, where the throwing handler did not stop its
            // neighbour.
            pool.Clear();
            pool.PostEvent(PowerBoardEvent.Gps, this, new EnabledEventArgs(PowerBoardEvent.Gps, true, true), false);

            Assert.Equal(1, calls);
        }
    }
}
