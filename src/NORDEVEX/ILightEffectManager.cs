using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Animates the lights of a built floor.
    /// </summary>
    public interface ILightEffectManager
    {
        void InitializeLightEffects(Transform mapRoot);
        void ClearAllLights();
    }
}
