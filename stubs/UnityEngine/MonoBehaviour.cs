// Stand-in for UnityEngine.MonoBehaviour: a scripted component, with the engine's lifecycle and coroutines.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;
        internal bool _onEnabled;
        internal int _executionOrder;
        internal long _sequence;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);

        public Coroutine StartCoroutine(string methodName)
        {
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (method != null)
                {
                    var coroutine = StartCoroutine((IEnumerator)method.Invoke(this, null));
                    if (coroutine != null)
                    {
                        coroutine.MethodName = methodName;
                    }
                    return coroutine;
                }
            }
            Debug.LogError($"Coroutine '{methodName}' couldn't be started: no such method on {GetType().Name}.");
            return null;
        }

        public void StopCoroutine(Coroutine routine) => Coroutine.Stop(this, c => c == routine);

        public void StopCoroutine(IEnumerator routine) => Coroutine.Stop(this, c => c.Routine == routine);

        public void StopCoroutine(string methodName) => Coroutine.Stop(this, c => c.MethodName == methodName);

        public void StopAllCoroutines() => Coroutine.Stop(this, c => true);

        public static void print(object message) => Debug.Log(message);
    }
}
