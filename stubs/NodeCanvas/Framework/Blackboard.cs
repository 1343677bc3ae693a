// Stand-in for NodeCanvas.Framework.Blackboard: the named variables that the tasks of an owner's graph share.
using System.Collections.Generic;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public interface IBlackboard
    {
        bool HasVariable(string name);

        T GetVariableValue<T>(string name);

        void SetVariableValue(string name, object value);
    }

    public class Blackboard : MonoBehaviour, IBlackboard
    {
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();

        public bool HasVariable(string name) => _variables.ContainsKey(name);

        /// <summary>The variable's value; the type's default when there is no such variable.</summary>
        public T GetVariableValue<T>(string name) => _variables.TryGetValue(name, out var value) && value is T typed ? typed : default;

        public void SetVariableValue(string name, object value) => _variables[name] = value;
    }
}
