// Stand-in for Cinemachine.LensSettings: the lens a virtual camera hands to the real camera.
using System;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public static LensSettings Default => new LensSettings { FieldOfView = 40f };

        public float FieldOfView;
    }
}
