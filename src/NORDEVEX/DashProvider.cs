using System.Collections.Generic;
using TrailsFX;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The trail effects shown while this character dashes.
    /// </summary>
    public class DashProvider : MonoBehaviour
    {
        [SerializeField] private List<TrailEffect> trailsEffects = new List<TrailEffect>();

        public List<TrailEffect> TrailsEffects => trailsEffects;
    }
}
