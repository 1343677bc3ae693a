// Stand-in for Unity.Entities.IComponentData and IBufferElementData: the marks of entity component and buffer element structs.
namespace Unity.Entities
{
    public interface IComponentData
    {
    }

    public interface IBufferElementData
    {
    }
}
