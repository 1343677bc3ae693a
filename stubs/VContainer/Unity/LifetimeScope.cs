// Stand-in for VContainer.Unity.LifetimeScope: a scene object that builds its container in Awake from Configure.
using UnityEngine;

namespace VContainer.Unity
{
    [DefaultExecutionOrder(-5000)]
    public class LifetimeScope : MonoBehaviour
    {
        /// <summary>The container built from this scope's Configure; null until Awake.</summary>
        public IObjectResolver Container { get; private set; }

        /// <summary>The scope whose registrations this one's container falls back to, looked up at each resolve; none here.</summary>
        protected virtual LifetimeScope Parent => null;

        protected virtual void Awake()
        {
            var builder = new ContainerBuilder();
            Configure(builder);
            Container = builder.Build(() =>
            {
                var parent = Parent;
                return parent != null && parent != this ? parent.Container : null;
            });
        }

        protected virtual void Configure(IContainerBuilder builder)
        {
        }
    }
}
