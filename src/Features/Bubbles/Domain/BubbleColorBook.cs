using System.Collections.Generic;

namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// The colour rows of one effect: the fixed target rows and one row per
    /// named player, kept in the order the players were added. Entered players
    /// stay in the list until the game restarts.
    /// </summary>
    internal sealed class BubbleColorBook
    {
        /// <summary>
        /// Every target starts with a row, the Creature row too, so GetRow and Resolve never miss a
        /// key here.
        /// </summary>
        private readonly Dictionary<BubbleTarget, BubbleColorChoice> _rows =
            new Dictionary<BubbleTarget, BubbleColorChoice>
            {
                { BubbleTarget.Self, BubbleColorChoice.GameDefault },
                { BubbleTarget.OtherPlayer, BubbleColorChoice.GameDefault },
                { BubbleTarget.Tame, BubbleColorChoice.GameDefault },
                { BubbleTarget.Creature, BubbleColorChoice.GameDefault }
            };
        /// <summary>
        /// Ordinal keys, so names that differ only in case get separate rows.
        /// </summary>
        private readonly Dictionary<string, BubbleColorChoice> _players =
            new Dictionary<string, BubbleColorChoice>(System.StringComparer.Ordinal);
        /// <summary>
        /// Kept beside the dictionary because PlayerNames must list players in the order they were
        /// added.
        /// </summary>
        private readonly List<string> _playerOrder = new List<string>();

        internal IReadOnlyList<string> PlayerNames => _playerOrder;

        internal void SetRow(BubbleTarget target, BubbleColorChoice choice) => _rows[target] = choice;

        internal BubbleColorChoice GetRow(BubbleTarget target) => _rows[target];

        /// <summary>
        /// True only when this call added the name. A blank or already known name leaves the book
        /// unchanged and gives false.
        /// </summary>
        internal bool EnsurePlayer(string name)
        {
            bool added = !string.IsNullOrWhiteSpace(name) && !_players.ContainsKey(name);
            if (added)
            {
                // Started from the Other players row's colour, while still using
                // the game's colour until a colour is picked for them.
                _players[name] = new BubbleColorChoice(true, _rows[BubbleTarget.OtherPlayer].Color);
                _playerOrder.Add(name);
            }
            return added && _players.ContainsKey(name);
        }

        internal bool SetPlayer(string name, BubbleColorChoice choice)
        {
            bool ok = !string.IsNullOrWhiteSpace(name);
            if (ok)
            {
                EnsurePlayer(name);
                _players[name] = choice;
            }
            // The short-circuit keeps a blank name from being looked up.
            return ok && _players[name].Color.Equals(choice.Color)
                && _players[name].UseGameColor == choice.UseGameColor;
        }

        internal BubbleColorChoice GetPlayer(string name) =>
            name != null && _players.TryGetValue(name, out BubbleColorChoice choice)
                ? choice : _rows[BubbleTarget.OtherPlayer];

        /// <summary>
        /// Only the Other players target looks at per-player rows. A name given with any other
        /// target is ignored.
        /// </summary>
        internal BubbleColorChoice Resolve(BubbleTarget target, string playerName) =>
            target != BubbleTarget.OtherPlayer ? _rows[target] : GetPlayer(playerName);
    }
}
