/*
 * Turns the hero's shield visual on at level start and off at level end, but only while the stat
 * provider reports a shield. EnableShieldVFX sets the provider flag and, when a character exists,
 * writes the emission-noise material properties from shieldVFXData. DisableShieldVFX clears the
 * flag and turns the emission toggle off.
 */
using UnityEngine;
using Unity.Entities;
using VContainer;
using UnityEngine.SocialPlatforms;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/ShieldStartFloorRoutine")]
    public class ShieldStartFloorRoutine : ItemBehaviorRoutine
    {
        /// <summary>
        /// Emission settings applied to the character's materials while the shield is shown.
        /// </summary>
        public HeroVFXData shieldVFXData;

        public override void OnLevelStart(InstancedItem instancedItem)
        {
            ICharacterStatProvider characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            // Without a shield at level start, neither the flag nor the material is changed.
            if (characterStatProvider.HaveShield)
                EnableShieldVFX(characterStatProvider);
        }

        public override void OnLevelEnd(InstancedItem sourceItem)
        {
            ICharacterStatProvider characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            if (characterStatProvider.HaveShield)
                DisableShieldVFX(characterStatProvider);
        }

        private void EnableShieldVFX(ICharacterStatProvider characterStatProvider)
        {
            // The flag is set even when no character object exists. Only the material update
            // depends on the character.
            characterStatProvider.SetShieldVFX = true;
            if (characterStatProvider.Character != null)
            {
                Character c = characterStatProvider.Character;
                c.SetMaterialProperty("_ENABLEEMISSIONNOISE2", shieldVFXData.enableEmissionNoise);
                c.SetMaterialProperty("_ENABLEEMISSIONNOISE2", shieldVFXData.enableEmissionNoise ? 1f : 0f);
                c.SetMaterialProperty("_EmissionNoise2Power", shieldVFXData.noiseEmissionPower);
                c.SetMaterialProperty("_EmissionNoise2Color", shieldVFXData.noiseEmissionColor);
                c.SetMaterialProperty("_EmissionNoise2Speed", shieldVFXData.noiseSpeed);
            }
        }

        private void DisableShieldVFX(ICharacterStatProvider characterStatProvider)
        {
            characterStatProvider.SetShieldVFX = false;
            if (characterStatProvider.Character != null)
            {
                Character c = characterStatProvider.Character;
                // Only the emission toggle is turned off; the power, colour and speed values set
                // earlier stay on the material.
                c.SetMaterialProperty("_ENABLEEMISSIONNOISE2", false);
            }
        }
    }
}
