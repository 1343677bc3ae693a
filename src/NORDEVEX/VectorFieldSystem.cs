using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The field that keeps moving units off the map pieces they must avoid. Each piece is a
    /// square or circle block on the ground plane. A unit inside a block with no vector is put
    /// back on the block's edge; a block with a vector carries the units inside it along that
    /// vector, in units per second.
    /// </summary>
    public class VectorFieldSystem : SystemBase
    {
        private struct AvoidBlock
        {
            public int roomIndex;
            public Vector3 center;
            public Vector3 size;
            public Vector3 vector;
            public BlockShape shape;
        }

        private readonly List<AvoidBlock> _blocks = new List<AvoidBlock>();

        /// <summary>
        /// Adds a block of the given size (x by z on the ground) centred on centerPosition.
        /// </summary>
        public void AddPropInRoom(Vector3 centerPosition, int roomIndex, Vector3 size, Vector3 vector, BlockShape shape)
        {
            _blocks.Add(new AvoidBlock
            {
                roomIndex = roomIndex,
                center    = centerPosition,
                size      = size,
                vector    = vector,
                shape     = shape
            });
        }

        public void RemoveProps(int roomIndex)
        {
            _blocks.RemoveAll(x => x.roomIndex == roomIndex);
        }

        protected override void OnUpdate()
        {
            if (_blocks.Count == 0)
            {
                return;
            }

            EntityQuery query = EntityManager.CreateEntityQuery(typeof(UnitMoveComponent), typeof(Translation));
            NativeArray<Entity> entities = query.ToEntityArray(Allocator.Temp);
            foreach (Entity entity in entities)
            {
                Vector3 position = EntityManager.GetComponentData<Translation>(entity).Value;
                Vector3 moved = position;
                foreach (AvoidBlock block in _blocks)
                {
                    moved = Apply(block, moved);
                }

                if (moved != position)
                {
                    EntityManager.SetComponentData(entity, new Translation { Value = moved });
                }
            }

            entities.Dispose();
        }

        private static Vector3 Apply(AvoidBlock block, Vector3 position)
        {
            float dx = position.x - block.center.x;
            float dz = position.z - block.center.z;
            float halfX = block.size.x / 2f;
            float halfZ = block.size.z / 2f;

            if (block.shape == BlockShape.Circle)
            {
                float radius = Mathf.Max(halfX, halfZ);
                float distance = Mathf.Sqrt(dx * dx + dz * dz);
                if (radius <= 0f || distance >= radius)
                {
                    return position;
                }

                if (block.vector != Vector3.zero)
                {
                    return position + block.vector * Time.deltaTime;
                }

                // A unit on the exact centre leaves along +x.
                Vector2 away = distance > 0f ? new Vector2(dx / distance, dz / distance) : new Vector2(1f, 0f);
                return new Vector3(block.center.x + away.x * radius, position.y, block.center.z + away.y * radius);
            }

            float penetrationX = halfX - Mathf.Abs(dx);
            float penetrationZ = halfZ - Mathf.Abs(dz);
            if (penetrationX <= 0f || penetrationZ <= 0f)
            {
                return position;
            }

            if (block.vector != Vector3.zero)
            {
                return position + block.vector * Time.deltaTime;
            }

            // Leaves through the nearer side.
            if (penetrationX < penetrationZ)
            {
                return new Vector3(block.center.x + (dx >= 0f ? halfX : -halfX), position.y, position.z);
            }

            return new Vector3(position.x, position.y, block.center.z + (dz >= 0f ? halfZ : -halfZ));
        }
    }
}
