using VContainer;
using VContainer.Unity;

namespace NORDEVEX
{
    /// <summary>
    /// Base of the game's container scopes. The scope that set <see cref="_Instance"/> last is the one
    /// the game resolves from; every scope falls back to the global (root) scope's registrations.
    /// </summary>
    public class CoreLifetimeScope : LifetimeScope
    {
        /// <summary>
        /// The current game scope, set by the scope in its Configure.
        /// </summary>
        public static CoreLifetimeScope _Instance;

        /// <summary>
        /// The global scope, set by it in its Configure.
        /// </summary>
        public static CoreLifetimeScope _RootInstance;

        public static CoreLifetimeScope Instance => _Instance;

        /// <summary>
        /// The current game scope's container, or the global scope's when no game scope is alive.
        /// </summary>
        public static IObjectResolver SharedContainer
        {
            get
            {
                if (_Instance != null)
                {
                    return _Instance.Container;
                }
                return _RootInstance != null ? _RootInstance.Container : null;
            }
        }

        /// <summary>
        /// Any scope other than the global one falls back to the global scope's registrations.
        /// </summary>
        protected override LifetimeScope Parent => this == _RootInstance ? null : _RootInstance;
    }
}
