/*
 * Chooses which controller map layout to use. The current hardware GUID is checked against each
 * serialized map's compatible devices in list order, and the first match wins; with no match, a
 * joystick gets the gamepad layout and anything else the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.UI;
using Rewired;
using UnityEngine;

namespace NORDEVEX
{
    [DefaultExecutionOrder(-103)]
    public class ControllerMapManager : MonoBehaviour
    {
        [SerializeField] private List<ControllerMap> controllerMaps;

        public static ControllerMapManager Instance;

        void Awake()
        {
            Debug.Log("ControllerMapManager Awake");
            // Only the first instance to wake becomes Instance; later ones leave it unchanged.
            if (Instance == null)
                Instance = this;
        }

        public ControllerMapType GetControllerMapType()
        {
            string currentHardware = UIGetInputRewired.Instance.GetHardwareTypeGuid();
            ControllerType controllerType = UIGetInputRewired.Instance.LastActiveControllerType();

            foreach (var controllerMap in controllerMaps)
            {
                if (controllerMap.compatibleDevices.Contains(currentHardware))
                    return controllerMap.controllerMapType;
            }

            if (controllerType == ControllerType.Joystick)
                return ControllerMapType.Gamepad;

            return ControllerMapType.Default;
        }
    }


}
