// Stand-in for Unity.Entities.GameObjectConversionSettings and GameObjectConversionUtility: turn a GameObject prefab into an entity prefab.
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Authoring;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities
{
    public sealed class GameObjectConversionSettings
    {
        internal World DestinationWorld { get; private set; }

        public static GameObjectConversionSettings FromWorld(World destinationWorld, BlobAssetStore blobAssetStore)
        {
            return new GameObjectConversionSettings { DestinationWorld = destinationWorld };
        }
    }

    public static class GameObjectConversionUtility
    {
        /// <summary>
        /// Makes a new entity prefab (left out of queries; its instances are not) from <paramref name="root"/>: the transform's
        /// Translation, Rotation, LocalToWorld (and NonUniformScale when scaled), the body data of a PhysicsBodyAuthoring, and a
        /// PhysicsCollider when the hierarchy has a collider, and what each authoring component of the root
        /// (IConvertGameObjectToEntity) adds. Children are not made into entities.
        /// </summary>
        public static Entity ConvertGameObjectHierarchy(GameObject root, GameObjectConversionSettings settings)
        {
            var world = settings.DestinationWorld;
            var entityManager = world.EntityManager;
            var entity = world.Store.Create(true);
            var transform = root.transform;
            entityManager.AddComponentData(entity, new Translation { Value = transform.position });
            entityManager.AddComponentData(entity, new Rotation { Value = transform.rotation });
            entityManager.AddComponentData(entity, new LocalToWorld { Value = float4x4.TRS(transform.position, transform.rotation, transform.lossyScale) });
            if (transform.lossyScale != Vector3.one)
            {
                entityManager.AddComponentData(entity, new NonUniformScale { Value = transform.lossyScale });
            }
            var body = root.GetComponent<PhysicsBodyAuthoring>();
            if (body != null)
            {
                float inverseMass = body.Mass > 0f ? 1f / body.Mass : 0f;
                entityManager.AddComponentData(entity, new PhysicsVelocity());
                entityManager.AddComponentData(entity, new PhysicsMass { InverseMass = inverseMass, InverseInertia = inverseMass });
                entityManager.AddComponentData(entity, new PhysicsGravityFactor { Value = body.GravityFactor });
            }
            if (root.GetComponentInChildren<UnityEngine.Collider>(true) != null)
            {
                entityManager.AddComponentData(entity, new PhysicsCollider());
            }
            foreach (var authoring in root.GetComponents<IConvertGameObjectToEntity>())
            {
                authoring.Convert(entity, entityManager, new GameObjectConversionSystem());
            }
            return entity;
        }
    }
}
