using KydlCore.Core;
using UnityEngine;

namespace ComfortMagicBubbles.Integrations.Valheim;

/// <summary>
/// Time.time as an IClock.
/// </summary>
internal sealed class GameClock : IClock
{
    /// <summary>Seconds since the game started (Time.time).</summary>
    public float Now => Time.time;
}
