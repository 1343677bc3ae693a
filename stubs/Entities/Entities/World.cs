// Stand-in for Unity.Entities.World: the entity world with its systems, updated each frame after the frame's callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Entities
{
    /// <summary>
    /// The default world is made on first use and creates every system of the game, as the engine's bootstrap does; it runs
    /// their OnUpdate each frame (EngineLoop.LateTick) and is dropped when the engine is reset.
    /// </summary>
    public sealed class World
    {
        private static World _default;
        private readonly List<SystemBase> _systems = new List<SystemBase>();

        internal readonly EntityStore Store = new EntityStore();

        static World()
        {
            EngineLoop.Resetting += ResetDefault;
        }

        private World()
        {
        }

        public static World DefaultGameObjectInjectionWorld
        {
            get
            {
                if (_default == null)
                {
                    _default = new World();
                    EngineLoop.LateTick += _default.Update;
                    foreach (var type in typeof(World).Assembly.GetTypes())
                    {
                        if (typeof(SystemBase).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters)
                        {
                            _default.GetOrCreateSystem(type);
                        }
                    }
                }
                return _default;
            }
        }

        public EntityManager EntityManager => new EntityManager(this);

        public bool IsCreated { get; private set; } = true;

        /// <summary>The world's systems, in creation order.</summary>
        public IReadOnlyList<SystemBase> Systems => _systems;

        /// <summary>The world's system of type <typeparamref name="T"/>, or null when it has none.</summary>
        public T GetExistingSystem<T>() where T : SystemBase => (T)_systems.FirstOrDefault(s => s.GetType() == typeof(T));

        /// <summary>The world's system of type <typeparamref name="T"/>, created (and its OnCreate run) when it has none yet.</summary>
        public T GetOrCreateSystem<T>() where T : SystemBase => (T)GetOrCreateSystem(typeof(T));

        private SystemBase GetOrCreateSystem(Type type)
        {
            var system = _systems.FirstOrDefault(s => s.GetType() == type);
            if (system != null)
            {
                return system;
            }
            system = (SystemBase)Activator.CreateInstance(type, true);
            system.World = this;
            _systems.Add(system);
            system.Create();
            return system;
        }

        /// <summary>Runs OnUpdate of each enabled system, in creation order; an exception is logged and the others go on.</summary>
        private void Update()
        {
            foreach (var system in _systems.ToArray())
            {
                if (!system.Enabled)
                {
                    continue;
                }
                try
                {
                    system.Update();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void ResetDefault()
        {
            if (_default == null)
            {
                return;
            }
            var world = _default;
            _default = null;
            EngineLoop.LateTick -= world.Update;
            foreach (var system in world._systems)
            {
                try
                {
                    system.Destroy();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            world._systems.Clear();
            world.IsCreated = false;
        }
    }
}
