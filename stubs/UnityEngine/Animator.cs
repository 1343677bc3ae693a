// Stand-in for UnityEngine.Animator: keeps the parameters the game sets; animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        /// <summary>The bool parameters, and the triggers (set, as there is no state machine to consume them).</summary>
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public void SetFloat(string name, float value) => _floats[name] = value;

        public void SetBool(string name, bool value) => _bools[name] = value;

        public void SetTrigger(string name) => _bools[name] = true;
    }
}
