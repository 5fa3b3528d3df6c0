using System.Collections.Generic;
using ComfortMagicBubbles.Features.Bubbles.Domain;
using HarmonyLib;
using KydlCore.Common;
using UnityEngine;

namespace ComfortMagicBubbles.Integrations.Valheim;

/// <summary>
/// Gathers the situation facts for auto fading: how many bubbled players and tames are inside the local
/// player's crowd radius, whether the local player is indoors, riding, aiming or building, and whether it
/// is night. The scan runs at most once per rendered frame and callers in the same frame share it.
/// </summary>
internal static class BubbleSituation
{
    /// <summary>
    /// Harmony field ref to Player's private attack-hold flag.
    /// </summary>
    private static readonly AccessTools.FieldRef<Player, bool> AttackHold =
        AccessTools.FieldRefAccess<Player, bool>("m_attackHold");

    private static bool _hasPlayer;
    private static bool _indoors;
    private static Vector3 _centre;
    private static float _radius;

    private static readonly List<Character> Crowd = new(8);
    private static int _frame = -1;

    private static int _lastCrowd;
    private static bool _lastIndoors;
    private static bool _riding;
    private static bool _aiming;
    private static bool _building;
    private static bool _night;

    /// <summary>
    /// Seconds after the last staff attack frame that still read as aiming, so the gaps between the
    /// attacks of a held staff do not fade the bubble back in.
    /// </summary>
    private const float StaffGraceSeconds = 0.6f;

    private static Character _mount;
    /// <summary>
    /// Negative infinity keeps the grace test false until the first staff attack frame is seen.
    /// </summary>
    private static float _lastStaffAttack = float.NegativeInfinity;
    private static int _lastFlags;

    /// <summary>
    /// True while the local player is aiming: drawing the bow, or holding the attack with an elemental
    /// or blood magic weapon, counted on for StaffGraceSeconds after its last attack frame.
    /// </summary>
    private static bool IsAiming(Player player)
    {
        if (player.IsDrawingBow())
        {
            return true;
        }

        // No weapon gives a null skill, which is not a staff.
        Skills.SkillType? skill = player.GetCurrentWeapon()?.m_shared.m_skillType;
        bool staff = (skill == Skills.SkillType.ElementalMagic || skill == Skills.SkillType.BloodMagic)
                     && AttackHold(player);
        if (!staff)
        {
            return false;
        }

        // The timestamp moves only during attack frames. For example, with the last frame at 10.0
        // s the player still reads as aiming at 10.5 s but not at 10.6 s.
        if (player.InAttack())
        {
            _lastStaffAttack = Time.time;
        }

        return Time.time - _lastStaffAttack < StaffGraceSeconds;
    }

    /// <summary>The facts one wearer's bubble fades on: the shared crowd count and indoors, plus whether that bubble is worn by the local player or by tame that player is mounted on.</summary>
    internal static BubbleFadeFacts FactsFor(Character wearer, BubbleFadeSettings settings)
    {
        Refresh(settings);
        // Mounted covers both the local player and the creature they ride, so both bubbles fade.
        // Aiming and building apply to the local player only.
        return new BubbleFadeFacts
        {
            BubbledCharactersNearby = Crowd.Count,
            InCrowdArea = Counts(wearer),
            Indoors = _indoors,
            Mounted = wearer != null && _hasPlayer && _riding
                      && (wearer == Player.m_localPlayer || wearer == _mount),
            Aiming = wearer != null && _hasPlayer && _aiming && wearer == Player.m_localPlayer,
            Building = wearer != null && _hasPlayer && _building && wearer == Player.m_localPlayer,
            Night = _night,
        };
    }

    internal static string Describe() =>
        !_hasPlayer
            ? "no local player"
            : Crowd.Count + " bubbled player(s) / tame(s) within " + _radius.ToString("0.#") + " m of the local player"
              + ", local player indoors " + _indoors;

    private static void Refresh(BubbleFadeSettings settings)
    {
        // At most one scan per frame. The settings of the first caller in a frame win, so a
        // different crowd radius passed later in that frame is ignored.
        if (Time.frameCount == _frame)
        {
            return;
        }

        _frame = Time.frameCount;
        Player player = Player.m_localPlayer;
        _hasPlayer = player != null;
        _indoors = _hasPlayer && player.InInterior();
        _centre = _hasPlayer ? player.transform.position : Vector3.zero;
        _mount = _hasPlayer ? MountOf(player) : null;
        _riding = _mount != null;
        _aiming = _hasPlayer && IsAiming(player);
        _building = _hasPlayer && player.InPlaceMode();
        // EnvMan.IsNight is static, so EnvMan.instance is checked before asking.
        _night = EnvMan.instance != null && EnvMan.IsNight();
        _radius = settings.CrowdRadiusMetres;

        // Counts reads _hasPlayer, _centre and _radius, so they must be set above before this
        // scan.
        Crowd.Clear();
        foreach (StyledBubble live in StyledBubble.LiveBubbles)
        {
            Character wearer = live != null ? live.Wearer : null;
            // A wearer with several bubbles counts once.
            if (Counts(wearer) && !Crowd.Contains(wearer))
            {
                Crowd.Add(wearer);
            }
        }

        // One bit per fact, so a single comparison spots any change. For example, riding at night
        // gives 1 | 8 = 9.
        int flags = (_riding ? 1 : 0) | (_aiming ? 2 : 0) | (_building ? 4 : 0) | (_night ? 8 : 0);
        // Logged only on change. The remembered values then describe the situation as it now is.
        if (Crowd.Count != _lastCrowd || _indoors != _lastIndoors || flags != _lastFlags)
        {
            ModLog.State("bubble surroundings",
                _lastCrowd + " bubbled player(s) / tame(s), indoors " + _lastIndoors + ", " + SituationText(_lastFlags),
                Crowd.Count + " bubbled player(s) / tame(s), indoors " + _indoors + ", " + SituationText(flags),
                "counted within " + _radius.ToString("0.#") + " m of the local player at " + _centre.ToString("F0")
                    + ", " + StyledBubble.LiveBubbles.Count + " bubble(s) on screen");
            _lastCrowd = Crowd.Count;
            _lastIndoors = _indoors;
            _lastFlags = flags;
        }
    }

    /// <summary>
    /// The mount under a rider (Player.GetDoodadController, null when not riding): the Character the
    /// saddle belongs to, or failing that the Character in the controller's hierarchy; never the player
    /// themselves.
    /// </summary>
    private static Character MountOf(Player player)
    {
        IDoodadController controller = player.GetDoodadController();
        if (controller == null || !controller.IsValid())
        {
            return null;
        }

        // A saddle names its creature directly.
        if (controller is Sadle saddle)
        {
            return saddle.GetCharacter();
        }

        Character ridden = controller is Component component ? component.GetComponentInParent<Character>() : null;
        // The hierarchy search could find the player themselves, who is never their own mount.
        return ridden == player ? null : ridden;
    }

    private static string SituationText(int flags) =>
        "riding " + ((flags & 1) != 0) + ", aiming " + ((flags & 2) != 0)
        + ", building " + ((flags & 4) != 0) + ", night " + ((flags & 8) != 0);

    /// <summary>
    /// True when the wearer counts toward the crowd: a player or a tame creature within the radius of
    /// the local player.
    /// </summary>
    private static bool Counts(Character wearer)
    {
        // Only players and tame creatures count. A wild creature wearing a bubble never does.
        if (!_hasPlayer || wearer == null || !(wearer is Player || wearer.IsTamed()))
        {
            return false;
        }

        // Measured from the player position taken at this frame's refresh. Exactly at the radius
        // still counts.
        return Vector3.Distance(wearer.transform.position, _centre) <= _radius;
    }
}
