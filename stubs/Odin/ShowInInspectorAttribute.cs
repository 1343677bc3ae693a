// Stand-in for Sirenix.OdinInspector.ShowInInspectorAttribute: an inspector marker; the game names only the namespace.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class ShowInInspectorAttribute : Attribute
    {
    }
}
