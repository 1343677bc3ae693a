/*
 * Debug component comparing a hero's facing, the unit vector from heroTransform to
 * lookAtTransform, with the unit vector from the hero to directionTargetTransform. OnDrawGizmos
 * shows the angle between them as text, while OnDrawGizmos2 rotates both vectors into the hero's
 * frame, draws them and reduces the target to per-axis signs. Both do nothing until all four
 * serialized references are assigned.
 */
using Unity.Mathematics;
using UnityEngine;
using TMPro;

namespace NORDEVEX
{
public class AngleCalcTest : MonoBehaviour
{
    [SerializeField] private Transform heroTransform;
    [SerializeField] private Transform lookAtTransform;
    [SerializeField] private Transform directionTargetTransform;
    [SerializeField] private TextMeshProUGUI text;

    private bool IsReady()
    {
        return heroTransform != null && lookAtTransform != null && directionTargetTransform != null && text != null;
    }

    private void OnDrawGizmos()
    {
        if (IsReady() == false)
        {
            return;
        }
        
        float3 heroFwd          = (lookAtTransform.transform.position - heroTransform.position).normalized;
        float3 direction    = (directionTargetTransform.transform.position - heroTransform.position).normalized;
        // With unit vectors the dot product is the cosine of the angle between them; perpendicular
        // vectors give 0, and math.acos(0) shows about 1.5708, since the result is in radians.
        var val = math.dot(direction, heroFwd);
        Debug.Log("DotVal = " + val + "heroFwd " + direction + " direction " + heroFwd);
        var angle = math.acos(val);
        text.text = "Angle " + angle;
    }

    private void OnDrawGizmos2()
    {
        if (IsReady() == false)
        {
            return;
        }
        
        Vector3 heroFwd          = (lookAtTransform.position - heroTransform.position).normalized;
        Vector3 direction    = (directionTargetTransform.position - heroTransform.position).normalized;
        var angle3 = VectorKit.Angle(heroFwd, direction, true);

        // q turns heroFwd onto world forward, so the target is expressed as if the hero faced +z.
        // Example: heroFwd (1,0,0) and direction (0,0,-1) become (0,0,1) and (1,0,0), giving VelX
        // 1 and VelZ 0 up to rounding.
        var q = Quaternion.FromToRotation(heroFwd, Vector3.forward);
        Vector3 hero_new_fwd = (q * heroFwd).normalized;
        Vector3 target_new_fwd = (q * direction).normalized;

        float xVelocity = 0;
        float zVelocity = 0;

        if (target_new_fwd.z > 0)
        {
            zVelocity = 1;
        }
        else if (target_new_fwd.z < 0)
        {
            zVelocity = -1;
        }

        if (target_new_fwd.x > 0)
        {
            xVelocity = 1;
        }
        else if (target_new_fwd.x < 0)
        {
            xVelocity = -1;
        }

        Gizmos.color = Color.red;
        Gizmos.DrawLine(heroTransform.position, heroTransform.position + hero_new_fwd * 10.0f);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(heroTransform.position, heroTransform.position + target_new_fwd * 10.0f);
        

        text.text = angle3.ToString() + " q: " + q.eulerAngles.ToString() + " VelX: " + xVelocity + " velZ: " + zVelocity ;
        heroTransform.rotation = Quaternion.LookRotation(heroFwd);
    }
}
}
