// Stand-in for VContainer.ContainerBuilder: collects registrations and builds the container from them.
using System;
using System.Collections.Generic;

namespace VContainer
{
    public class ContainerBuilder : IContainerBuilder
    {
        private readonly List<RegistrationBuilder> _registrations = new List<RegistrationBuilder>();

        public RegistrationBuilder Register<T>(Lifetime lifetime) => Add(new RegistrationBuilder(typeof(T), lifetime, null, false));

        public RegistrationBuilder RegisterInstance<T>(T instance)
        {
            var type = ReferenceEquals(instance, null) ? typeof(T) : instance.GetType();
            return Add(new RegistrationBuilder(type, Lifetime.Singleton, instance, true));
        }

        /// <summary>Builds the container; what it does not hold is looked up in the container <paramref name="parent"/> returns at that time.</summary>
        internal ObjectResolver Build(Func<IObjectResolver> parent) => new ObjectResolver(_registrations, parent);

        private RegistrationBuilder Add(RegistrationBuilder registration)
        {
            _registrations.Add(registration);
            return registration;
        }
    }
}
