// Stand-in for VContainer.IObjectResolverExtensions: the generic resolve and the injection of a whole GameObject.
using UnityEngine;

namespace VContainer
{
    public static class IObjectResolverExtensions
    {
        public static T Resolve<T>(this IObjectResolver resolver) => resolver.Resolve<T>();

        /// <summary>Injects every script on <paramref name="gameObject"/> and its children, inactive ones included.</summary>
        public static void InjectGameObject(this IObjectResolver resolver, GameObject gameObject)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                resolver.Inject(behaviour);
            }
        }
    }
}
