/*
 * Raises OnDestroyed with its AssetReference and itself when Unity destroys the object, so the
 * code that spawned it can react.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NORDEVEX
{
	public class NotifyOnDestroy : MonoBehaviour
	{
		public AssetReference AssetReference { get; set; }

		public event Action<AssetReference, NotifyOnDestroy> OnDestroyed;

		void OnDestroy()
	    {
	        OnDestroyed?.Invoke(AssetReference, this);
		}
	}
}
