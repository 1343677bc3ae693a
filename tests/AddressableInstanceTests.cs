/*
 * Checks that a GameObject instantiated through an AssetReference and given a NotifyOnDestroy
 * holding that reference raises OnDestroyed with the same reference and the notifier when it is
 * destroyed, so a listener can release it through Addressables.
 */
using NORDEVEX;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Game.Tests
{
    public class AddressableInstanceTests : EngineTest
    {
        [Fact]
        public void DestroyingTheInstanceHandsItsReferenceToTheListenerThatReleasesIt()
        {
            EngineLoop.RegisterAsset("hero-prefab", EngineLoop.Prefab("Hero"));
            var reference = new AssetReference("hero-prefab");
            var hero = reference.InstantiateAsync(Vector3.zero, Quaternion.identity).WaitForCompletion();
            var notifier = hero.AddComponent<NotifyOnDestroy>();
            notifier.AssetReference = reference;
            AssetReference released = null;
            bool wasAddressableInstance = false;
            notifier.OnDestroyed += (assetReference, n) =>
            {
                released = assetReference;
                // ReleaseInstance returns true when the object was created by Addressables, and
                // the second assert checks for that.
                wasAddressableInstance = Addressables.ReleaseInstance(n.gameObject);
            };

            // Destruction waits for the end of the frame, so the step is what lets the notifier
            // fire before the asserts.
            Object.Destroy(hero);
            Step();

            Assert.Same(reference, released);
            Assert.True(wasAddressableInstance);
            Assert.False(hero);
        }
    }
}
