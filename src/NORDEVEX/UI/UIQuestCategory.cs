/*
 * Quest categories: All at 0 as the default, then three specific categories.
 */
using DamageNumbersPro;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public enum UIQuestCategory
    {
        All,
        Characters,
        Artifacts,
        General
    }
}
