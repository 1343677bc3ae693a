// Stand-in for VContainer.IObjectResolver: a built container that resolves registered types and injects objects.
using System;

namespace VContainer
{
    public interface IObjectResolver
    {
        /// <summary>The object registered as <paramref name="type"/>; throws VContainerException when none is.</summary>
        object Resolve(Type type);

        T Resolve<T>() => (T)Resolve(typeof(T));

        /// <summary>Fills the fields and properties of <paramref name="instance"/> marked [Inject] and calls its [Inject] methods.</summary>
        void Inject(object instance);
    }
}
