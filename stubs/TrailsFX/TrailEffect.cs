// Stand-in for TrailsFX.TrailEffect: a trail effect's switch and the transform it follows (draws nothing).
using UnityEngine;

namespace TrailsFX
{
    public class TrailEffect : MonoBehaviour
    {
        public bool active = true;

        public Transform target;
    }
}
