/*
 * Animates the brightness of every light under a map root. InitializeLightEffects collects each
 * LightFXController whose HasLight is true and wraps it with a random starting phase and a random
 * speed. It can also recolor each light from a palette. Update then advances each wrapped light's
 * normalized timer every frame and sets the light's intensity from the configuration's curve,
 * scaled by that light's default intensity. Only the first configuration in the list is ever used.
 * ClearAllLights empties the list, so Update stops touching those lights until
 * InitializeLightEffects runs again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class LightEffectManager : MonoBehaviour, ILightEffectManager
    {
        [SerializeField]
        private bool useSingleColorPerFloor;

        [SerializeField]
        private bool useRandomLightColors;

        [SerializeField]
        private Vector2 timescaleModRange = Vector2.one;

        [SerializeField]
        private List<LightColor> _lightColorPalette;
        [SerializeField]
        private List<LightEffectConfiguration> _lightEffectConfigurations;

        private List<ManagedLightController> _managedControllers = new();

        #region Public Methods

        private void Update()
        {
            UpdateEffects();
        }

        public void InitializeLightEffects(Transform mapRoot)
        {
            _managedControllers.Clear();
            // Only element 0 is read, so the list must hold at least one entry or the indexer
            // throws.
            LightEffectConfiguration globalConfig = _lightEffectConfigurations[0];
            // The color is picked once, before the loop, so that with useSingleColorPerFloor every
            // light gets the same palette entry.
            LightColor pickedColor = RGUtility.Pick(_lightColorPalette);

            foreach (LightFXController lightController in mapRoot.GetComponentsInChildren<LightFXController>())
            {
                if (lightController.HasLight)
                {
                    // The random starting timer keeps the lights out of step. timeScale is cycles
                    // per second: a cycleDuration of 2 and a modifier of 1.5 give 0.75, so one
                    // cycle takes about 1.33 s.
                    _managedControllers.Add(new ManagedLightController
                    {
                        controller = lightController,
                        configuration = globalConfig,
                        timer = UnityEngine.Random.Range(0f, 1f),
                        timeScale = 1f / globalConfig.cycleDuration * UnityEngine.Random.Range(timescaleModRange.x, timescaleModRange.y),
                    });

                    if (useRandomLightColors)
                    {
                        LightColor lightColor = useSingleColorPerFloor ? pickedColor : RGUtility.Pick(_lightColorPalette);
                        lightController.SetLightColor(lightColor.lightColor, lightColor.emissionColor);
                    }
                }
            }

            Debug.Log("LightEffectManager initialize lights: " + _managedControllers.Count);
        }

        public void ClearAllLights()
        {
            _managedControllers.Clear();
        }

        public void UpdateEffects()
        {
            float dt = Time.deltaTime;
            foreach (ManagedLightController managedController in _managedControllers)
            {
                // The timer is a 0..1 position in the cycle, advanced by frame time scaled to this
                // light's speed.
                managedController.timer += dt * managedController.timeScale;

                // The timer is reset to 0 instead of subtracting 1, so any overshoot past 1 is
                // dropped and the curve is only evaluated inside 0..1.
                if(managedController.timer > 1.0f)
                {
                    managedController.timer = 0.0f;
                }

                managedController.controller.Light.intensity = managedController.configuration.intensityCurve.Evaluate(managedController.timer)*managedController.controller.DefaultIntensity;

            }
        }

        #endregion

        #region Internal Classes
        /// <summary>
        /// This is a class and not a struct because the foreach in UpdateEffects assigns to timer,
        /// which C# does not allow on a struct iteration variable.
        /// </summary>
        private class ManagedLightController
        {
            public LightFXController controller;
            public LightEffectConfiguration configuration;
            public float timer;

            public float timeScale;

        }

        [Serializable]
        public class LightEffectConfiguration
        {
            public LightEffectID effectID;
            public float cycleDuration;
            public AnimationCurve intensityCurve;
        }

        [Serializable]
        public struct LightColor
        {
            public Color lightColor;
            /// <summary>
            /// This attribute hides alpha and allows HDR values above 1 for the emission color.
            /// </summary>
            [ColorUsage(false, true)]
            public Color emissionColor;
        }
        #endregion
    }
}
