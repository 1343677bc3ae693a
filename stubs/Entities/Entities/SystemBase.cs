// Stand-in for Unity.Entities.SystemBase: the base of the game's systems; its World creates it and runs OnUpdate each frame while Enabled.
namespace Unity.Entities
{
    public abstract class SystemBase
    {
        public World World { get; internal set; }

        public EntityManager EntityManager => World.EntityManager;

        /// <summary>While false the World skips the system's OnUpdate.</summary>
        public bool Enabled { get; set; } = true;

        protected virtual void OnCreate()
        {
        }

        protected abstract void OnUpdate();

        protected virtual void OnDestroy()
        {
        }

        internal void Create() => OnCreate();

        internal void Update() => OnUpdate();

        internal void Destroy() => OnDestroy();
    }
}
