// Stand-in for Unity.Mathematics.float3x3: a 3x3 matrix kept by columns, built from a rotation.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3x3
    {
        public float3 c0;
        public float3 c1;
        public float3 c2;

        /// <summary>The rotation matrix of the unit quaternion <paramref name="q"/>.</summary>
        public float3x3(quaternion q)
        {
            float x = q.value.x, y = q.value.y, z = q.value.z, w = q.value.w;
            float x2 = x * 2f, y2 = y * 2f, z2 = z * 2f;
            float xx = x * x2, yy = y * y2, zz = z * z2;
            float xy = x * y2, xz = x * z2, yz = y * z2;
            float wx = w * x2, wy = w * y2, wz = w * z2;
            c0 = new float3(1f - (yy + zz), xy + wz, xz - wy);
            c1 = new float3(xy - wz, 1f - (xx + zz), yz + wx);
            c2 = new float3(xz + wy, yz - wx, 1f - (xx + yy));
        }
    }
}
