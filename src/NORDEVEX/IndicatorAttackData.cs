/*
 * Serializable per-attack state: sword and indicator objects, a cloned material, timer, radius and
 * rotation, then fade-in, target-tracking and fade-out timing, and a clean flag.
 */
using System;
using FlexFramework.Excel;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct IndicatorAttackData
    {
        public GameObject sword;
        public GameObject indicatorObj;
        public Material cloneMaterial;
        public float timer;
        public float radius;
        public float rotValue;

        // behavier indicator
        public float fadeInDuration;
        public float targetTrackDuration;
        public float fadeTimer;
        public float fadeOutDuration;
        public bool clean;

    }
}
