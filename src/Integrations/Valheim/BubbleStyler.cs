using ComfortMagicBubbles.Features.Bubbles.Domain;
using ComfortMagicBubbles.Features.Bubbles.Infrastructure;
using HarmonyLib;
using KydlCore.Common;
using UnityEngine;

namespace ComfortMagicBubbles.Integrations.Valheim;

/// <summary>
/// Styles the comfort bubbles the game spawns: reached from TriggerStartEffects on the instances it
/// just spawned, and from a short watch for instances that arrive replicated rather than
/// through our patch - styled once their wearer is found.
/// </summary>
internal static class BubbleStyler
{
    /// <summary>
    /// How long a replicated bubble waits for its wearer before the search ends.
    /// </summary>
    private const float WearerSearchSeconds = 3f;

    /// <summary>
    /// Harmony field ref to the private array of start effect instances.
    /// </summary>
    private static readonly AccessTools.FieldRef<StatusEffect, GameObject[]> Instances =
        AccessTools.FieldRefAccess<StatusEffect, GameObject[]>("m_startEffectInstances");

    /// <summary>
    /// Comfort start effects started locally (postfix): styles the spawned bubble instances, worn by
    /// the status effect's character.
    /// </summary>
    internal static int StyleSpawned(StatusEffect effect)
    {
        Character wearer = effect.m_character;
        GameObject[] instances = Instances(effect);
        int styled = 0;
        // Nothing is styled while the feature is off or the effect has no character. The debug
        // line below still reports it.
        if (Running && wearer != null && instances != null)
        {
            foreach (GameObject instance in instances)
            {
                if (instance != null && Style(instance, wearer))
                {
                    ++styled;
                }
            }
        }

        // Checked first so the message is not built when debugging is off.
        if (ModLog.DebugOn)
        {
            ModLog.Verbose("BubbleStyler: start effects of '" + effect.name + "' on "
                           + (wearer != null ? wearer.name : "nobody") + ": " + (instances != null ? instances.Length.ToString() : "0")
                           + " instance(s), " + styled + " bubble(s) styled, feature running " + Running);
        }

        return styled;
    }

    /// <summary>Styles one start effect instance once: marks it with a StyledBubble and applies its looks.</summary>
    internal static bool Style(GameObject bubble, Character wearer)
    {
        bool styled = false;
        // Only instances whose name maps to a bubble kind are styled. The existing marker keeps
        // styling to once per instance.
        if (BubbleRules.TryGetKind(bubble.name, out BubbleKind kind)
            && bubble.GetComponent<StyledBubble>() == null)
        {
            StyledBubble marker = bubble.AddComponent<StyledBubble>();
            bool initialised = marker.Initialise(kind, wearer);
            if (!initialised)
            {
                // A failed marker is removed so the instance is not left marked. Object.Destroy
                // takes effect at the end of the frame, so a second call in the same frame still
                // sees the marker.
                Object.Destroy(marker);
            }

            styled = initialised && marker.Apply();
            ModLog.Verbose("BubbleStyler: '" + bubble.name + "' (" + kind + ") worn by "
                           + (wearer != null ? wearer.name : "nobody") + ": initialised " + initialised + ", styled " + styled);
        }

        return styled;
    }

    /// <summary>
    /// Watches a comfort bubble that was not spawned through StatusEffect.TriggerStartEffects on this
    /// machine - styles it once its wearer is known. True when a watch was started.
    /// </summary>
    internal static bool WatchReplicated(GameObject bubble)
    {
        // No watch for a bubble already styled or already watched, so one bubble never gets two
        // watchers.
        bool watching = Running
                        && bubble != null
                        && BubbleRules.TryGetKind(bubble.name, out _)
                        && bubble.GetComponent<StyledBubble>() == null
                        && bubble.GetComponent<ReplicatedBubbleWatcher>() == null;
        if (watching)
        {
            bubble.AddComponent<ReplicatedBubbleWatcher>().Begin(WearerSearchSeconds);
            ModLog.Verbose("BubbleStyler: synced bubble '" + bubble.name + "' at " + bubble.transform.position
                           + " - looking for its wearer for up to "
                           + WearerSearchSeconds.ToString("0.#") + " s");
        }

        // True only when the watcher component is actually on the bubble.
        return watching && bubble.GetComponent<ReplicatedBubbleWatcher>() != null;
    }

    private static bool Running =>
        BubblesFeature.Instance != null && BubblesFeature.Instance.Running;
}
