/*
 * Static UI helpers that join localized tag terms into one display string and turn stick and d-pad
 * input into a grid navigation direction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NORDEVEX;
using I2.Loc;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UI = NORDEVEX.UI;

public static class Utilities
{
    /// <summary>
    /// An empty list gives an empty string. For English or German, each translation is title-cased
    /// with en-US rules and a null translation becomes ?. For example, translations fire damage and
    /// area give Fire Damage, Area.
    /// </summary>
    public static string TagString(this List<string> tagkeys)
    {
        string tagsString = "";
        if (tagkeys.Count > 0)
        {
            List<string> tags = tagkeys.ConvertAll(x =>
                LocalizationManager.GetTermTranslation(x, true, 0, true, false, null, null, true));

            string cltag = LocalizationManager.CurrentLanguage;

            if (cltag == "English" || cltag == "German")
            {
                TextInfo myTI = new CultureInfo("en-US", false).TextInfo;
                tags = tags.ConvertAll(x => x == null ? "?" : myTI.ToTitleCase(x));
            }
            tagsString = String.Join(", ", tags);
        }

        return tagsString;
    }

    /// <summary>
    /// Returns -1, 0 or 1 on each axis, or zero when there is no UI player. Raw stick values are
    /// used only while a raw axis is nonzero and Input.anyKey is true; otherwise smoothed values
    /// are used. A stick value of 0.8 sets x to 1, while 0.5 needs the d-pad.
    /// </summary>
    public static Vector2Int GetNavigationVector()
    {
        var useInputRaw = false;
        var dir = Vector2Int.zero;
        
        if (UI.UIGetInputRewired.Instance.PlayerUI != null)
        {
            if (UI.UIGetInputRewired.Instance.GetAxisRaw("Left Horizontal") != 0 || UI.UIGetInputRewired.Instance.GetAxisRaw("Left Vertical") != 0)
            {
                useInputRaw = Input.anyKey;
            }
            
            var xAmount = useInputRaw
                ? UI.UIGetInputRewired.Instance.GetAxisRaw("Left Horizontal")
                : UI.UIGetInputRewired.Instance.GetAxis("Left Horizontal");
            var yAmount = useInputRaw
                ? UI.UIGetInputRewired.Instance.GetAxisRaw("Left Vertical")
                : UI.UIGetInputRewired.Instance.GetAxis("Left Vertical");
        
            if (xAmount >= 0.7f || UI.UIGetInputRewired.Instance.GetAxisRaw("DPad Right") != 0) // Right
            {
                dir.x = 1;
            }
            // Left and down are checked after right and up, so when both directions register, the
            // negative one wins.
            if (xAmount <= -0.7f || UI.UIGetInputRewired.Instance.GetAxisRaw("DPad Left") != 0) // Left
            {
                dir.x = -1;
            }
            if (yAmount >= 0.7f || UI.UIGetInputRewired.Instance.GetAxisRaw("DPad Up") != 0) // Up
            {
                dir.y = 1;
            }
            if (yAmount <= -0.7f || UI.UIGetInputRewired.Instance.GetAxisRaw("DPad Down") != 0) // Down
            {
                dir.y = -1;
            }
        }
        
        return dir;
    }
}
