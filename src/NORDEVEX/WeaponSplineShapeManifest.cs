using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The spline shapes of the weapons, loaded from Resources/Manifests/WeaponSplineShapeManifest.
    /// </summary>
    [CreateAssetMenu(menuName = "NORDEVEX/Weapon Spline Shape Manifest")]
    public class WeaponSplineShapeManifest : ScriptableObject
    {
        [SerializeField] private List<SplineShapeData> splineShapes = new List<SplineShapeData>();

        /// <summary>
        /// The shape with that id, or null when the manifest has none.
        /// </summary>
        public SplineShapeData GetSplineShapeData(SplineShapeID splineShapeID)
        {
            return splineShapes.Find(x => x.splineShapeID == splineShapeID);
        }
    }
}
