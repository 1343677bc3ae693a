/*
 * Checks that DamageNumberManager spawns a copy of its default number prefab at the hit position,
 * showing a whole number in the damage colour, when given a fractional damage value.
 */
using System.Linq;
using DamageNumbersPro;
using NORDEVEX;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DamageNumberTests : EngineTest
    {
        [Fact]
        public void SpawnDamageShowsTheRoundedNumberInTheDamageColourWhereItWasHit()
        {
            var prefab = EngineLoop.Prefab("Damage Number");
            var number = prefab.AddComponent<DamageNumber>();
            var label = new GameObject("Label");
            label.transform.SetParent(prefab.transform);
            var text = label.AddComponent<TextMeshPro>();
            DamageNumberManager manager = null;
            EngineLoop.Load(() =>
            {
                manager = new GameObject("Damage Numbers").AddComponent<DamageNumberManager>();
                manager.rootTransform = manager.transform;
                manager.defaultDamageNumber = number;
                Set(manager, "colorDamage", Color.red);
                Set(manager, "colorLifeLeech", Color.green);
                // The single TMP text given as textsNumber is the prefab's own label.
                Set(manager, "textsNumber", new TMP_Text[] { text });
            });

            // 12.5 is expected to show as 12, so the halfway value goes down rather than up.
            manager.SpawnDamage(12.5f, new Vector3(1f, 2f, 3f));

            // Single also asserts that exactly one DamageNumber exists after one spawn.
            var spawned = Object.FindObjectsOfType<DamageNumber>().Single();
            Assert.Equal(12f, spawned.number);
            Assert.Equal(new Vector3(1f, 2f, 3f), spawned.transform.position);
            Assert.Equal(Color.red, spawned.GetComponentInChildren<TMP_Text>().color);
        }
    }
}
