// Stand-in for the physics engine's trigger contacts, the one part of physics that is kept: enter, stay and exit messages.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// After each frame's scripts: each pair of enabled colliders on active objects, one a trigger
    /// and one of the two (or a parent) with a Rigidbody, whose world bounds overlap, is in contact.
    /// The scripts on both objects get OnTriggerEnter in the frame a contact starts, OnTriggerStay in
    /// each frame it lasts, and OnTriggerExit in the frame it ends (either one disabled or destroyed too).
    /// </summary>
    internal static class TriggerContacts
    {
        private static HashSet<(Collider, Collider)> _contacts = new HashSet<(Collider, Collider)>();

        static TriggerContacts()
        {
            EngineLoop.Resetting += () => _contacts.Clear();
        }

        internal static void Update()
        {
            var colliders = EngineLoop.SceneObjects(typeof(BoxCollider), false).Cast<BoxCollider>().Where(c => c.enabled).ToArray();
            var bounds = colliders.Select(WorldBounds).ToArray();
            var contacts = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    var a = colliders[i];
                    var b = colliders[j];
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || !Overlap(bounds[i], bounds[j]))
                    {
                        continue;
                    }
                    // Colliders of one body touch no trigger of their own.
                    var bodyA = a.GetComponentInParent<Rigidbody>();
                    var bodyB = b.GetComponentInParent<Rigidbody>();
                    if ((bodyA != null || bodyB != null) && bodyA != bodyB)
                    {
                        contacts.Add((a, b));
                    }
                }
            }
            foreach (var (a, b) in _contacts.Where(pair => !contacts.Contains(pair)).ToArray())
            {
                Send(a, b, "OnTriggerExit");
            }
            foreach (var (a, b) in contacts)
            {
                Send(a, b, _contacts.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            _contacts = contacts;
        }

        /// <summary>The box's eight corners placed by its transform, and the box around them.</summary>
        private static (Vector3 min, Vector3 max) WorldBounds(BoxCollider box)
        {
            var half = box.size * 0.5f;
            Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
            for (int corner = 0; corner < 8; corner++)
            {
                var local = box.center + new Vector3((corner & 1) == 0 ? -half.x : half.x, (corner & 2) == 0 ? -half.y : half.y, (corner & 4) == 0 ? -half.z : half.z);
                var world = box.transform.TransformPoint(local);
                min = new Vector3(Mathf.Min(min.x, world.x), Mathf.Min(min.y, world.y), Mathf.Min(min.z, world.z));
                max = new Vector3(Mathf.Max(max.x, world.x), Mathf.Max(max.y, world.y), Mathf.Max(max.z, world.z));
            }
            return (min, max);
        }

        private static bool Overlap((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) => a.min.x <= b.max.x && b.min.x <= a.max.x
            && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;

        private static void Send(Collider a, Collider b, string message)
        {
            Send(a, message, b);
            Send(b, message, a);
        }

        /// <summary>Calls the message, found by name, on each live script of the collider's object; an exception is logged.</summary>
        private static void Send(Collider target, string message, Collider other)
        {
            if (!target || !target.gameObject)
            {
                return;
            }
            foreach (var script in target.gameObject.GetComponents<MonoBehaviour>())
            {
                for (var type = script.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(Collider) }, null);
                    if (method != null)
                    {
                        try
                        {
                            method.Invoke(script, new object[] { other });
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException ?? e);
                        }
                        break;
                    }
                }
            }
        }
    }
}
