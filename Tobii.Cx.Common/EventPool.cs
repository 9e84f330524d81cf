using System;
using System.Collections.Generic;
using System.Threading;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.Common
{
    /// <summary>
    /// Handlers by key. A handler takes the event args of its own type: an event posted with args
    /// of another type passes it by. A handler that throws is logged and the others still run.
    /// </summary>
    public class EventPool<TKey>
    {
        private readonly Dictionary<TKey, List<EventHandler<EventArgs>>> _handlers = new Dictionary<TKey, List<EventHandler<EventArgs>>>();

        public void Subscribe<TEventArgs>(TKey key, EventHandler<TEventArgs> handler) where TEventArgs : EventArgs
        {
            lock (_handlers)
            {
                List<EventHandler<EventArgs>> handlers;
                if (!_handlers.TryGetValue(key, out handlers))
                {
                    handlers = new List<EventHandler<EventArgs>>();
                    _handlers.Add(key, handlers);
                }
                handlers.Add((sender, args) =>
                {
                    var typedArgs = args as TEventArgs;
                    if (typedArgs != null)
                    {
                        handler(sender, typedArgs);
                    }
                });
            }
        }

        /// <summary>Runs the key's handlers on this thread, or on the thread pool when asynchronous.</summary>
        public void PostEvent(TKey key, object sender, EventArgs args, bool asynchronous)
        {
            EventHandler<EventArgs>[] handlers;
            lock (_handlers)
            {
                List<EventHandler<EventArgs>> list;
                if (!_handlers.TryGetValue(key, out list))
                {
                    return;
                }
                handlers = list.ToArray();
            }

            if (asynchronous)
            {
                ThreadPool.QueueUserWorkItem(state => Deliver(handlers, key, sender, args));
            }
            else
            {
                Deliver(handlers, key, sender, args);
            }
        }

        public void Clear()
        {
            lock (_handlers)
            {
                _handlers.Clear();
            }
        }

        private static void Deliver(IEnumerable<EventHandler<EventArgs>> handlers, TKey key, object sender, EventArgs args)
        {
            foreach (var handler in handlers)
            {
                try
                {
                    handler(sender, args);
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat(ex, "Event handler for {0} failed", key);
                }
            }
        }
    }

    public static class EventHelper
    {
        /// <summary>Raises an event whose handler may be null.</summary>
        public static void Fire<TEventArgs>(EventHandler<TEventArgs> handler, object sender, TEventArgs args) where TEventArgs : EventArgs
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
