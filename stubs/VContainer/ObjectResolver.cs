// Stand-in for VContainer's container: resolves registrations, constructs and injects, and falls back to a parent scope.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VContainer
{
    internal sealed class ObjectResolver : IObjectResolver
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private readonly Dictionary<Type, RegistrationBuilder> _registrations = new Dictionary<Type, RegistrationBuilder>();
        private readonly Dictionary<RegistrationBuilder, object> _singletons = new Dictionary<RegistrationBuilder, object>();
        private readonly HashSet<Type> _resolving = new HashSet<Type>();
        private readonly Func<IObjectResolver> _parent;

        internal ObjectResolver(IEnumerable<RegistrationBuilder> registrations, Func<IObjectResolver> parent)
        {
            _parent = parent;
            foreach (var registration in registrations)
            {
                var types = registration.ServiceTypes.Count > 0 ? registration.ServiceTypes : new List<Type> { registration.ImplementationType };
                foreach (var type in types)
                {
                    _registrations[type] = registration;
                }
            }
        }

        /// <summary>
        /// IObjectResolver itself has no registration in this stub, so resolving it goes to the
        /// parent or throws, unlike VContainer, which hands back the resolving container.
        /// </summary>
        public object Resolve(Type type)
        {
            if (_registrations.TryGetValue(type, out var registration))
            {
                return Get(registration);
            }
            // In this stub a Scoped registration of a parent scope is built and kept by the
            // parent, whereas VContainer gives each child scope its own instance.
            var parent = _parent?.Invoke();
            if (parent != null)
            {
                return parent.Resolve(type);
            }
            throw new VContainerException(type, $"No such registration of type: {type}");
        }

        public void Inject(object instance)
        {
            if (instance == null)
            {
                return;
            }
            var chain = new Stack<Type>();
            for (var t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Push(t);
            }
            foreach (var type in chain)
            {
                foreach (var field in type.GetFields(Members).Where(f => f.IsDefined(typeof(InjectAttribute), true)))
                {
                    field.SetValue(instance, Resolve(field.FieldType));
                }
                foreach (var property in type.GetProperties(Members).Where(p => p.IsDefined(typeof(InjectAttribute), true)))
                {
                    property.SetValue(instance, Resolve(property.PropertyType));
                }
                foreach (var method in type.GetMethods(Members).Where(m => m.IsDefined(typeof(InjectAttribute), true)))
                {
                    method.Invoke(instance, method.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
                }
            }
        }

        private object Get(RegistrationBuilder registration)
        {
            if (registration.HasInstance)
            {
                return registration.Instance;
            }
            if (registration.Lifetime == Lifetime.Transient)
            {
                return Construct(registration.ImplementationType);
            }
            // Singleton and Scoped: one object for this container, shared by every type it is registered as.
            if (!_singletons.TryGetValue(registration, out var instance))
            {
                instance = Construct(registration.ImplementationType);
                _singletons[registration] = instance;
            }
            return instance;
        }

        /// <summary>Calls the constructor marked [Inject], or else the one with the most parameters, then injects the object.</summary>
        private object Construct(Type type)
        {
            // This stub finds circular dependencies only when a type is constructed, unlike
            // VContainer, which rejects them when the container is built.
            if (!_resolving.Add(type))
            {
                throw new VContainerException(type, $"Circular dependency detected while constructing {type}.");
            }
            try
            {
                var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), true))
                    ?? constructors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                    ?? constructors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
                if (constructor == null)
                {
                    throw new VContainerException(type, $"Type does not have a constructor: {type}");
                }
                var instance = constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
                Inject(instance);
                return instance;
            }
            finally
            {
                _resolving.Remove(type);
            }
        }
    }
}
