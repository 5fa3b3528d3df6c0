using System.Collections.Generic;
using KydlCore.Common;
using KydlCore.Features.Diagnostics.Contracts;
using UnityEngine;

namespace ComfortMagicBubbles.Testing.TestHooks;

/// <summary>
/// Self-test hooks for tame creatures wearing a bubble: spawns a creature in front of the local player,
/// tames it (Tameable.TameAllInArea, or Character.SetTamed when it is not Tameable), applies the bubble
/// status effect to it, looks at the bubble it gives it, and destroys it again. Spawned creatures are
/// kept by tag.
/// </summary>
internal static class CreatureBubbleTestHooks
{
    // The radius passed to Tameable.TameAllInArea around the creature.
    private const float TameRadiusMetres = 2f;
    /// <summary>
    /// Tags are compared ordinally, so they are case-sensitive: "A" and "a" are two creatures.
    /// </summary>
    private static readonly Dictionary<string, Character> Spawned = new(System.StringComparer.Ordinal);

    /// <summary>
    /// `... spawn &lt;tag&gt; &lt;prefab&gt; &lt;distance&gt; [side]`: spawns the prefab that far in front
    /// of the local player (side -1/0/1 = left of centre / dead ahead / right of centre).
    /// Re-spawning a tag replaces the creature it names.
    /// </summary>
    [TestHook("ComfortMagicBubbles.creature.spawn")]
    private static string Spawn(string tag, string prefab, double distance, double side = 0)
    {
        // Without a ZNetScene every prefab reads as missing and the hook answers "no prefab".
        GameObject source = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefab) : null;
        if (source == null || source.GetComponent<Character>() == null)
        {
            return Reason("'" + prefab + "' is " + (source == null ? "no prefab" : "no creature (it has no Character)"));
        }

        // The old creature under this tag is destroyed and untracked first. Otherwise overwriting
        // the entry would leave it alive in the world with no tag to clear it by.
        Remove(tag);
        Vector3 at = TestArena.InFront((float)side, (float)distance);
        GameObject instance = Object.Instantiate(source, at, Quaternion.identity);
        Character creature = instance.GetComponent<Character>();
        Spawned[tag] = creature;
        FlightRecorder.Track(creature, "test creature '" + tag + "' (" + prefab + ")",
            () => creature != null ? "tamed " + creature.IsTamed() : "gone");

        ModLog.Info("CreatureBubbleTestHooks: spawned " + prefab + " as '" + tag + "' at " + at.ToString("F1")
                    + ", " + Vector3.Distance(at, Player.m_localPlayer.transform.position).ToString("0.0")
                    + " m from the player, " + "tamed " + creature.IsTamed() + ", owner " + creature.IsOwner());
        return "spawned";
    }

    /// <summary>
    /// `... tame &lt;tag&gt;`: tames the creature (Tameable.TameAllInArea within TameRadiusMetres,
    /// Character.SetTamed when it is not Tameable).
    /// </summary>
    [TestHook("ComfortMagicBubbles.creature.tame")]
    private static string Tame(string tag)
    {
        if (!TryGet(tag, out Character creature))
        {
            return Reason("no creature '" + tag + "'");
        }

        Tameable tameable = creature.GetComponent<Tameable>();
        if (tameable != null)
        {
            // The area call tames around a point, so other tameable creatures within
            // TameRadiusMetres can be tamed along with this one.
            Tameable.TameAllInArea(creature.transform.position, TameRadiusMetres);
        }
        else
        {
            creature.SetTamed(true);
        }

        ModLog.Info("CreatureBubbleTestHooks: '" + tag + "' (" + creature.name + ") tamed through "
                    + (tameable != null ? "Tameable.TameAllInArea" : "Character.SetTamed") + ": tamed "
                    + creature.IsTamed());
        // IsTamed is read again because neither call is checked for success. A creature that stays
        // wild is reported as a failure.
        return creature.IsTamed() ? "tamed" : Reason("'" + tag + "' is still wild after taming");
    }

    /// <summary>
    /// `... give &lt;tag&gt; &lt;status-effect&gt;`: applies the bubble status effect to the creature
    /// (RemoveStatusEffect quietly, then SEMan.AddStatusEffect). <em>added</em> ⇒ the effect is on.
    /// </summary>
    [TestHook("ComfortMagicBubbles.creature.give")]
    private static string Give(string tag, string effect)
    {
        // Status effects are keyed by the stable hash of their name, both in ObjectDB and in
        // SEMan.
        int hash = effect.GetStableHashCode();
        if (!TryGet(tag, out Character creature))
        {
            return Reason("no creature '" + tag + "'");
        }

        if (ObjectDB.instance == null || ObjectDB.instance.GetStatusEffect(hash) == null)
        {
            return Reason("no status effect '" + effect + "'");
        }

        SEMan manager = creature.GetSEMan();
        ModLog.Verbose("CreatureBubbleTestHooks: give " + effect + " to '" + tag + "' (" + creature.name + ", tamed "
                       + creature.IsTamed() + ", owner " + creature.IsOwner() + "), already on " + manager.HaveStatusEffect(hash));
        // Removing first makes a repeated give start the effect from off rather than meet one
        // already on. The true argument removes it quietly.
        manager.RemoveStatusEffect(hash, true);
        return manager.AddStatusEffect(hash) != null
            ? "added"
            : Reason("'" + effect + "' was not added to '" + tag + "'");
    }

    /// <summary>
    /// `... look &lt;tag&gt; &lt;status-effect&gt;`: measures the looks of the bubble the status
    /// effect gives the creature (BubbleProbe).
    /// </summary>
    [TestHook("ComfortMagicBubbles.creature.look")]
    private static string Look(string tag, string effect)
    {
        if (!TryGet(tag, out Character creature))
        {
            return Reason("no creature '" + tag + "'");
        }

        MeshRenderer sphere = BubbleProbe.SphereOf(creature, effect, out string whyNot);
        return sphere != null ? BubbleProbe.Look(sphere) : Reason(whyNot);
    }

    /// <summary>
    /// `... clear`: destroys every creature this class spawned, through ZNetScene.Destroy.
    /// </summary>
    [TestHook("ComfortMagicBubbles.creature.clear")]
    private static string Clear()
    {
        int removed = 0;
        // The keys are copied because Remove changes the dictionary, and changing it while
        // enumerating its keys would throw.
        foreach (string tag in new List<string>(Spawned.Keys))
        {
            // Tags whose creature is already gone are dropped but not counted.
            removed += Remove(tag) ? 1 : 0;
        }

        ModLog.Info("CreatureBubbleTestHooks: removed " + removed + " test creature(s), " + Spawned.Count + " left");
        return "removed " + removed;
    }

    /// <summary>Destroys the creature a tag names and drops the tag. True when the creature was still alive.</summary>
    private static bool Remove(string tag)
    {
        // The tag is dropped even when its creature is gone, so a dead tag never lingers.
        bool alive = TryGet(tag, out Character creature);
        Spawned.Remove(tag);
        if (alive)
        {
            FlightRecorder.Untrack(creature);
            ZNetScene.instance.Destroy(creature.gameObject);
        }

        return alive && !Spawned.ContainsKey(tag);
    }

    /// <summary>
    /// A null tag becomes the empty key because Dictionary throws on a null key. The Unity null
    /// check makes a destroyed creature read as missing.
    /// </summary>
    private static bool TryGet(string tag, out Character creature) =>
        Spawned.TryGetValue(tag ?? string.Empty, out creature) && creature != null;

    /// <summary>
    /// Every failure text is both logged and returned, so the runner and the log tell the same
    /// story.
    /// </summary>
    private static string Reason(string text)
    {
        ModLog.Verbose("CreatureBubbleTestHooks: " + text);
        return text;
    }
}
