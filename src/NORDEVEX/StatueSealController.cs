/*
 * Raises eventOnTrigger with true and StatueSeal when a collider carrying Hero enters, and with
 * false and None when it exits. Disabling the object while a hero is inside also sends that exit
 * notification; the slot passed is always null.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    public class StatueSealController  : MonoBehaviour
    {
        public event Action<bool, HeroActions, CharacterSelectSlot> eventOnTrigger;
        private bool isEnter;

        private void OnTriggerEnter(Collider other)
        {
            var hero = other.gameObject.GetComponent(typeof(Hero)) ;
            if (hero)
            {
                eventOnTrigger?.Invoke(true, HeroActions.StatueSeal, null);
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
