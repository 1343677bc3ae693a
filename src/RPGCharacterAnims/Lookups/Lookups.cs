/*
 * Animation lookup enums for hits, movement, emotes, talking, kicks, equip sides, weapon attacks
 * and casts. Every value is explicit except the three Side members after None, so reordering other
 * members changes no numbers. Most enums start at 1. Zero is either unnamed or reserved for
 * Unknown, None or Sit, so a zero-initialized field names a member only in enums that define 0.
 * Unknown is -1 in EmoteType and AttackCastType but 0 in the attack enums.
 */
using UnityEngine;

namespace RPGCharacterAnims.Lookups
{
    public enum HitType
    {
        /// <summary>
        /// No member is 0, so a default HitType matches no name.
        /// </summary>
        Forward1 = 1,
        Forward2 = 2,
        Back1 = 3,
        Left1 = 4,
        Right1 = 5
    }

    public enum BlockedHitType
    {
        BlockedHit1 = 1,
        BlockedHit2 = 2
    }

    public enum KnockdownType
    {
        /// <summary>
        /// A single member at 1; the numbering leaves room for more variants.
        /// </summary>
        Knockdown1 = 1
    };

    public enum DiveRollType
    {
        DiveRoll1 = 1
    };

    public enum KnockbackType
    {
        Knockback1 = 1,
        Knockback2 = 2
    };

    public enum EmoteType
    {
        /// <summary>
        /// Unknown at -1 stays outside the range from Sit at 0 upward, so it cannot collide with a
        /// real emote.
        /// </summary>
        Unknown = -1,

        Sit = 0,
        Laydown = 1,
        Pickup = 2,
        Activate = 3,
        Drink = 4,
        Bow1 = 5,
        Bow2 = 6,
        No = 7,
        Yes = 8,
        Boost = 9,

        /// <summary>
        /// StandFromSitting shares 9 with Boost, so the two compare equal and a switch cannot list
        /// both as separate cases.
        /// </summary>
        StandFromSitting = 9,
        StandFromLaying = 10
    }

    public enum DodgeType
    {
        Left = 1,
        Right = 2,
        Backward = 3
    }

    public enum RollType
    {
        Forward = 1,
        Right = 2,
        Backward = 3,
        Left = 4
    }

    public enum CrawlType
    {
        /// <summary>
        /// Crawl and StopCrawl are 1 and 2, starting and ending the same movement.
        /// </summary>
        Crawl = 1,
        StopCrawl = 2
    }

    public enum ClimbType
    {
        ClimbUp = 1,
        ClimbDown = 2,
        DismountTop = 3,
        DismountBottom = 4,
        MountTop = 5,
        MountBottom = 6
    }

    public enum TurnType
    {
        /// <summary>
        /// Plain turns are 1 and 2, and the 180-degree variants follow at 3 and 4.
        /// </summary>
        Left = 1,
        Right = 2,
        Left180 = 3,
        Right180 = 4
    }

    public enum TalkType
    {
        /// <summary>
        /// None at 0 makes the default mean no talk; Talk1 to Talk8 match their numbers.
        /// </summary>
        None = 0,
        Talk1 = 1,
        Talk2 = 2,
        Talk3 = 3,
        Talk4 = 4,
        Talk5 = 5,
        Talk6 = 6,
        Talk7 = 7,
        Talk8 = 8
    }

    public enum KickType
    {
        /// <summary>
        /// Left kicks are 1 and 2 and right kicks 3 and 4; for example, RightKick2 is 4, second on
        /// the right.
        /// </summary>
        LeftKick1 = 1,
        LeftKick2 = 2,
        RightKick1 = 3,
        RightKick2 = 4
    }
    /// <summary>
    /// Represents the side that the armor/weapon is equipped to.
    /// </summary>
    public enum Side
    {
        Unchanged = -1,
        None = 0,
        /// <summary>
        /// Left, Right and Dual follow None implicitly as 1, 2 and 3, while Unchanged stays at -1.
        /// </summary>
        Left,
        Right,
        Dual
    }

    public enum SwordAttack
    {
        Unknown = 0,

        LeftAttack1 = 1,
        LeftAttack2 = 2,
        LeftAttack3 = 3,
        LeftAttack4 = 4,
        LeftAttack5 = 5,
        LeftAttack6 = 6,
        LeftAttack7 = 7,

        /// <summary>
        /// Right attacks continue at 8 instead of restarting, so subtracting 7 gives the right-side
        /// index; for example, RightAttack3 is 10, and 10 - 7 = 3.
        /// </summary>
        RightAttack1 = 8,
        RightAttack2 = 9,
        RightAttack3 = 10,
        RightAttack4 = 11,
        RightAttack5 = 12,
        RightAttack6 = 13,
        RightAttack7 = 14
    }

    public enum TwoHandedSwordAttack
    {
        Unknown = 0,

        /// <summary>
        /// Attack1 to Attack11 carry their own number as their value.
        /// </summary>
        Attack1 = 1,
        Attack2 = 2,
        Attack3 = 3,
        Attack4 = 4,
        Attack5 = 5,
        Attack6 = 6,
        Attack7 = 7,
        Attack8 = 8,
        Attack9 = 9,
        Attack10 = 10,
        Attack11 = 11
    }

    public enum ShieldAttack
    {
        Unknown = 0,

        Attack1 = 1,
        Attack2 = 2,
        Attack3 = 3
    }

    public enum AttackCastType
    {
        Unknown = -1,

        /// <summary>
        /// Casts are 1 to 3; no member is 0, and Unknown is -1.
        /// </summary>
        Cast1 = 1,
        Cast2 = 2,
        Cast3 = 3
    }

    public enum UnarmedAttack
    {
        Unknown = 0,

        LeftAttack1 = 1,
        LeftAttack2 = 2,
        LeftAttack3 = 3,

        /// <summary>
        /// Right attacks follow left at 4 to 6, so subtracting 3 gives the side index; for example,
        /// RightAttack2 is 5.
        /// </summary>
        RightAttack1 = 4,
        RightAttack2 = 5,
        RightAttack3 = 6
    }

    public enum PistolAttack
    {
        Unknown = 0,

        LeftAttack1 = 1,
        LeftAttack2 = 2,
        LeftAttack3 = 3,

        /// <summary>
        /// Same layout as UnarmedAttack: left attacks at 1 to 3 and right attacks at 4 to 6.
        /// </summary>
        RightAttack1 = 4,
        RightAttack2 = 5,
        RightAttack3 = 6
    }

    public enum DaggerAttack
    {
        Unknown = 0,

        LeftAttack1 = 1,
        LeftAttack2 = 2,
        LeftAttack3 = 3,

        /// <summary>
        /// Same layout as UnarmedAttack: left attacks at 1 to 3 and right attacks at 4 to 6.
        /// </summary>
        RightAttack1 = 4,
        RightAttack2 = 5,
        RightAttack3 = 6
    }

    public enum DualPistolAttack
    {
        Unknown = 0,

        Attack1 = 1,
        Attack2 = 2,
        Attack3 = 3
    }
    
    public enum DualAttack
    {
        Unknown = 0,
        
        Attack1 = 1,
        Attack2 = 2,
        Attack3 = 3
    }

    public enum MaceAttack
    {
        Unknown = 0,

        LeftAttack1 = 1,
        LeftAttack2 = 2,
        LeftAttack3 = 3,

        /// <summary>
        /// Same layout as UnarmedAttack: left attacks at 1 to 3 and right attacks at 4 to 6.
        /// </summary>
        RightAttack1 = 4,
        RightAttack2 = 5,
        RightAttack3 = 6
    }

    public enum ItemAttack
    {
        Unknown = 0,

        LeftAttack1 = 1,
        LeftAttack2 = 2,
        LeftAttack3 = 3,
        LeftAttack4 = 4,

        /// <summary>
        /// Right attacks continue at 5 to 8, so subtracting 4 gives the side index; for example,
        /// RightAttack3 is 7.
        /// </summary>
        RightAttack1 = 5,
        RightAttack2 = 6,
        RightAttack3 = 7,
        RightAttack4 = 8
    }

    public enum SpearAttack
    {
        Unknown = 0,

        /// <summary>
        /// Only right-side attacks exist here, numbered 1 to 6.
        /// </summary>
        RightAttack1 = 1,
        RightAttack2 = 2,
        RightAttack3 = 3,
        RightAttack4 = 4,
        RightAttack5 = 5,
        RightAttack6 = 6
    }

    public enum TwoHandedSpearAttack
    {
        Unknown = 0,

        /// <summary>
        /// Same numbering as TwoHandedSwordAttack, Attack1 to Attack11 at 1 to 11.
        /// </summary>
        Attack1 = 1,
        Attack2 = 2,
        Attack3 = 3,
        Attack4 = 4,
        Attack5 = 5,
        Attack6 = 6,
        Attack7 = 7,
        Attack8 = 8,
        Attack9 = 9,
        Attack10 = 10,
        Attack11 = 11
    }

    public enum TwoHandedAxeAttack
    {
        Unknown = 0,

        Attack1 = 1,
        Attack2 = 2,
        Attack3 = 3,
        Attack4 = 4,
        Attack5 = 5,
        Attack6 = 6
    }

    public enum TwoHandedStaffAttack
    {
        Unknown = 0,

        Attack1 = 1,
        Attack2 = 2,
        Attack3 = 3,
        Attack4 = 4,
        Attack5 = 5,
        Attack6 = 6
    }

    public enum ShootingAttack
    {
        Unknown = 0,

        Attack1 = 1,
        Attack2 = 2
    }

    public enum TwoHandedBowAttack
    {
        Unknown = 0,

        Attack1 = 1,
        Attack2 = 2,
        Attack3 = 3,
        Attack4 = 4,
        Attack5 = 5,
        Attack6 = 6
    }

    public enum TwoHandedCrossbowAttack
    {
        Unknown = 0,

        Attack1 = 1,
        Attack2 = 2,
        Attack3 = 3,
        Attack4 = 4,
        Attack5 = 5,
        Attack6 = 6
    }

    public enum CastType
    {
        Unknown = 0,

        /// <summary>
        /// Kinds come in consecutive pairs: Buff at 1 and 2, AOE at 3 and 4, and Summon at 5 and 6.
        /// </summary>
        Buff1 = 1,
        Buff2 = 2,

        AOE1 = 3,
        AOE2 = 4,

        Summon1 = 5,
        Summon2 = 6
    }
}
