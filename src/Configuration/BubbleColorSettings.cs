/*
 * Binds colour rows for three bubble kinds to a BepInEx ConfigFile and mirrors their values into
 * one BubbleColorBook per kind. Bind must run before anything else. It creates the books and row
 * maps, binds the fixed target rows, and then scans the config file's section titles to bind again
 * the player rows saved earlier. Resolve, EnsurePlayer and RowsOf read the books and the two row
 * maps that Bind fills. Before Bind, Resolve yields the game default, EnsurePlayer yields false
 * and RowsOf yields an empty list. Each bound row carries a handler that reads the row back into
 * its book and then raises Changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using ComfortMagicBubbles.Features.Bubbles.Domain;
using KydlCore.Common;

namespace ComfortMagicBubbles.Configuration
{
    /// <summary>
    /// The fixed rows of every effect, plus one row per player entered, bound
    /// to the config file. Each row is read into that effect's book, and read
    /// again whenever one of its entries changes. Player rows saved in the
    /// config file are restored on start. Rows stay once added.
    /// </summary>
    internal sealed class BubbleColorSettings
    {
        /// <summary>
        /// The kinds that get a book and rows; Bind's return value compares both map counts against
        /// this array's length.
        /// </summary>
        private static readonly BubbleKind[] Kinds =
        {
            BubbleKind.StaffShield,
            BubbleKind.FrostOrbs,
            BubbleKind.GoblinShield
        };
        /// <summary>
        /// Joins the kind label to the player name in a player row's section title, and
        /// RestoreSavedPlayers splits saved titles on this same text, so a title built with any
        /// other separator is not recognised on start.
        /// </summary>
        private const string PlayerPrefix = " - Player: ";
        private readonly ConfigFile _config;
        private readonly Dictionary<BubbleKind, BubbleColorBook> _books
            = new Dictionary<BubbleKind, BubbleColorBook>();
        /// <summary>
        /// Player rows keyed by PlayerKey with ordinal comparison; for example, kind FrostOrbs and
        /// name "Rook" give the key "FrostOrbs|Rook".
        /// </summary>
        private readonly Dictionary<string, BubbleRowEntries> _players
            = new Dictionary<string, BubbleRowEntries>(StringComparer.Ordinal);
        /// <summary>
        /// Fixed rows per kind, then per target, filled only by Bind.
        /// </summary>
        private readonly Dictionary<BubbleKind, Dictionary<BubbleTarget, BubbleRowEntries>> _rows
            = new Dictionary<BubbleKind, Dictionary<BubbleTarget, BubbleRowEntries>>();

        /// <summary>
        /// Raised after a bound entry changes, once the affected book already holds the new value.
        /// </summary>
        internal event Action Changed;

        internal BubbleColorSettings(ConfigFile config)
        {
            _config = config;
        }

        /// <summary>
        /// Returns true when both the book map and the row map hold one entry per kind; the
        /// restored player count is only logged.
        /// </summary>
        internal bool Bind()
        {
            foreach (BubbleKind kind in Kinds)
            {
                _books[kind] = new BubbleColorBook();
                _rows[kind] = new Dictionary<BubbleTarget, BubbleRowEntries>();
                foreach (BubbleTarget target in TargetsOf(kind))
                {
                    BindFixedRow(kind, target);
                }
            }
            // Runs after the loop because RestoreSavedPlayers indexes _books[kind] directly and
            // would throw for a kind whose book does not yet exist.
            RestoreSavedPlayers();
            ModLog.Verbose($"BubbleColorSettings: bound {_rows.Count} kind(s), restored {_players.Count} player row(s)");
            return _books.Count == Kinds.Length && _rows.Count == Kinds.Length;
        }

        /// <summary>
        /// An OtherPlayer target picks the named player's own row when the book has one, else the
        /// Other players row; an unknown kind gives GameDefault.
        /// </summary>
        internal BubbleColorChoice Resolve(BubbleKind kind, BubbleTarget target, string playerName) =>
            _books.TryGetValue(kind, out BubbleColorBook book)
                ? book.Resolve(target, playerName) : BubbleColorChoice.GameDefault;

        /// <summary>
        /// False for a kind without a book, a blank name or an already known name; only a
        /// first-seen player gets a row, seeded from the choice the book just created (the Other
        /// players colour, still using the game colour).
        /// </summary>
        internal bool EnsurePlayer(BubbleKind kind, string playerName)
        {
            bool added = _books.TryGetValue(kind, out BubbleColorBook book) &&
                         book.EnsurePlayer(playerName);
            if (added)
            {
                BindPlayerRow(kind, playerName, book.GetPlayer(playerName));
                ModLog.Decision("bubble player row", "added",
                    $"{kind}, player '{playerName}', seeded from the Other players row");
            }
            // True only when the new row also landed in _players under its key.
            return added && _players.ContainsKey(PlayerKey(kind, playerName));
        }

        /// <summary>
        /// Fixed rows come first, labelled by target, then player rows in the order the book added
        /// them, labelled "Player: " plus the name.
        /// </summary>
        internal IList<KeyValuePair<string, BubbleRowEntries>> RowsOf(BubbleKind kind)
        {
            List<KeyValuePair<string, BubbleRowEntries>> shown =
                new List<KeyValuePair<string, BubbleRowEntries>>();
            if (!_books.TryGetValue(kind, out BubbleColorBook book))
            {
                return shown;
            }
            foreach (BubbleTarget target in TargetsOf(kind))
            {
                if (_rows[kind].TryGetValue(target, out BubbleRowEntries row))
                {
                    shown.Add(new KeyValuePair<string, BubbleRowEntries>(TargetLabel(target), row));
                }
            }
            foreach (string name in book.PlayerNames)
            {
                if (_players.TryGetValue(PlayerKey(kind, name), out BubbleRowEntries row))
                {
                    shown.Add(new KeyValuePair<string, BubbleRowEntries>("Player: " + name, row));
                }
            }
            return shown;
        }

        // Only the Goblin shield gets a row for creatures.
        private static IEnumerable<BubbleTarget> TargetsOf(BubbleKind kind)
        {
            yield return BubbleTarget.Self;
            yield return BubbleTarget.OtherPlayer;
            yield return BubbleTarget.Tame;
            if (kind == BubbleKind.GoblinShield)
            {
                yield return BubbleTarget.Creature;
            }
        }

        /// <summary>
        /// Uses the enum name rather than the display label, so keys stay independent of label
        /// text.
        /// </summary>
        private static string PlayerKey(BubbleKind kind, string playerName) =>
            string.Format("{0}|{1}", kind, playerName);

        private static string KindLabel(BubbleKind kind) => BubbleLabels.Kind(kind);

        private static string TargetLabel(BubbleTarget target) => BubbleLabels.Target(target);

        // Characters that would break a cfg section title are replaced by "_".
        private static string SafeName(string name)
        {
            // For example, "a=b" becomes "a_b"; a player restored from that title is then known as
            // "a_b".
            char[] safe = name.ToCharArray();
            for (int i = 0; i < safe.Length; i++)
            {
                if ("=\n\t\"'[]".IndexOf(safe[i]) >= 0)
                {
                    safe[i] = '_';
                }
            }
            return new string(safe);
        }

        private void BindFixedRow(BubbleKind kind, BubbleTarget target)
        {
            // The section title is the kind label, " - " and the target label.
            string what = $"{TargetLabel(target)} ({KindLabel(kind)} bubble)";
            BubbleRowEntries row = new BubbleRowEntries(_config,
                KindLabel(kind) + " - " + TargetLabel(target), what,
                BubbleColorChoice.GameDefault);
            // The row is stored, its current value is copied into the book at once, and then later
            // edits are watched; the closure captures kind and target for that re-read.
            _rows[kind][target] = row;
            _books[kind].SetRow(target, row.Read());
            Watch(row, () => _books[kind].SetRow(target, row.Read()));
        }

        private void BindPlayerRow(BubbleKind kind, string playerName, BubbleColorChoice seed)
        {
            string what = $"player {playerName} ({KindLabel(kind)} bubble)";
            // The config section uses the sanitized name, while the book and the _players key keep
            // the name as given.
            BubbleRowEntries row = new BubbleRowEntries(_config,
                KindLabel(kind) + PlayerPrefix + SafeName(playerName), what, seed);
            _players[PlayerKey(kind, playerName)] = row;
            // The row's read value replaces the choice the book seeded for this player.
            _books[kind].SetPlayer(playerName, row.Read());
            Watch(row, () => _books[kind].SetPlayer(playerName, row.Read()));
        }

        // Every player row a cfg section remembers is bound again on start.
        private void RestoreSavedPlayers()
        {
            // Each saved title is tested against every kind's prefix, and the rest of the title
            // becomes the name; EnsurePlayer returns false for blank or known names, so a repeated
            // title binds nothing twice.
            foreach (string title in SavedSections())
            {
                foreach (BubbleKind kind in Kinds)
                {
                    string beginning = KindLabel(kind) + PlayerPrefix;
                    if (title.StartsWith(beginning, StringComparison.Ordinal))
                    {
                        string name = title.Substring(beginning.Length);
                        if (_books[kind].EnsurePlayer(name))
                        {
                            BindPlayerRow(kind, name, BubbleColorChoice.GameDefault);
                        }
                    }
                }
            }
        }

        // The file's section titles, in the order the file holds them.
        private IEnumerable<string> SavedSections()
        {
            // A trimmed line counts as a header only if it is longer than two characters and
            // enclosed in brackets: "[A]" gives "A", and "[]" is skipped. A missing file gives an
            // empty list.
            List<string> titles = new List<string>();
            try
            {
                if (!File.Exists(_config.ConfigFilePath))
                {
                    return titles;
                }
                foreach (string line in File.ReadAllLines(_config.ConfigFilePath))
                {
                    string trimmed = line.Trim();
                    if (trimmed.Length > 2 && trimmed[0] == '[' && trimmed[trimmed.Length - 1] == ']')
                    {
                        titles.Add(trimmed.Substring(1, trimmed.Length - 2));
                    }
                }
            }
            // A cfg file that cannot be read loses only the saved player rows.
            catch (IOException error)
            {
                // The failure is only logged and the method still returns its list, so Bind goes
                // on; exception types other than these two propagate.
                ModLog.Warn(
                    $"BubbleColorSettings: reading the section headers of '{Path.GetFileName(_config.ConfigFilePath)}' failed - {error.GetType().FullName}: {error.Message}. " +
                    $"Player rows of earlier sessions are not restored now ({titles.Count} header(s) read); a player's row comes back when the player is seen again.");
            }
            catch (UnauthorizedAccessException error)
            {
                ModLog.Warn(
                    $"BubbleColorSettings: no read access to '{Path.GetFileName(_config.ConfigFilePath)}' - {error.GetType().FullName}: {error.Message}. " +
                    $"Player rows of earlier sessions are not restored now; check that the config file is not read-protected.");
            }
            return titles;
        }

        /// <summary>
        /// One local handler is subscribed to all four entries, so a change to any one of them
        /// re-reads the whole row and raises Changed; the handlers are never unsubscribed.
        /// </summary>
        private void Watch(BubbleRowEntries row, Action reread)
        {
            void onEntry(object sender, EventArgs e)
            {
                reread();
                Changed?.Invoke();
            }
            row.UseGame.SettingChanged += onEntry;
            row.Red.SettingChanged += onEntry;
            row.Green.SettingChanged += onEntry;
            row.Blue.SettingChanged += onEntry;
        }
    }
}
