using ComfortMagicBubbles.Features.Bubbles.Infrastructure;
using KydlCore.Common;
using UnityEngine;

namespace ComfortMagicBubbles.Integrations.Valheim
{
    /// <summary>
    /// Watches one bubble that the game just spawned on another client (lives on the spawned bubble
    /// object), waits for the character network object to replicate next to it, then hands the
    /// bubble to BubbleStyler.Style. The wearer is looked for by position, the nearest character
    /// within reach. If it never turns up within the time given to Begin, the game's own look is
    /// left in place.
    /// </summary>
    internal sealed class ReplicatedBubbleWatcher : MonoBehaviour
    {
        /// <summary>
        /// Stays 0 until Begin runs, and Update compares Time.time against it.
        /// </summary>
        private float _giveUpAt;

        /// <summary>Start looking for the wearer - called straight after the bubble is spawned.</summary>
        internal void Begin(float seconds)
        {
            _giveUpAt = Time.time + seconds;
        }

        private void Update()
        {
            // This runs every frame until a wearer is found or time runs out. It is needed because
            // the character object may replicate a few frames after the bubble.
            var wearer = NearestCharacter(transform.position, out var distance);
            ModLog.Every("bubble-wearer-search", 1d,
                $"ReplicatedBubbleWatcher: looking for the wearer of '{name}': nearest {(wearer != null ? wearer.name : "none")} at {distance:0.0} m (limit {MaxWearerDistance:0} m), {_giveUpAt - Time.time:0.0} s left");
            // The nearest character still has to be within reach. A bubble that has no wearer of
            // its own is not pinned on whoever happens to be closest.
            if (wearer != null && distance <= MaxWearerDistance)
            {
                ModLog.Verbose($"ReplicatedBubbleWatcher: '{name}' belongs to {wearer.name} ({distance:0.0} m)");
                BubbleStyler.Style(gameObject, wearer);
                // Only this watcher is destroyed. The bubble object stays, now styled or left as
                // the game made it.
                Destroy(this);
                return;
            }

            if (Time.time > _giveUpAt)
            {
                ModLog.Warn($"ReplicatedBubbleWatcher: no character within {MaxWearerDistance:0} m of '{name}' - left as the game made it");
                Destroy(this);
            }
        }

        private static Character NearestCharacter(Vector3 position, out float distance)
        {
            Character best = null;
            // With no characters at all, the result is null and the distance stays float.MaxValue.
            // That value always fails the reach test.
            distance = float.MaxValue;
            foreach (var character in Character.GetAllCharacters())
            {
                var d = Vector3.Distance(character.GetCenterPoint(), position);
                // The comparison is strict, so on a tie the character listed first is kept.
                if (d >= distance) continue;
                distance = d;
                best = character;
            }

            return best;
        }

        // A bubble belongs to its wearer, not to somebody standing next to it.
        private const float MaxWearerDistance = 4f;
    }
}
