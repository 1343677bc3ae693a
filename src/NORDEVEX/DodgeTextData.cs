/*
 * Serializable record for one floating dodge text: its object, elapsed timer, drift direction and
 * spawn point.
 */
using UnityEngine;
using MoreMountains.Feedbacks;

namespace NORDEVEX
{
    [System.Serializable]
    public class DodgeTextData
    {
        public GameObject textObj;
        public float timeCounter;
        public Vector2 direction;
        public Vector3 spawnPosition;

        public DodgeTextData() { }
    }
}
