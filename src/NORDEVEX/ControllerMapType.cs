namespace NORDEVEX
{
    /// <summary>
    /// Button layouts for the prompts: keyboard (Default), generic/Xbox gamepad, PlayStation pad,
    /// and the menu layout used in mouse mode. Keyboards, XBox and GamepadPS are other names.
    /// </summary>
    public enum ControllerMapType
    {
        Default = 0,
        Gamepad = 1,
        PS = 2,
        MapMenuController = 3,

        Keyboards = Default,
        XBox = Gamepad,
        GamepadPS = PS
    }
}
