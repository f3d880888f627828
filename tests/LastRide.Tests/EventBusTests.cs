/*
 * Checks EventBus rules with a private Ping event. A throwing handler does not stop later ones,
 * and a handler subscribed twice runs once. A handler removed mid-publish is skipped in that same
 * publish, and one added mid-publish first runs on the next publish.
 */
using System;
using System.Collections.Generic;
using LastRide.Core;
using Xunit;

namespace LastRide.Tests
{
    public class EventBusTests
    {
        struct Ping : IGameEvent { }
        readonly List<string> _calls = new List<string>();

        /// <summary>
        /// xUnit builds a new instance for each test, so clearing every bus here starts each test
        /// with no subscribers.
        /// </summary>
        public EventBusTests() => EventBusRegistry.ClearAll();

        [Fact]
        public void ThrowingHandlerDoesNotStopTheOthers()
        {
            EventBus<Ping>.Subscribe(_ => throw new InvalidOperationException("test"));
            EventBus<Ping>.Subscribe(_ => _calls.Add("b"));
            EventBus<Ping>.Publish(default);
            Assert.Equal(new[] { "b" }, _calls);
        }

        [Fact]
        public void DuplicatesAreIgnored()
        {
            Action<Ping> h = _ => _calls.Add("h");
            EventBus<Ping>.Subscribe(h);
            EventBus<Ping>.Subscribe(h);
            EventBus<Ping>.Publish(default);
            Assert.Single(_calls);
        }

        [Fact]
        public void UnsubscribingDuringPublishSkipsTheRemoved()
        {
            Action<Ping> b = _ => _calls.Add("b"), c = _ => _calls.Add("c");
            EventBus<Ping>.Subscribe(_ => { _calls.Add("a"); EventBus<Ping>.Unsubscribe(b); });
            EventBus<Ping>.Subscribe(b);
            EventBus<Ping>.Subscribe(c);
            EventBus<Ping>.Publish(default);
            EventBus<Ping>.Publish(default);
            // Trace: the first publish runs a, which removes b, so b is skipped and c runs; the
            // second runs a and c, leaving two subscribers.
            Assert.Equal(new[] { "a", "c", "a", "c" }, _calls);
            Assert.Equal(2, EventBus<Ping>.SubscriberCount);
        }

        [Fact]
        public void HandlerAddedDuringPublishIsCalledFromTheNext()
        {
            bool added = false;
            EventBus<Ping>.Subscribe(_ =>
            {
                _calls.Add("a");
                if (!added) { added = true; EventBus<Ping>.Subscribe(__ => _calls.Add("late")); }
            });
            EventBus<Ping>.Publish(default);
            Assert.Equal(new[] { "a" }, _calls);
            EventBus<Ping>.Publish(default);
            Assert.Equal(new[] { "a", "a", "late" }, _calls);
        }
    }
}
