// Stand-in for NodeCanvas.Framework.BBParameter<T>: a task's value, kept in the task or, when named, in a blackboard variable shared by the graph's tasks.
using System;
using UnityEngine;

namespace NodeCanvas.Framework
{
    [Serializable]
    public class BBParameter<T> : IBindable
    {
        /// <summary>The blackboard variable this parameter reads and writes; empty keeps the value in the parameter.</summary>
        public string name;

        [SerializeField] private T _value;

        private IBlackboard _blackboard;

        public BBParameter()
        {
        }

        public BBParameter(T value)
        {
            _value = value;
        }

        public T value
        {
            get => IsBound ? _blackboard.GetVariableValue<T>(name) : _value;
            set
            {
                if (IsBound)
                {
                    _blackboard.SetVariableValue(name, value);
                }
                else
                {
                    _value = value;
                }
            }
        }

        private bool IsBound => _blackboard != null && !string.IsNullOrEmpty(name);

        /// <summary>Binds to the blackboard; a variable not there yet is added with the parameter's own value.</summary>
        void IBindable.Bind(IBlackboard blackboard)
        {
            _blackboard = blackboard;
            if (IsBound && !blackboard.HasVariable(name))
            {
                blackboard.SetVariableValue(name, _value);
            }
        }
    }

    internal interface IBindable
    {
        void Bind(IBlackboard blackboard);
    }
}
