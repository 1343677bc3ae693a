// Stand-in for Unity.Entities.GameObjectConversionSystem: the conversion an authoring component is converted by (nothing of it is read).
namespace Unity.Entities
{
    public class GameObjectConversionSystem
    {
    }
}
