using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Timed stat changes on the hero. Each entry lasts its duration in seconds of play (Update
    /// counts it down); move speed entries also slow or speed up the hero directly.
    /// </summary>
    public class DebuffManager
    {
        /// <summary>
        /// A stat change and the seconds it has left.
        /// </summary>
        public class PowerupBonus
        {
            public Powerup powerup;
            public float remainingTime;
        }

        /// <summary>
        /// The strongest slow, as a fraction of the move speed taken away.
        /// </summary>
        private const float MaxSlow = 0.9f;

        private readonly List<PowerupBonus> _powerupBonusList = new List<PowerupBonus>();

        public List<PowerupBonus> PowerupBonusList => _powerupBonusList;

        /// <summary>
        /// The fraction of move speed taken away by the active move speed entries: -20 gives 0.2,
        /// +20 gives -0.2 (faster). Never more than 0.9.
        /// </summary>
        public float SpeedMod
        {
            get
            {
                var moveSpeed = 0f;
                foreach (var bonus in _powerupBonusList)
                {
                    if (bonus.powerup.powerupStatID == PowerUpStatID.MoveSpeed)
                    {
                        moveSpeed += bonus.powerup.value;
                    }
                }

                return Mathf.Min(-moveSpeed / 100f, MaxSlow);
            }
        }

        public void AddPowerupBonus(Powerup powerup, float duration)
        {
            if (duration <= 0f)
            {
                return;
            }

            _powerupBonusList.Add(new PowerupBonus
            {
                powerup = powerup,
                remainingTime = duration
            });
        }

        /// <summary>
        /// Counts every entry down and drops the expired ones.
        /// </summary>
        public void Update(float deltaTime)
        {
            for (var i = _powerupBonusList.Count - 1; i >= 0; i--)
            {
                _powerupBonusList[i].remainingTime -= deltaTime;
                if (_powerupBonusList[i].remainingTime <= 0f)
                {
                    _powerupBonusList.RemoveAt(i);
                }
            }
        }

        public void ClearDeBuff()
        {
            _powerupBonusList.Clear();
        }
    }
}
