// Stand-in for VContainer.IContainerBuilder: collects the registrations a scope's Configure makes.
namespace VContainer
{
    public interface IContainerBuilder
    {
        /// <summary>Registers <typeparamref name="T"/>, which the container constructs itself.</summary>
        RegistrationBuilder Register<T>(Lifetime lifetime);

        /// <summary>Registers an existing object; it is resolved as is and never constructed.</summary>
        RegistrationBuilder RegisterInstance<T>(T instance);
    }
}
