// Stand-in for Steamworks.Callback (Steamworks.NET): a handler of one kind of Steam callback, called when the client posts one.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    /// <summary>
    /// Each handler is stored by callback type and run for posted values on each
    /// EngineLoop.LateTick, not when SteamAPI.RunCallbacks is called as in Steamworks.NET; a
    /// handler here can never be unregistered.
    /// </summary>
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate _func;

        private Callback(DispatchDelegate func)
        {
            _func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            CallbackDispatcher.Register(typeof(T), value => callback._func((T)value));
            return callback;
        }
    }

    /// <summary>Delivers the posted callbacks to their handlers after each frame's scripts, as the Steam client's callbacks are run.</summary>
    internal static class CallbackDispatcher
    {
        private static readonly Dictionary<Type, List<Action<object>>> _handlers = new Dictionary<Type, List<Action<object>>>();
        private static readonly List<object> _posted = new List<object>();

        static CallbackDispatcher()
        {
            EngineLoop.LateTick += Run;
            EngineLoop.Resetting += () =>
            {
                _handlers.Clear();
                _posted.Clear();
            };
        }

        internal static void Register(Type type, Action<object> handler)
        {
            if (!_handlers.TryGetValue(type, out var handlers))
            {
                handlers = new List<Action<object>>();
                _handlers[type] = handlers;
            }
            handlers.Add(handler);
        }

        internal static void Post(object value) => _posted.Add(value);

        private static void Run()
        {
            var posted = _posted.ToArray();
            _posted.Clear();
            foreach (var value in posted)
            {
                if (_handlers.TryGetValue(value.GetType(), out var handlers))
                {
                    foreach (var handler in handlers.ToArray())
                    {
                        handler(value);
                    }
                }
            }
        }
    }
}
