// Stand-in for ParadoxNotion's reflection helpers: creates and binds the blackboard parameters a task declares.
using System;
using System.Reflection;
using NodeCanvas.Framework;

namespace ParadoxNotion
{
    internal static class ReflectionTools
    {
        /// <summary>Binds every BBParameter field of the task, its base classes' included, to the blackboard.</summary>
        internal static void BindParameters(Task task, IBlackboard blackboard)
        {
            for (var type = task.GetType(); type != null && type != typeof(Task); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(IBindable).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    // A parameter the task never set starts as one holding the type's default, as after the inspector.
                    if (!(field.GetValue(task) is IBindable parameter))
                    {
                        parameter = (IBindable)Activator.CreateInstance(field.FieldType);
                        field.SetValue(task, parameter);
                    }
                    parameter.Bind(blackboard);
                }
            }
        }
    }
}
