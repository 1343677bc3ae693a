// Stand-in for Unity.VisualScripting.ComponentHolderProtocol: the extension that adds a component to the GameObject of any component or GameObject.
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this Object uo) where T : Component
        {
            if (uo is GameObject gameObject)
            {
                return gameObject.AddComponent<T>();
            }

            if (uo is Component component)
            {
                return component.gameObject.AddComponent<T>();
            }

            throw new System.NotSupportedException("Objects of type " + uo.GetType() + " cannot hold components.");
        }
    }
}
