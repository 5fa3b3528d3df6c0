namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// Recognises bubble prefabs by name and sorts a bubble's wearer into a colour target.
    /// </summary>
    internal static class BubbleRules
    {
        internal const string CloneSuffix = "(Clone)";

        internal const string StaffShieldPrefab = "vfx_StaffShield";
        internal const string FrostOrbsPrefab = "vfx_FrostOrbs";
        internal const string GoblinShieldPrefab = "vfx_GoblinShield";

        // A kind's own prefab name, or that name plus the "(Clone)" the engine
        // instantiates prefabs with; anything else is no bubble.
        internal static bool TryGetKind(string prefabName, out BubbleKind kind)
        {
            // Only meaningful when true is returned.
            kind = BubbleKind.StaffShield;
            string name = NeedsTrim(prefabName) ? prefabName.Trim() : prefabName;
            bool frost = Is(name, FrostOrbsPrefab);
            bool goblin = Is(name, GoblinShieldPrefab);
            if (frost)
            {
                kind = BubbleKind.FrostOrbs;
            }
            else if (goblin)
            {
                kind = BubbleKind.GoblinShield;
            }
            // Staff shield is the kind left in place when neither of the others matched.
            return frost || goblin || Is(name, StaffShieldPrefab);
        }

        // The prefab's own name or that name plus the engine's clone suffix,
        // compared ordinally.
        private static bool Is(string name, string prefab) =>
            ((name != null && name.Length == prefab.Length) ||
            (name != null && name.Length == prefab.Length + CloneSuffix.Length &&
             string.CompareOrdinal(name, prefab.Length, CloneSuffix, 0, CloneSuffix.Length) == 0)) &&
            string.CompareOrdinal(name, 0, prefab, 0, prefab.Length) == 0;

        // Only a name with whitespace at either end is trimmed.
        private static bool NeedsTrim(string name) =>
            !string.IsNullOrEmpty(name) && (char.IsWhiteSpace(name[0]) || char.IsWhiteSpace(name[name.Length - 1]));

        /// <summary>
        /// isPlayer decides first, so isTamed is ignored for players and isLocalPlayer for
        /// everything else.
        /// </summary>
        internal static BubbleTarget Classify(bool isPlayer, bool isLocalPlayer, bool isTamed)
        {
            if (isPlayer)
            {
                return isLocalPlayer ? BubbleTarget.Self : BubbleTarget.OtherPlayer;
            }
            return isTamed ? BubbleTarget.Tame : BubbleTarget.Creature;
        }
    }

}
