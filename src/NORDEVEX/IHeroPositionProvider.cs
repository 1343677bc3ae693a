using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Where the hero is (the point the camera tracks), and placing it.
    /// </summary>
    public interface IHeroPositionProvider
    {
        Vector3 GetTargetPosition();
        Unity.Mathematics.float3 TargetPosition3 { get; }
        void SetTargetPosition(Vector3 pos);
        void SetTargetRotation(Quaternion rotation);
    }
}
