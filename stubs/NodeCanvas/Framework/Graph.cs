// Stand-in for NodeCanvas.Framework.Graph: a graph asset that an owner runs.
using UnityEngine;

namespace NodeCanvas.Framework
{
    public abstract class Graph : ScriptableObject
    {
    }
}
