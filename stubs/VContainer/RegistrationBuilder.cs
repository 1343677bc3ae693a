// Stand-in for VContainer.RegistrationBuilder: one registration and the types it is resolved as.
using System;
using System.Collections.Generic;

namespace VContainer
{
    public class RegistrationBuilder
    {
        internal readonly Type ImplementationType;
        internal readonly Lifetime Lifetime;
        internal readonly object Instance;
        internal readonly bool HasInstance;
        internal readonly List<Type> ServiceTypes = new List<Type>();

        internal RegistrationBuilder(Type implementationType, Lifetime lifetime, object instance, bool hasInstance)
        {
            ImplementationType = implementationType;
            Lifetime = lifetime;
            Instance = instance;
            HasInstance = hasInstance;
        }

        public RegistrationBuilder As<TInterface>() => As(typeof(TInterface));

        public RegistrationBuilder As<TInterface1, TInterface2>() => As(typeof(TInterface1), typeof(TInterface2));

        public RegistrationBuilder As<TInterface1, TInterface2, TInterface3>() => As(typeof(TInterface1), typeof(TInterface2), typeof(TInterface3));

        /// <summary>Resolvable as the registered type itself.</summary>
        public RegistrationBuilder AsSelf() => As(ImplementationType);

        /// <summary>Resolvable as each interface the registered type implements, not as the type itself.</summary>
        public RegistrationBuilder AsImplementedInterfaces() => As(ImplementationType.GetInterfaces());

        private RegistrationBuilder As(params Type[] types)
        {
            foreach (var type in types)
            {
                if (!type.IsAssignableFrom(ImplementationType))
                {
                    throw new VContainerException(type, $"{ImplementationType} is not assignable to {type}.");
                }
                if (!ServiceTypes.Contains(type))
                {
                    ServiceTypes.Add(type);
                }
            }
            return this;
        }
    }
}
