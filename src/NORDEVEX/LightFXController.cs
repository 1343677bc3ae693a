/*
 * Switches a light effect on and off as a unit: the Light's GameObject, an optional particle
 * object, and the emission of a material on a child MeshRenderer. Start fetches that material and
 * gives the renderer its own copy. The emission colour at that moment is kept so that TurnOnLight
 * can restore it after TurnOffLight has set it to black. SetLightColor tints the light and, when a
 * material and useMaskedMaterial allow it, also sets the material's _Color_1 and emission.
 */
using UnityEngine;

namespace NORDEVEX
{
	public class LightFXController : MonoBehaviour
	{

		private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
		private static readonly int Color1 = Shader.PropertyToID("_Color_1");


		[SerializeField]
		LightImportance lightImportance;


		[SerializeField]
		Light light;

		[SerializeField]
		Material material;

		[SerializeField]
		private bool changeEmission = true;

		[SerializeField]
		private bool useMaskedMaterial = true;

		[SerializeField]
		GameObject particle;

		Color mainColor;

		/// <summary>
		/// Records that GetMaterial found a material, so the lazy lookups in TurnOffLight and
		/// TurnOnLight are skipped later.
		/// </summary>
		bool hadGetMaterial;

		public LightImportance LightImportance => lightImportance;
		
		bool _hasLight;

		public bool HasLight => _hasLight;

		public Light Light => light;

		float _defaultLightIntensity;

		public float DefaultIntensity => _defaultLightIntensity;
		
		void Awake()
		{
			if(light != null)
			{
				// Intensity at Awake, exposed as DefaultIntensity; it stays 0 when no Light is
				// assigned.
				_defaultLightIntensity = this.light.intensity;
			}
		}

		// Use this for initialization
		void Start()
		{
			GetMaterial();
		}

		public void SetLightColor(Color color, Color emissionColor)
		{
			if (light!=null)
			{
				light.color = color;
				if (useMaskedMaterial && material!=null)
				{
					material.SetColor(Color1, color);
					material.SetColor(EmissionColor, emissionColor);
				}
			}
		}


		public void TurnOffLight()
		{
			if (light)
			{
				light.gameObject.SetActive(false);
				_hasLight = false;
			}

			if (particle)
			{
				particle.gameObject.SetActive(false);
			}

			if (material && changeEmission)
			{
				DisableEmission();
			} else if (!material && changeEmission && !hadGetMaterial) {
				GetMaterial();
				DisableEmission();
				hadGetMaterial = true;
			} 
		}

		public void TurnOnLight()
		{
			if (light)
			{
				light.gameObject.SetActive(true);
				_hasLight = true;
			}
			
			if (particle)
			{
				particle.gameObject.SetActive(true);
			}

			if (material && changeEmission)
			{
				EnableEmission();
			} else if (!material && changeEmission && !hadGetMaterial) {
				GetMaterial();
				EnableEmission();
				hadGetMaterial = true;
			}
		}


		void GetMaterial()
		{
			// GetComponentInChildren also searches this object itself and takes the first
			// MeshRenderer it finds.
			material = GetComponentInChildren<MeshRenderer>().sharedMaterial;
			if (material)
			{
				// Assigning a copy to .material gives this renderer its own instance, so emission
				// changes leave other users of the shared asset alone. A name containing "Clone"
				// is treated as already copied.
				if (!material.name.Contains("Clone"))
				{
					GetComponentInChildren<MeshRenderer>().material = UnityEngine.Object.Instantiate(material);
					material = GetComponentInChildren<MeshRenderer>().sharedMaterial;
				}

				// The emission colour at fetch time is what EnableEmission later restores.
				mainColor = material.GetColor(EmissionColor);
				hadGetMaterial = true;
			}	
		}

		void EnableEmission()
		{
			material.EnableKeyword("_EmissionMap");
			material.SetColor(EmissionColor, mainColor);
		}

		void DisableEmission()
		{
			material.DisableKeyword("_EmissionMap");
			material.SetColor(EmissionColor, Color.black);
		}
	}
}
