// Stand-in for MoreMountains.Tools.MMEventManager (Feel): the event bus, with the start and stop listening extensions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMEventManager
    {
        private static readonly Dictionary<Type, List<object>> _listeners = new Dictionary<Type, List<object>>();

        static MMEventManager() => EngineLoop.Resetting += () => _listeners.Clear();

        /// <summary>Sends the event to every listener of its type, in the order they started listening.</summary>
        public static void TriggerEvent<T>(T newEvent) where T : struct
        {
            if (!_listeners.TryGetValue(typeof(T), out var listeners))
            {
                return;
            }
            // This stub calls the oldest listener first, while Feel's manager walks the list from
            // the newest backwards.
            foreach (MMEventListener<T> listener in listeners.ToArray())
            {
                listener.OnMMEvent(newEvent);
            }
        }

        public static void MMEventStartListening<T>(this MMEventListener<T> caller) where T : struct
        {
            if (!_listeners.TryGetValue(typeof(T), out var listeners))
            {
                listeners = new List<object>();
                _listeners[typeof(T)] = listeners;
            }
            if (!listeners.Exists(listener => ReferenceEquals(listener, caller)))
            {
                listeners.Add(caller);
            }
        }

        public static void MMEventStopListening<T>(this MMEventListener<T> caller) where T : struct
        {
            if (_listeners.TryGetValue(typeof(T), out var listeners))
            {
                listeners.RemoveAll(listener => ReferenceEquals(listener, caller));
            }
        }
    }
}
