// Stand-in for Unity.Entities.IConvertGameObjectToEntity: an authoring component whose data conversion adds to the entity its GameObject becomes.
namespace Unity.Entities
{
    public interface IConvertGameObjectToEntity
    {
        void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem);
    }
}
