using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Resizes the box collider of spawned entities. The default box is read once from a prefab
    /// entity; each update gives an entity that box with a new size.
    /// </summary>
    public class BoxColliderDynamic
    {
        /// <summary>
        /// The box an entity collides with, in its local space.
        /// </summary>
        public struct BoxGeometry : IComponentData
        {
            public float3 center;
            public float3 size;
        }

        private BoxGeometry _defaultGeometry = new BoxGeometry { center = float3.zero, size = new float3(1f, 1f, 1f) };

        /// <summary>
        /// Takes the prefab entity's box when it has one, otherwise a cube of edge defaultSize
        /// centred on the entity.
        /// </summary>
        public void GetDefaultBoxGeometry(EntityManager entityManager, Entity prefabEntity, float defaultSize)
        {
            if (entityManager.HasComponent<BoxGeometry>(prefabEntity))
            {
                _defaultGeometry = entityManager.GetComponentData<BoxGeometry>(prefabEntity);
            }
            else
            {
                _defaultGeometry = new BoxGeometry { center = float3.zero, size = new float3(defaultSize, defaultSize, defaultSize) };
            }
        }

        /// <summary>
        /// Gives the entity the default box resized to size.
        /// </summary>
        public void UpdateColliderEntity(EntityManager entityManager, Entity entity, Vector3 size)
        {
            BoxGeometry geometry = _defaultGeometry;
            geometry.size = size;
            if (entityManager.HasComponent<BoxGeometry>(entity))
            {
                entityManager.SetComponentData(entity, geometry);
            }
            else
            {
                entityManager.AddComponentData(entity, geometry);
            }
        }
    }
}
