/*
 * Mounts inventory items onto points supplied by a PointContainer on the same GameObject. On Awake
 * it initializes the container and creates one MountingSlot per point, bound to that point, with
 * the point's mount transform as the slot's bone. AddItem picks a free slot, instantiates the
 * item's mounted prefab (or the prototype fallback) under that bone, and asks the container to
 * reposition the point for it. Mounted items are found by reference through GetSlot. They are
 * hidden, shown or given a play status by toggling their active state or by DOTween scale tweens
 * tracked per slot id.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Unity.Mathematics;
using UnityEngine;
using Random=System.Random;

namespace NORDEVEX {
	public class MountingManager : MonoBehaviour {
		[SerializeField] private int seed = 1;

		[SerializeField] private float slotMinDistance = 0.025f;

		[SerializeField] private string boneNamePrefix = "bagbone_";

		[SerializeField] Transform rootBoneTransform;

		[SerializeField] GameObject protoItemPrefab;

		[SerializeField] private Vector3 jitterOriginMin = new Vector3(0f,0f,0f);

		[SerializeField] private Vector3 jitterOriginMax = new Vector3(0f,0f,0f);

		[SerializeField] private Vector2 randRotationRange = new Vector2(-5f,20f);

		/// <summary>
		/// Position in this list equals the slot's id and the index of its point, as
		/// BuildMountingSlots assigns them.
		/// </summary>
		private List<MountingSlot> _mountingSlots = new List<MountingSlot>();

		[Header("Orientation")]
		[SerializeField] private Vector3 lookPointOrigin;

		[SerializeField] private float lookPointDistance;

		[Header("Tween Config")]
        [SerializeField] protected Ease weaponHideEase = Ease.OutQuad;

        [SerializeField] protected float weaponHideDuration = 0.25f;

        [SerializeField] private Ease weaponShowEase = Ease.InBounce;

		[SerializeField] private float weaponShowDuration = 0.25f;

		private PointContainer _pointContainer;
		private Transform _containerTransform;

		/// <summary>
		/// Initialize sets this false; while false, HideItem and ShowItem toggle active state
		/// instead of tweening scale.
		/// </summary>
		protected bool useTween;

		/// <summary>
		/// Holds at most one running scale tween per slot id, because every new tween first goes
		/// through StopTween.
		/// </summary>
		protected Dictionary<int, Tween> _tweenDict = new Dictionary<int, Tween>();

		void Awake() {
			Initialize();
		}

		protected virtual void Initialize() {
			useTween = false;

			// Initialization runs here as well as in the container's own Awake, since the order of
			// the two Awake calls is not guaranteed; the container ignores the second call.
			_pointContainer = GetComponent<PointContainer>();
			_pointContainer.Initialization();

			BuildMountingSlots();
		}

		/// <summary>
		/// Replaces every slot with a new unoccupied one per current point. Unbinding first keeps
		/// points outside the new range from holding slots no longer in the list.
		/// </summary>
		private void BuildMountingSlots() {
			_mountingSlots.Clear();
			_pointContainer.UnbindAll();

			for(var idx = 0; idx < _pointContainer.PointCount; idx++) {
				var pt = _pointContainer.GetTransform(idx);

				MountingSlot slot = new MountingSlot {
					id = idx,
					bone = pt.mountTransform,
					seed = idx + 1,
					instancedItem = null,
					status = ItemPlayStatus.Deactivated
				};
				
				_mountingSlots.Add(slot);
				pt.Bind(slot);
			}
		}

		public void ConfigureCapacity(int capacity, bool clear = true) {
			if(clear) {
				ClearSlots();
			}
			// Setting PointCount only regenerates points when the value changes. The slots are
			// rebuilt then or after a clear; without either they keep their mounted items.
			if(_pointContainer.PointCount != capacity) {
				_pointContainer.PointCount = capacity;
			} else if(!clear) {
				return;
			}
			BuildMountingSlots();
		}

		/// <summary>
		/// AddItem treats a null result from RGUtility.Pick as having no free slot.
		/// </summary>
		private MountingSlot GetFreeSlot(float minDistance) {
			List<MountingSlot> freeSlots = new List<MountingSlot>();
			foreach(var slot in _mountingSlots) {
				if(slot.IsFree) freeSlots.Add(slot);
			}
			return RGUtility.Pick(freeSlots);
		}

		void Mount(MountingSlot slot, InstancedItem item) {
			slot.instancedItem = item;
			// The item starts unparented at the origin with identity rotation, so its scale and
			// height are read before the bone's transform affects it.
			GameObject itemObj = Instantiate(item.ItemData.mountedPrefab != null ? item.ItemData.mountedPrefab : protoItemPrefab, null);
			itemObj.transform.localPosition = Vector3.zero;
			itemObj.transform.localRotation = Quaternion.identity;

			slot.mountedItem = itemObj.GetComponent<MountedItem>();
			slot.itemScale = itemObj.transform.localScale;
			slot.measuredHeight = slot.mountedItem.MeasureHeight();

			// SetParent keeps world position by default, so the local position is zeroed again to
			// sit on the bone.
			itemObj.transform.SetParent(slot.bone);
			itemObj.transform.localPosition = Vector3.zero;

			// The slot is occupied now, so the container raises the point's top joint by the
			// measured height and re-aims the mount.
			_pointContainer.ConfigureSlot(slot);
		}

		void TestMount(ItemID item) {
			InventoryItemManifest manifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
			InstancedItem instancedItem = new InstancedItem(manifest.GetItem(item), ItemRarity.Rare);
			AddItem(instancedItem);
		}

        #region Animation

        /// <summary>
        /// Killing the running tween keeps a hide and a show from animating the same scale at once.
        /// </summary>
        protected void StopTween(MountingSlot slot) {
            if(_tweenDict.ContainsKey(slot.id)) {
                _tweenDict[slot.id].Kill();
                _tweenDict.Remove(slot.id);
            }
        }

        protected void RemoveTween(MountingSlot slot) {
            if(_tweenDict.ContainsKey(slot.id)) {
                _tweenDict.Remove(slot.id);
            }
        }

        public void HideItem(InstancedItem item) {
			MountingSlot slot = GetSlot(item);
            if(slot == null) return;

            if(useTween) {
                StopTween(slot);
                // Scales to zero; MakeItemVisible later restores the scale captured in Mount.
                _tweenDict[slot.id] = slot.mountedItem.transform.DOScale(0f, weaponHideDuration).SetEase(weaponHideEase).OnComplete(() => RemoveTween(slot));
            } else {
                if(slot.ItemTransform != null) {
                    slot.ItemTransform.gameObject.SetActive(false);
                }
            }
        }

        public void ShowItem(InstancedItem item) {
            MountingSlot slot = GetSlot(item);
            if(slot == null) return;
            
            if(useTween) {
                MakeItemVisible(item);
            }  else {
                if(slot.ItemTransform != null) {
                    slot.ItemTransform.gameObject.SetActive(true);
                }
            }
        }

        protected void MakeItemVisible(InstancedItem item) {
            MountingSlot slot = GetSlot(item);
            if(slot == null) return;

            StopTween(slot);
            _tweenDict[slot.id] = slot.mountedItem.transform.DOScale(slot.itemScale, weaponShowDuration).SetEase(weaponShowEase).OnComplete(() => RemoveTween(slot));
        }

		public void UpdateItemStatus(InstancedItem item, ItemPlayStatus status) {
			MountingSlot slot = GetSlot(item);
			// Free slots have no mounted item to receive the status.
			if(slot == null || slot.IsFree) return;
			slot.status = status;
			slot.mountedItem.SetStatus(status);
		}

        #endregion
		
		#region Query
		
		public MountingSlot GetSlot(InstancedItem item) {
			// Matches by reference; null when the item is not mounted, which the callers above
			// treat as a no-op.
			return _mountingSlots.Find(x => x.instancedItem == item);
		}

		#endregion

		#region Control

		/// <summary>
		/// Frees slots by dropping the item references and clearing the bone's children; the slot
		/// objects and their point bindings remain.
		/// </summary>
		public void ClearSlots() {
			foreach(var slot in _mountingSlots) {
				if(!slot.IsFree) {
					slot.instancedItem = null;
					slot.mountedItem = null;
					RGUtility.ClearChildren(slot.bone);
				}
			}
		}

		public void AddItem(InstancedItem item) {
			var slot = GetFreeSlot(slotMinDistance);
			if(slot != null) {
				Mount(slot, item);
			} else {
				Debug.LogError("No free slot to spawn");
			}
		}

		#endregion
	}

	public class MountingSlot : IMountingSlot {
		public int id;
		public Transform bone;
		public int seed;  // specified externally
		public InstancedItem instancedItem;
		public MountedItem mountedItem;
		public Vector3 itemScale;
		public ItemPlayStatus status;

		public float measuredHeight;

		/// <summary>
		/// Occupancy depends only on instancedItem, which Mount sets and ClearSlots clears.
		/// </summary>
		public bool IsFree => instancedItem == null;

		public Transform Transform => bone;

		public Transform MountedItemTransform => (mountedItem != null) ? mountedItem.transform : null;
		public Transform ItemTransform => (mountedItem != null) ? mountedItem.ItemTransform : null;

		public InstancedItem InstancedItem => instancedItem;
	}
}
