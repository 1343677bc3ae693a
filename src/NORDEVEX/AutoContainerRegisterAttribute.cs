using System;

namespace NORDEVEX
{
    /// <summary>
    /// Marks a component that GameLifetimeScope registers, by its interfaces, when it sits on one of
    /// the scope's listed transforms.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AutoContainerRegisterAttribute : Attribute
    {
    }
}
