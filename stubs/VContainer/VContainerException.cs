// Stand-in for VContainer.VContainerException: thrown when a type cannot be resolved.
using System;

namespace VContainer
{
    public class VContainerException : Exception
    {
        public VContainerException(Type invalidType, string message) : base(message)
        {
            InvalidType = invalidType;
        }

        public Type InvalidType { get; }
    }
}
