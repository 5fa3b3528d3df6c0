using System;
using ComfortMagicBubbles.Integrations.Valheim;
using KydlCore.Common;
using KydlCore.Core;
using ModLog = KydlCore.Common.ModLog;

namespace ComfortMagicBubbles.Bootstrap
{
    /// <summary>
    /// The small container of the core dependencies shared across the plugin's phases.
    /// </summary>
    internal sealed class DependencyRegistry
    {
        /// <summary>
        /// Trace sink routed to the verbose log lane.
        /// </summary>
        internal Action<string> Trace { get; private set; }
        internal IClock Clock { get; private set; }
        internal CommandDispatcher Commands { get; private set; }

        internal DependencyRegistry()
        {
            Trace = delegate(string line) { ModLog.Verbose(line); };
            Clock = new GameClock();
            // The dispatcher gets the same Trace delegate, so its trace lines also go to the
            // verbose log lane.
            Commands = new CommandDispatcher(Trace);
        }
    }
}
