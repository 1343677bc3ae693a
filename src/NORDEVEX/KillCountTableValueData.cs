/*
 * Serializable row pairing a minimum kill count with a number of enemies.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct KillCountTableValueData
    {
        public int minNumberKill;
        public int numberEnemy;
    }
}
