/*
 * Serializable pairing of a DifficultyID with one DifficultyUberButton, so a list can map each
 * difficulty to a button.
 */
using DamageNumbersPro;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace NORDEVEX.UI
{
    [Serializable]
    public struct DifficultyButton
    {
        public DifficultyID difficultyID;
        public DifficultyUberButton button;
    }
}
