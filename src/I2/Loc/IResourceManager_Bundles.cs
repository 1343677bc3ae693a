/*
 * Interface that loads a Unity object of a given type from a bundle path.
 */
using System;
using FlexFramework.Excel;
using UnityEngine;

namespace I2.Loc
{
    public interface IResourceManager_Bundles
    {
        UnityEngine.Object LoadFromBundle(string path, Type assetType);
    }
}
