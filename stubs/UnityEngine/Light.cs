// Stand-in for UnityEngine.Light: keeps its settings, lights nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        [field: SerializeField] public LightType type { get; set; } = LightType.Point;

        [field: SerializeField] public float intensity { get; set; } = 1f;

        [field: SerializeField] public Color color { get; set; } = Color.white;

        [field: SerializeField] public float shadowStrength { get; set; } = 1f;
    }

    /// <summary>
    /// Unity's enum also has Directional (1) and the area kinds.
    /// </summary>
    public enum LightType
    {
        Spot = 0,
        Point = 2
    }
}
