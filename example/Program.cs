// The host's part: boots the game stand-in, loads the plug-in through the mod loader stand-in and
// runs a console that plays the game (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using KydlCore.Common;
using KydlCore.Features.Diagnostics.Contracts;
using KydlCore.Features.Hub.Contracts;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// This is one simulated frame at 60 frames a second. The wait command converts seconds
        /// into a count of these frames.
        /// </summary>
        private const float Frame = 1f / 60f;

        public static int Main(string[] args)
        {
            // Without an argument the root folder is "run", which Start resolves against the
            // current directory.
            Start(args.Length > 0 ? args[0] : "run");
            string line;
            // Reading stops at end of input, so a piped script ends the session and still reaches
            // Stop without a quit line.
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                // Run indexes the first word without checking the count, so skipping blank lines
                // here keeps it from failing on an empty word list. Lines starting with # are
                // script comments and are never echoed.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                // quit leaves the loop before Run sees it, so Stop still unloads the plug-in.
                if (line == "quit") break;
                Console.WriteLine(Run(line));
            }
            Stop();
            return 0;
        }

        /// <summary>Boots the world and loads the plug-in, with config and log under FOLDER/BepInEx.</summary>
        public static void Start(string folder)
        {
            // The root is set before the plug-in loads, because BaseUnityPlugin builds its config
            // file under Paths.ConfigPath in its constructor.
            Paths.SetRoot(Path.GetFullPath(folder));
            GameHost.Boot();
            // The plug-in assembly is loaded by its simple name, so it must be findable through
            // the host's normal assembly resolution.
            Chainloader.LoadPlugins(Assembly.Load(new AssemblyName("ComfortMagicBubbles")));
            EngineLoop.RunFrame(Frame);
        }

        /// <summary>Unloads the plug-in and the world.</summary>
        public static void Stop()
        {
            Chainloader.Unload();
            // The order is unload, one frame, then shutdown, so the world still exists during the
            // frame that follows the unload.
            EngineLoop.RunFrame(Frame);
            Console.WriteLine("plug-in unloaded");
            GameHost.Shutdown();
        }

        /// <summary>One console line; the answer as text.</summary>
        public static string Run(string line)
        {
            List<string> w = Words(line);
            // Only set uses rest. Runs of spaces collapse in Words, so "set Volume 1  2" gives
            // rest "1 2".
            string rest = w.Count > 2 ? string.Join(" ", w.GetRange(2, w.Count - 2)) : "";
            // join, move, equip, attack and net read w[1] (net also w[2]) directly, so these
            // commands need their arguments present.
            switch (w[0])
            {
                case "wait":
                    // Seconds are rounded to frames, with at least one frame. "wait 0.5" runs 30
                    // frames, while "wait" alone or a non-number reads as 0 and still runs 1.
                    int frames = Math.Max(1, (int)Math.Round(Number(w, 1) * 60));
                    for (int i = 0; i < frames; i++) EngineLoop.RunFrame(Frame);
                    return $"waited {frames} frame(s), time {Time.time:0.00} s";
                case "join":
                    Player joined = GameHost.Join(w[1]);
                    return $"{w[1]} joined at {joined.transform.position:F1}";
                case "move":
                    Transform who = Find(w[1]);
                    if (who == null) return "nobody called '" + w[1] + "'";
                    // Missing or unparsable coordinates count as 0, so "move me 5" goes to (5, 0,
                    // 0).
                    Vector3 to = new Vector3(Number(w, 2), Number(w, 3), Number(w, 4));
                    who.position = to;
                    Rigidbody body = who.GetComponent<Rigidbody>();
                    // When a Rigidbody is present its position is set too, so the body and the
                    // transform agree.
                    if (body != null) body.position = to;
                    return $"{w[1]} is at {to:F1}";
                case "equip":
                    return GameHost.Equip(w[1]);
                case "attack":
                    // Any word other than "on", including "off", releases attack.
                    GameHost.AttackHeld = w[1] == "on";
                    return "attack " + (GameHost.AttackHeld ? "held" : "released");
                case "ride":
                    return GameHost.Ride();
                case "dismount":
                    return GameHost.Dismount();
                case "net":
                    Transform wearer = Find(w[2]);
                    if (wearer == null) return "nobody called '" + w[2] + "'";
                    Character c = wearer.GetComponent<Character>();
                    // The prefab named by w[1] arrives at the Character's center point when the
                    // wearer has one, otherwise at its transform position.
                    GameObject arrived = GameHost.Net(w[1], c != null ? c.GetCenterPoint() : wearer.position);
                    return arrived != null ? $"{arrived.name} arrived at {arrived.transform.position:F1}" : "no prefab '" + w[1] + "'";
                case "hub":
                    // With no argument this describes the hub. Otherwise the words after "hub",
                    // rejoined with single spaces, name what to open.
                    return w.Count > 1 ? KyHub.Open(string.Join(" ", w.GetRange(1, w.Count - 1))) : KyHub.Describe();
                case "set":
                    // The value is rest, so it may span several words. The label's #N suffix
                    // chooses among controls that share a label.
                    return w.Count < 3 ? "usage: set LABEL[#N] VALUE" : KyHub.Set(Label(w[1], out int n), n, rest);
                case "click":
                    // All words after click are rejoined before the #N suffix is read, so "click
                    // Reset all#2" targets the second "Reset all".
                    return w.Count < 2 ? "usage: click TEXT-OR-NAME[#N]" : KyHub.Click(Label(string.Join(" ", w.GetRange(1, w.Count - 1)), out int m), m);
                case "cfg":
                    // The file is GUID.cfg under Paths.ConfigPath, the same place BaseUnityPlugin
                    // gives the plug-in its ConfigFile.
                    string cfg = Path.Combine(Paths.ConfigPath, "com.velvemex.ComfortMagicBubbles.cfg");
                    return File.Exists(cfg) ? File.ReadAllText(cfg) : "no config file yet";
                default:
                    // Any other first word goes to the registered test-hook dispatchers, which
                    // answer "unknown command" when none of them knows it.
                    return CommandDispatcher.RunLine(line);
            }
        }

        /// <summary>"me", a player, "camera", or a creature by the tag it was spawned with.</summary>
        private static Transform Find(string who)
        {
            // Names that GameHost knows win. Only then are FlightRecorder's tracked entries
            // searched for a label containing the name in single quotes, so "wolf" matches a label
            // holding 'wolf'.
            Transform found = GameHost.Find(who);
            if (found != null) return found;
            foreach (var tracked in FlightRecorder.Tracked)
            {
                if (tracked.Label.Contains("'" + who + "'") && tracked.Target is Component c && c != null) return c.transform;
            }
            return null;
        }

        /// <summary>
        /// Splits a trailing #N off a word: "Opacity#3" gives "Opacity" and 3. A # at position 0 or
        /// a non-numeric suffix leaves the word whole with n = 1, so "#3" stays literal.
        /// LastIndexOf makes "A#1#2" give "A#1" and 2.
        /// </summary>
        private static string Label(string word, out int n)
        {
            n = 1;
            int hash = word.LastIndexOf('#');
            if (hash > 0 && int.TryParse(word.Substring(hash + 1), out int parsed))
            {
                n = parsed;
                return word.Substring(0, hash);
            }
            return word;
        }

        /// <summary>
        /// Reads word i as an invariant-culture float. A missing index or unparsable text gives 0
        /// rather than throwing.
        /// </summary>
        private static float Number(List<string> w, int i) =>
            i < w.Count && float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f;

        /// <summary>Words split on spaces; double quotes group words.</summary>
        private static List<string> Words(string line)
        {
            List<string> words = new List<string>();
            string word = "";
            bool quoted = false, any = false;
            foreach (char ch in line)
            {
                // A quote only toggles grouping and is not kept, but it marks the word as present,
                // so "" yields an empty word. Only spaces split words, not tabs. For example, set
                // Name "two words" gives set, Name and two words.
                if (ch == '"') { quoted = !quoted; any = true; }
                else if (ch == ' ' && !quoted) { if (any) words.Add(word); word = ""; any = false; }
                else { word += ch; any = true; }
            }
            if (any) words.Add(word);
            return words;
        }
    }
}
