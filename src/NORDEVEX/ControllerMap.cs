/*
 * Defines a ScriptableObject asset, created from the Database menu, that pairs Rewired controller
 * data files with a list of compatible device names and a map type.
 */
using System.Collections.Generic;
using Rewired;
using Rewired.Data;
using UnityEngine;

namespace NORDEVEX {
    [CreateAssetMenu(menuName = "Database/UI Controller/Controller Map")]
    public class ControllerMap : ScriptableObject
    {

        public ControllerDataFiles dataFiles;
        
        public List<string> compatibleDevices;

        public ControllerMapType controllerMapType;

    }
}
