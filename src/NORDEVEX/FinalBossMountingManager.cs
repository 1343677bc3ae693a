/*
 * Hides, shows and dissolves in a mounted item, either through a tween or by switching its
 * GameObject on and off. Each call first finds the item's slot and returns quietly when there is
 * none. Running tweens are kept in _tweenDict by slot id, and the slot's current tween is stopped
 * before a new one is stored, so each slot holds at most one tween.
 */
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public class FinalBossMountingManager : MountingManager
    {
        protected override void Initialize()
        {
            base.Initialize();
            useTween = true;
        }
        
        public void HideItem(InstancedItem item, bool useTween)
        {
            var slot = GetSlot(item);
            if(slot == null) return;

            if (useTween)
            {
                StopTween(slot);
                // Scales the mounted item down to zero over weaponHideDuration. The tween is
                // stored under the slot id so a later call can stop it.
                _tweenDict[slot.id] = slot.mountedItem.transform.DOScale(0f, weaponHideDuration).SetEase(weaponHideEase).OnComplete(() =>
                {
                    RemoveTween(slot);
                });
            }
            else
            {
                if(slot.ItemTransform != null)
                    slot.ItemTransform.gameObject.SetActive(false);
            }
        }
        
        public void ShowItem(InstancedItem item, bool useTween)
        {
            var slot = GetSlot(item);
            if(slot == null) return;

            if (useTween)
            {
                // With tweening on, showing is left to the inherited MakeItemVisible rather than
                // setting the GameObject active.
                MakeItemVisible(item);
            }
            else
            {
                if(slot.ItemTransform != null)
                    slot.ItemTransform.gameObject.SetActive(true);
            }
        }

        public void ShowItemDissolve(InstancedItem item, float duration)
        {
            var slot = GetSlot(item);
            if (slot == null) return;

            if (slot.ItemTransform != null)
            {
                StopTween(slot);
                // Set to fully dissolved before the object is switched on, so the first visible
                // frame does not flash the solid item.
                slot.mountedItem.InstancedMaterial.SetFloat("_DissolveIntensity", 1.0f);
                slot.ItemTransform.gameObject.SetActive(true);
                // The getter always returns 1, so the tween runs the shader value from 1 down to 0
                // over duration seconds.
                var tween = DOTween.To(() => 1.0f, value => slot.mountedItem.InstancedMaterial.SetFloat("_DissolveIntensity", value), 0f, duration);
                // Stored like the hide tween, so HideItem or another dissolve on the same slot
                // stops this fade first.
                _tweenDict[slot.id] = tween;
            }
        }
    }
}
