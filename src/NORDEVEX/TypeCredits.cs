/*
 * Serializable credit categories: None at 0, then nine roles numbered 1 to 9 in declared order.
 */
using System;
using FlexFramework.Excel;

namespace NORDEVEX
{
    [Serializable]
    public enum TypeCredits
    {
        None,
        Director,
        PublishingDirector,
        GameDesign,
        ThreeDArts,
        Programming,
        Translation,
        CommunityAndMarketing,
        Illustration,
        Others
    }
}
