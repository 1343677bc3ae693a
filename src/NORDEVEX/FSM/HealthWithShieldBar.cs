/*
 * Serializable bundle of UI references: a parent object, plus a progress bar and a text label each
 * for health and shield.
 */
using System;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;

namespace NORDEVEX.FSM
{
    [Serializable]
    public struct HealthWithShieldBar
    {
        public GameObject parent;
        public MMProgressBar healthBar;
        public MMProgressBar shieldBar;
        public TextMeshProUGUI txtHealth;
        public TextMeshProUGUI txtShield;
    }
}
