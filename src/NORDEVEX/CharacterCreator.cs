/*
 * Holds Inspector settings for building a character: a name, a target character prefab, a
 * blueprint object and a set of module toggles. CopyLight copies the blueprint's light into a
 * target object, and the other private methods take the same source and target pair.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class CharacterCreator : MonoBehaviour
    {
        
        [SerializeField] string gameObjectName;
        
        [SerializeField] GameObject targetCharacterPrefab;
        
        [SerializeField] GameObject blueprintObject;
        
        [Header("Modules")]
        [SerializeField] public bool stripHiddenSkinnedMeshes;
        [SerializeField] public bool enableAnchorMap;
        [SerializeField] public bool enablePointLight;
        [SerializeField] public bool enablePhysicComponents;
        [SerializeField] public bool enableHeroComponents;
        [SerializeField] public bool enableMountingComponents;
        [SerializeField] public bool enableDashComponents;
        
        private void CreateCharacter()
        {
        }

        private void AddDashTrailToCharacterPrefab()
        {
            GameObject targetResource = targetCharacterPrefab;
        }


        private void CopyMountingComponents(GameObject sourceBlueprintObject, GameObject targetObject)
        {
        }


        private void CopyLight(GameObject sourceBlueprintObject, GameObject targetObject)
        {
            // Copy light
            Light sourceLight = sourceBlueprintObject.GetComponentInChildren<Light>();
            // GetComponentInChildren also checks the blueprint itself and, by default, only finds
            // lights on active objects.
            if (sourceLight)
            {
                // The light's whole GameObject is cloned as a child of the target, and a log line
                // reports either outcome.
                GameObject lightObject = Instantiate(sourceLight.gameObject, targetObject.transform);
                Debug.Log("Light copied " + lightObject);
            }
            else
            {
                Debug.Log("Light not copied");
            }
        }

        private void CopyHeroComponents(GameObject sourceBlueprintObject, GameObject targetObject)
        {
        }

        private void CopyPhysicComponents(GameObject sourceBlueprintObject, GameObject targetObject)
        {
        }

        private void CopyAnchorComponents(GameObject sourceBlueprintObject, GameObject targetObject)
        {
        }
    }
}
