/*
 * Reports a Hero entering this trigger through eventOnTrigger with true and Statue, and its
 * leaving with false and None. When disabled while a hero is inside, it sends the leave
 * notification itself; the slot argument is always null.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    public class StatueController : MonoBehaviour
    {
        public event Action<bool, HeroActions, CharacterSelectSlot> eventOnTrigger;
        private bool isEnter;

        private void OnTriggerEnter(Collider other)
        {
            var hero = other.gameObject.GetComponent(typeof(Hero)) ;
            if (hero)
            {
                eventOnTrigger?.Invoke(true, HeroActions.Statue, null);
                isEnter = true;
            }
        }
        
        private void OnTriggerExit(Collider other)
        {
            var hero = other.gameObject.GetComponent(typeof(Hero)) ;
            if (hero)
            {
                eventOnTrigger?.Invoke(false, HeroActions.None, null);
                isEnter = false;
            }
        }

        private void OnDisable()
        {
            if (isEnter)
            {
                eventOnTrigger?.Invoke(false, HeroActions.None, null);
                isEnter = false;
            }
        }
    }
}
