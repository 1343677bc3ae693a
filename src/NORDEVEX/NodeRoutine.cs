/*
 * Stage routine assets, each overriding NodeRoutine.Do to apply one effect driven by a float
 * argument. Most of them resolve their services from CoreLifetimeScope.SharedContainer at call
 * time, so that container must be ready before any Do runs. The argument is read differently per
 * routine: a floored or rounded count, a percent of max health, a fraction of max health, or a raw
 * power-up value.
 */
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/AddGoldRoutine")]
    public class AddGoldRoutine : NodeRoutine
    {
        public override void Do(float t1)
        {
            Debug.Log("AddGoldRoutine...");
        }
    }

    [CreateAssetMenu(menuName = "Database/Stage/AddRevivalRoutine")]
    public class AddRevivalRoutine : NodeRoutine
    {
        public override void Do(float t1)
        {
            var actor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            // Flooring drops the fraction, so 2.9 adds 2 revivals and -0.5 becomes -1.
            var val = Mathf.FloorToInt(t1);
            
            actor.AddRevival(val);
        }
    }
    
    [CreateAssetMenu(menuName = "Database/Stage/AddTemporaryPowerUpRoutine")]
    public class AddTemporaryPowerUpRoutine : NodeRoutine
    {
        public int duration = 1;
        public PowerUpStatID powerupStatID = PowerUpStatID.goldPercentBonus;
        public override void Do(float t)
        {
            var actor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            // The power-up value is t unrounded, unlike StatIncreaseRoutine, and duration is
            // passed straight to the actor.
            var powerUp = new Powerup()
            {
                powerupStatID = powerupStatID,
                value = t
            };
            actor.AddTemporaryPowerUp(powerUp, duration: duration);
        }
    }
    
    [CreateAssetMenu(menuName = "Database/Stage/IncreaseInventorySpaceRoutine")]
    public class IncreaseInventorySpaceRoutine : NodeRoutine
    {
        public override void Do(float t1)
        {
            // Mathf.RoundToInt sends halves to the even integer, so 2.5 expands the inventory by 2
            // and 3.5 by 4.
            var val = Mathf.RoundToInt(t1);

            Debug.Log("IncreaseInventorySpaceRoutine..." + t1);

            var inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            inventoryManager.ExpandInventory(val);
        }
    }

    [CreateAssetMenu(menuName = "Database/Stage/ReduceHealthRoutine")]
    public class ReduceHealthPoint : NodeRoutine
    {
        public override void Do(float t1)
        {
            var provider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            var actor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            var totalHealth = provider.MaxHealth;

            // t1 is a percentage here: with MaxHealth 200 and t1 15 the actor loses 30.
            var val = totalHealth * t1 / 100.0f;
            actor.ReduceHealthPoint(val);
        }
    }

    [CreateAssetMenu(menuName = "Database/Stage/RestoreHealthRoutine")]
    public class RestoreHealthRoutine: NodeRoutine
    {
        public override string FormatDescriptionValue(float val)
        {
            // Shows the fraction as a whole percent, so 0.25 becomes "25".
            return (val * 100).ToString("F0");
        }
        
        public override void Do(float t)
        {
            var provider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            var actor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            var statController = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            var totalHealth = provider.MaxHealth;

       
            
            // Here t is a fraction rather than a percent: MaxHealth 200 and t 0.25 restore 50.
            var val = totalHealth * t;
            actor.RestoreHealthpoint(val, false, false, HealthRestorationSource.Item, true);
            // Flickers the currentHealth stat in the inventory UI after healing.
            statController.SetStatFlicker("currentHealth");
        }

    
    }

    [CreateAssetMenu(menuName = "Database/Stage/StatIncreaseRoutine")]
    public class StatIncreaseRoutine : NodeRoutine
    {

        public List<PowerUpStatID> availablePowerUps;
        public bool isNegative = false;
        public override void Do(float t1)
        {
            var powerup = new Powerup();
            
            // The stat is whatever Pick returns from availablePowerUps; the value is t1 rounded to
            // an int and then negated when isNegative, so 3.4 with isNegative gives -3.
            powerup.powerupStatID = availablePowerUps.Pick();
            powerup.value = Mathf.RoundToInt(t1);
            if (isNegative)
            {
                powerup.value *= -1f;
            }
            Debug.Log("StatIncreaseRoutine..." + powerup);
            var actor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            actor.AddPermanentPowerUp(powerup);
            
            // PC가 보유한 변수에 flicker 연출을 표시하도록
            var characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            var statController = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
        
            var characterStat = characterStatProvider.CharacterStat;
            var stats = characterStat.GetListStat();
            var statName = characterStat.GetStatNameByID(powerup.powerupStatID);
            // The flicker only runs when the stat ID maps to a name present in the character's
            // stat list; IDs with no name are skipped.
            if (statName != null && stats.Contains(statName) )
            {
                statController.SetStatFlicker(statName);
            }
        }

      
    }
}
