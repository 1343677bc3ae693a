/*
 * Keeps a trail on the ground below the object. On each point update it casts a short ray straight
 * down and snaps the newest point onto the hit surface. When no ground is within maxDist, it stops
 * emitting and drops the newest point.
 */
using UnityEngine;

namespace Ara
{
    [RequireComponent(typeof(AraTrail))]
    public class TireTrack : MonoBehaviour
    {
        private AraTrail trail;
        public float offset = 0.05f;
        public float maxDist = 0.1f;

        void OnEnable()
        {
            trail = GetComponent<AraTrail>();
            trail.onUpdatePoints += ProjectToGround;
        }

        void OnDisable()
        {
            trail.onUpdatePoints -= ProjectToGround;
        }

        void ProjectToGround()
        {
            RaycastHit hit;

            if (Physics.Raycast(new Ray(transform.position, -Vector3.up), out hit, maxDist))
            {
                // Snapping happens only if emission was already on, so the update that regains
                // ground just switches emit back on.
                if (trail.emit)
                {
                    if (trail.points.Count > 0)
                    {
                        var lastPoint = trail.points[trail.points.Count - 1];
                        // Discontinuous points are left where the trail placed them.
                        if (lastPoint.discontinuous == false)
                        {
                            lastPoint.normal = hit.normal;
                            // The point is lifted along the surface normal by offset. Example:
                            // offset 0.05 on flat ground puts it 0.05 above the hit.
                            lastPoint.position = hit.point + hit.normal * offset;
                            trail.points[trail.points.Count - 1] = lastPoint;
                        }
                    }
                }

                trail.emit = true;
            }
            else
            {
                if (trail.emit)
                {
                    trail.emit = false;
                    if (trail.points.Count > 0)
                    {
                        trail.points.RemoveAt(trail.points.Count - 1);
                    }
                }
            }
        }
    }
}
