// Stand-in for VLB.VolumetricLightBeamSD: a volumetric light beam's settings (draws nothing).
using UnityEngine;

namespace VLB
{
    public class VolumetricLightBeamSD : MonoBehaviour
    {
        public float intensityGlobal = 1f;

        public bool trackChangesDuringPlaytime;
    }
}
