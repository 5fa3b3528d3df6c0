using System;

namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>The three bubble effects the mod restyles.</summary>
    internal enum BubbleKind
    {
        StaffShield,
        FrostOrbs,
        GoblinShield
    }

    /// <summary>Who wears a bubble, as the colour rows tell them apart.</summary>
    internal enum BubbleTarget
    {
        Self,
        OtherPlayer,
        Tame,
        Creature
    }

    /// <summary>The patterns a bubble can be drawn with: the game's own look first, hidden last.</summary>
    internal enum BubblePattern
    {
        GameDefault,
        StardustBlue,
        StardustGold,
        StardustViolet,
        ClearSky,
        Hex,
        Comb,
        Cage,
        Outline,
        Invisible
    }

    /// <summary>The auto-fade rules that apply to a bubble right now.</summary>
    [Flags]
    internal enum BubbleFadeCauses
    {
        None = 0,
        Crowd = 1,
        Interior = 2,
        CameraClose = 4,
        Mounted = 8,
        Aiming = 16,
        Building = 32,
        Night = 64
    }
}
