/*
 * Animates a preview object in place each frame: it bobs vertically along an animation curve above
 * a spawn offset and holds a fixed rotation. Weapons and other items use separate offsets and
 * rotations from the shared preview data. The setters should be filled before the first Update,
 * since both steps read that data.
 */
using TMPro;
using UnityEngine;

namespace NORDEVEX
{
    public class ArmoryPreviewItem : MonoBehaviour
    {
        private IArmoryRoomManagementScreen _armoryRoomManagementScreen;
        /// <summary>
        /// Playback time on the curve, restarted at zero once it passes the last key.
        /// </summary>
        private float _timer;
        private bool _isWeaponItem = false;
        private ArmoryPreviewItemData _armoryPreviewItemData;
        private InstancedItem _instancedItem;

        public bool IsWeaponItem { set => _isWeaponItem = value; }
        public ArmoryPreviewItemData ArmoryPreviewItemData { set => _armoryPreviewItemData = value; }
        public InstancedItem InstancedItem { set => _instancedItem = value; }

        void Update()
        {
            SetItemDynamic();
            SetRotation();
        }

        public void SetItemDynamic()
        {
            Vector3 offsetSpawn = _isWeaponItem ? _armoryPreviewItemData.offsetSpawnWeaponItem : _armoryPreviewItemData.offsetSpawnItem;

            // Time advances by speed times frame time, so with speed 2 and a last key at 1 the
            // loop restarts after about half a second.
            _timer += _armoryPreviewItemData.speedItemDynamic * Time.deltaTime;
            Vector3 value = new Vector3(offsetSpawn.x, offsetSpawn.y + _armoryPreviewItemData.animationItemDynamic.Evaluate(_timer) * _armoryPreviewItemData.animationScale, offsetSpawn.z);
            transform.localPosition = value;
            var keyframe = _armoryPreviewItemData.animationItemDynamic[_armoryPreviewItemData.animationItemDynamic.length - 1];
            var timeKeyframe = keyframe.time;
            if (_timer > timeKeyframe)
            {
                _timer = 0;
            }
        }

        public void SetRotation()
        {
            // Sets world rotation rather than local, so the parent's rotation does not turn the
            // preview.
            transform.rotation = Quaternion.Euler(_isWeaponItem ? _armoryPreviewItemData.offsetWeaponItemRotation : _armoryPreviewItemData.offsetItemRotation);
        }
    }
}
