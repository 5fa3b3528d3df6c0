/*
 * Test hooks that read and drive the bubble status effects: each [TestHook] method takes strings
 * or numbers from a test run and answers with a short string, and every refusal goes through
 * Reason, which logs it at Verbose and returns its text. Players are found by FindPlayer ("me" or
 * empty means the local player, otherwise a name match). Sphere readouts go through FindSphere and
 * BubbleProbe.SphereOf and read the sphere's sharedMaterial. Hub hooks rebuild the Bubbles page
 * model from BubblesFeature.Instance on each call and act on the matching kind, row or fade rule
 * through its own callbacks. The replica hooks share the static _replica field: SpawnReplica
 * replaces it, ReplicaLook reads it and ClearReplica destroys it and sets it to null.
 */
using System;
using System.Collections.Generic;
using ComfortMagicBubbles.Bootstrap;
using ComfortMagicBubbles.Features.Bubbles.Domain;
using ComfortMagicBubbles.Features.Bubbles.Infrastructure;
using ComfortMagicBubbles.Integrations.Valheim;
using ComfortMagicBubbles.Presentation.Hub.Registration;
using ComfortMagicBubbles.Presentation.Hub.ViewModels;
using ComfortMagicBubbles.Ui;
using KydlCore.Common;
using KydlCore.Features.Hub.Contracts;
using KydlCore.Ui;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UIElements;

namespace ComfortMagicBubbles.Testing.TestHooks
{
    internal static class BubbleTestHooks
    {
        // The sphere object as rendered for another peer - WatchReplicated's fixture.
        static GameObject _replica;

        // ---- give/clear ----

        [TestHook("ComfortMagicBubbles.bubble.give")]
        static string Give(string who, string effect)
        {
            // FindPlayer returns null when no player carries that exact name, and also when "me"
            // is asked for before a local player exists.
            Player target = FindPlayer(who);
            if (target == null) return Reason("no player '" + who + "'");

            // The effect name is hashed with the same stable hash that ObjectDB and the status
            // effect manager key effects by, and names with no registered effect are refused
            // before the player is touched.
            int hash = effect.GetStableHashCode();
            if (ObjectDB.instance == null || ObjectDB.instance.GetStatusEffect(hash) == null)
                return Reason("no status effect '" + effect + "'");

            SEMan manager = target.GetSEMan();
            ModLog.Verbose($"BubbleTestHooks: give {effect} to '{target.GetPlayerName()}' " +
                $"(id {target.GetInstanceID()}, local {target == Player.m_localPlayer}, " +
                $"owner {target.IsOwner()}), already on {manager.HaveStatusEffect(hash)}");
            // Any copy already on the player is removed first, so the effect is always added
            // fresh; whether the removal found anything is ignored.
            manager.RemoveStatusEffect(hash, true);
            // A null from AddStatusEffect means the manager declined the effect, and that is
            // reported as a refusal instead of "added".
            if (manager.AddStatusEffect(hash) == null)
                return Reason("'" + effect + "' was not added to " + target.GetPlayerName());
            return "added";
        }

        [TestHook("ComfortMagicBubbles.bubble.clear")]
        static string Clear(string who, string effect)
        {
            Player target = FindPlayer(who);
            if (target == null) return Reason("no player '" + who + "'");

            // The answer is whatever the removal returns: "removed" when the effect was on, "not
            // on" otherwise, and that includes names that match no effect at all.
            return target.GetSEMan().RemoveStatusEffect(effect.GetStableHashCode(), true)
                ? "removed" : "not on";
        }

        [TestHook("ComfortMagicBubbles.bubble.colour")]
        static string Colour(string who, string effect)
        {
            // When FindSphere returns null it has already filled problem with the logged reason,
            // so the hook hands that straight back.
            MeshRenderer sphere = FindSphere(who, effect, out string problem);
            if (sphere == null) return problem;

            Material mat = sphere.sharedMaterial;
            // Materials without a _Color property are refused, with the material's name, or
            // "null", in the reason.
            if (mat == null || !mat.HasProperty("_Color"))
                return Reason("sphere material '" + (mat != null ? mat.name : "null") + "' has no _Color");

            Color c = mat.GetColor("_Color");
            // Each of r, g and b is multiplied by BubbleRgb.Max, rounded to the nearest integer
            // and printed as two uppercase hex digits after "#"; alpha is left out here, unlike in
            // ReplicaLook.
            return $"#{Mathf.RoundToInt(c.r * BubbleRgb.Max):X2}{Mathf.RoundToInt(c.g * BubbleRgb.Max):X2}{Mathf.RoundToInt(c.b * BubbleRgb.Max):X2}";
        }

        [TestHook("ComfortMagicBubbles.bubble.light")]
        static string LightOf(string who, string effect)
        {
            MeshRenderer sphere = FindSphere(who, effect, out string problem);
            if (sphere == null) return problem;
            return BubbleProbe.LightOf(sphere);
        }

        [TestHook("ComfortMagicBubbles.bubble.smoke")]
        static string SmokeOf(string who, string effect)
        {
            MeshRenderer sphere = FindSphere(who, effect, out string problem);
            if (sphere == null) return problem;
            return BubbleProbe.SmokeOf(sphere);
        }

        [TestHook("ComfortMagicBubbles.bubble.players")]
        static string Players()
        {
            // Names are joined with bare commas in the order GetAllPlayers gives them; with no
            // players the result is an empty string.
            List<string> names = new List<string>();
            foreach (Player p in Player.GetAllPlayers()) names.Add(p.GetPlayerName());
            return string.Join(",", names);
        }

        /// <summary>Removes the world's objects within the radius around the local player:
        /// trees, logs, rocks, any Destructible that is neither a Piece nor a Character, and
        /// every creature that is not a player. It changes the world, so it is a command.</summary>
        [TestHook("ComfortMagicBubbles.bubble.clearArea")]
        static string ClearArea(double radius)
        {
            // The radius is measured from the local player's current position.
            Vector3 centre = Player.m_localPlayer.transform.position;
            int removed = 0;
            // The scan covers every loaded ZNetView in the scene, unsorted, so objects are removed
            // in no particular order.
            foreach (ZNetView view in UnityEngine.Object.FindObjectsByType<ZNetView>(FindObjectsSortMode.None))
            {
                // Views that are already gone or no longer valid are skipped.
                if (view == null || !view.IsValid()) continue;
                GameObject go = view.gameObject;

                Vector3 offset = go.transform.position - centre;
                // Only the horizontal distance on x and z counts, so height is ignored: with
                // radius 5, a rock 3 m to the side and 100 m up is still removed.
                if (new Vector2(offset.x, offset.z).magnitude > radius) continue;

                // A bare Destructible counts only when it is neither a Piece nor a Character, so
                // built pieces and creatures are not caught by this branch.
                bool wreckage = go.GetComponent<TreeBase>() != null ||
                                go.GetComponent<TreeLog>() != null ||
                                go.GetComponent<MineRock>() != null ||
                                go.GetComponent<MineRock5>() != null ||
                                (go.GetComponent<Destructible>() != null &&
                                 go.GetComponent<Piece>() == null &&
                                 go.GetComponent<Character>() == null);

                // Creatures are Characters that are not Players, so players are never removed.
                bool creature = go.GetComponent<Character>() != null &&
                                go.GetComponent<Player>() == null;

                // Anything that is neither wreckage nor a creature, such as built pieces or item
                // drops, is left alone.
                if (!wreckage && !creature) continue;

                // Ownership is claimed first so that this peer holds the view it then asks
                // ZNetScene to destroy.
                view.ClaimOwnership();
                ZNetScene.instance.Destroy(go);
                removed++;
            }
            ModLog.Info($"BubbleTestHooks: removed {removed} object(s) within {radius:0} m of the player");
            return $"removed {removed}";
        }


        [TestHook("ComfortMagicBubbles.bubble.alpha")]
        static string Alpha(string who, string effect)
        {
            // Same lookup and refusal path as Colour.
            MeshRenderer sphere = FindSphere(who, effect, out string problem);
            if (sphere == null) return problem;

            Material mat = sphere.sharedMaterial;
            if (mat == null || !mat.HasProperty("_Color"))
                return Reason("sphere material has no _Color");
            // _Opacity wins when the material declares it, otherwise the alpha of _Color is used;
            // the value is scaled by 100 and rounded, so 0.456 prints as "46".
            return Mathf.RoundToInt((mat.HasProperty("_Opacity") ? mat.GetFloat("_Opacity")
                : mat.GetColor("_Color").a) * 100).ToString();
        }

        [TestHook("ComfortMagicBubbles.bubble.sphereOn")]
        static string SphereOn(string who, string effect)
        {
            MeshRenderer sphere = FindSphere(who, effect, out string problem);
            // The answer is "True" or "False" from bool.ToString, or the lookup's reason.
            return sphere == null ? problem : sphere.enabled.ToString();
        }

        [TestHook("ComfortMagicBubbles.bubble.refraction")]
        static string Refraction(string who, string effect)
        {
            MeshRenderer sphere = FindSphere(who, effect, out string problem);
            if (sphere == null) return problem;
            Material mat = sphere.sharedMaterial;
            // The intensity is printed with two decimals in the invariant culture, so 0.5 gives
            // "0.50" on any system locale; "no refraction" when the property is missing.
            return mat != null && mat.HasProperty("_RefractionIntensity")
                ? mat.GetFloat("_RefractionIntensity").ToString("0.00",
                    System.Globalization.CultureInfo.InvariantCulture)
                : "no refraction";
        }

        [TestHook("ComfortMagicBubbles.bubble.reflection")]
        static string Reflection(string who, string effect)
        {
            MeshRenderer sphere = FindSphere(who, effect, out string problem);
            if (sphere == null) return problem;
            Material mat = sphere.sharedMaterial;
            // Both properties are needed; if either is absent the answer is "no reflection".
            if (mat == null || !mat.HasProperty("_Metallic") || !mat.HasProperty("_Glossiness"))
                return "no reflection";
            var c = System.Globalization.CultureInfo.InvariantCulture;
            // Metallic and glossiness are joined by a slash, for example "0.20/0.85", both in the
            // invariant culture.
            return mat.GetFloat("_Metallic").ToString("0.00", c) + "/" +
                   mat.GetFloat("_Glossiness").ToString("0.00", c);
        }

        [TestHook("ComfortMagicBubbles.bubble.spawnReplica")]
        static string SpawnReplica(string who, string effect)
        {
            Player target = FindPlayer(who);
            if (target == null) return Reason("no player '" + who + "'");

            // Only the effect names listed in PrefabOf can be spawned; any other name is refused.
            if (!PrefabOf.TryGetValue(effect, out var prefab))
                return Reason("unknown effect '" + effect + "'");
            // The prefab name is resolved through ZNetScene, and a prefab not registered there is
            // refused.
            GameObject asset = ZNetScene.instance.GetPrefab(prefab);
            if (asset == null) return Reason("no prefab '" + prefab + "'");

            // The previous replica is destroyed first, so at most one exists at a time.
            if (_replica != null) UnityEngine.Object.Destroy(_replica);
            // The copy is made with a plain Object.Instantiate at the target's centre point with
            // no rotation, and is then handed to WatchReplicated.
            _replica = UnityEngine.Object.Instantiate(asset, target.GetCenterPoint(), Quaternion.identity);
            // When WatchReplicated declines, the refusal is returned but _replica still holds the
            // new object.
            return BubbleStyler.WatchReplicated(_replica) ? "spawned" : Reason("WatchReplicated refused the bubble");
        }

        [TestHook("ComfortMagicBubbles.bubble.replicaLook")]
        static string ReplicaLook()
        {
            if (_replica == null) return "none";
            // The sphere is looked for as a direct child named "Sphere".
            Transform child = _replica.transform.Find("Sphere");
            MeshRenderer sphere = child != null ? child.GetComponent<MeshRenderer>() : null;
            if (sphere == null || !sphere.sharedMaterial.HasProperty("_Color")) return "no sphere";

            Color c = sphere.sharedMaterial.GetColor("_Color");
            // Same hex as Colour, followed by a slash and alpha as a rounded percentage, so alpha
            // 0.4 ends in "/40".
            return $"#{Mathf.RoundToInt(c.r * BubbleRgb.Max):X2}{Mathf.RoundToInt(c.g * BubbleRgb.Max):X2}{Mathf.RoundToInt(c.b * BubbleRgb.Max):X2}"
                + $"/{Mathf.RoundToInt(c.a * 100)}";
        }

        [TestHook("ComfortMagicBubbles.bubble.clearReplica")]
        static string ClearReplica()
        {
            if (_replica == null) return "none";
            // The field is cleared after destroying so that ReplicaLook and a later ClearReplica
            // answer "none".
            UnityEngine.Object.Destroy(_replica);
            _replica = null;
            return "removed";
        }


        [TestHook("ComfortMagicBubbles.bubble.hubTab")]
        static bool HubTab()
        {
            // True when the hub has the Bubbles tab registered under this plugin's Guid.
            return KyHub.HasTab(Plugin.Guid, HubTabs.BubblesId);
        }

        /// <summary>The colour row's current state as the hub builds it - the tester reads the
        /// bubble back from the hub the way they would from a row.</summary>
        [TestHook("ComfortMagicBubbles.bubble.hubRow")]
        static string HubRow(string kind, string row)
        {
            BubbleRowPage r = FindHubRow(kind, row, out string problem);
            // UseGame is lowercased and joined to the row's Hex as it stands, for example "false/"
            // followed by the hex.
            return r == null ? problem : r.UseGame.ToString().ToLowerInvariant() + "/" + r.Hex;
        }

        [TestHook("ComfortMagicBubbles.bubble.hubSetColour")]
        static string HubSetColour(string kind, string row, string hex)
        {
            BubbleRowPage r = FindHubRow(kind, row, out string problem);
            if (r == null) return problem;
            // The hex goes through the row's own OnHex callback, the same one the hub row uses, so
            // any checks and saving there apply.
            r.OnHex(hex);
            return "ok";
        }

        [TestHook("ComfortMagicBubbles.bubble.hubSetOpacity")]
        static string HubSetOpacity(string kind, double percent)
        {
            BubbleKindPage page = HubKind(kind);
            if (page == null) return Reason("no hub page for '" + kind + "'");
            // The cast truncates toward zero, so 45.9 is passed as 45.
            page.OnOpacity((int)percent);
            return "ok";
        }

        [TestHook("ComfortMagicBubbles.bubble.hubOpacity")]
        static string HubOpacity(string kind)
        {
            BubbleKindPage page = HubKind(kind);
            // The page's current Opacity, or a refusal when no kind has that title.
            return page == null ? Reason("no hub page for '" + kind + "'") : page.Opacity.ToString();
        }

        /// <summary>The auto-fade block as the hub builds it. With the umbrella named the
        /// umbrella switch is read; with a rule named the rule's own switch and fade level
        /// are, so a run can check the setting round-trips through the hub and not only the
        /// config entry.</summary>
        [TestHook("ComfortMagicBubbles.bubble.hubFade")]
        static string HubFade(string rule)
        {
            // The block is rebuilt from the running feature on every call, so it shows the current
            // settings.
            AutoFadePage fade = HubFadePage();
            if (fade == null) return Reason("no hub auto-fade block");
            // "Auto-fade" names the umbrella switch; the "/-" keeps the answer in the same
            // two-part shape as a rule's "on/percent".
            if (rule == "Auto-fade") return fade.Enabled.ToString().ToLowerInvariant() + "/-";

            FadeRulePage page = FindFadeRule(fade, rule);
            return page == null
                ? Reason("no hub auto-fade rule '" + rule + "'")
                : page.On.ToString().ToLowerInvariant() + "/" + page.FadeToPercent;
        }

        /// <summary>Sets the umbrella switch, a rule's switch or a rule's fade level through the
        /// same callbacks the hub rows are built on, so a run can reach a value without
        /// stepping the buttons.</summary>
        [TestHook("ComfortMagicBubbles.bubble.hubSetFade")]
        static string HubSetFade(string rule, string action, float value)
        {
            AutoFadePage fade = HubFadePage();
            if (fade == null) return Reason("no hub auto-fade block");

            if (rule == "Auto-fade")
            {
                // Any action other than "on" switches the umbrella off.
                fade.OnEnabled(action == "on");
                return "ok";
            }

            FadeRulePage page = FindFadeRule(fade, rule);
            if (page == null) return Reason("no hub auto-fade rule '" + rule + "'");

            // "fadeTo" sets the level from value truncated to an int; any other action sets the
            // rule's switch, on only for "on", and value is then ignored.
            if (action == "fadeTo") page.OnFadeTo((int)value);
            else page.OnOn(action == "on");
            return "ok";
        }


        /// <summary>Every item prefab whose name starts with one of the comma-separated
        /// prefixes, with its item type and the fields of its primary and secondary attacks
        /// that decide how it is drawn and charged. Read from ObjectDB, so the inventory
        /// needn't be stocked.</summary>
        [TestHook("ComfortMagicBubbles.bubble.weaponAttacks")]
        static string WeaponAttacks(string prefixes)
        {
            if (ObjectDB.instance == null) return Reason("no ObjectDB");

            // The prefixes are split without trimming, so " Bow" matches only names starting with
            // a space, and an empty prefix from a trailing comma matches every item.
            string[] wanted = prefixes.Split(',');

            List<string> found = new List<string>();
            foreach (GameObject prefab in ObjectDB.instance.m_items)
            {
                if (prefab == null) continue;

                bool matches = false;
                foreach (string prefix in wanted)
                    matches |= prefab.name.StartsWith(prefix, StringComparison.Ordinal);
                if (!matches) continue;

                ItemDrop drop = prefab.GetComponent<ItemDrop>();
                // Prefabs without an ItemDrop are skipped even when their names match.
                if (drop == null) continue;

                ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
                found.Add($"{prefab.name} [{shared.m_itemType}] " +
                          $"1st {Describe(shared.m_attack)} 2nd {Describe(shared.m_secondaryAttack)}");
            }

            // Entries are joined with " | " and logged at Info before the answer is chosen.
            string report = string.Join(" | ", found);
            ModLog.Info($"BubbleTestHooks: weapon attacks: {report}");
            // An empty list becomes a refusal naming the whole prefix string.
            return found.Count > 0 ? report : Reason("no item starts with '" + prefixes + "'");
        }


        /// <summary>The attack fields that decide when an item can be drawn and charged:
        /// attack type, bow draw, draw animation state, charge animation and reload.</summary>
        static string Describe(Attack attack)
        {
            // A missing attack prints as "-"; otherwise the five fields are separated by slashes
            // in the order the summary lists them.
            return attack != null
                ? $"{attack.m_attackType}/{attack.m_bowDraw}/{attack.m_drawAnimationState}/" +
                  $"{attack.m_chargeAnimationBool}/{attack.m_requiresReload}"
                : "-";
        }

        /// <summary>The shader the bubble's sphere draws with and, where the material has a
        /// pattern, the pattern's settings.</summary>
        [TestHook("ComfortMagicBubbles.bubble.material")]
        static string Material(string who, string effect)
        {
            MeshRenderer sphere = FindSphere(who, effect, out string problem);
            if (sphere == null) return problem;

            Material mat = sphere.sharedMaterial;
            string drawn = "shader " + mat.shader.name;
            // The pattern settings are read only when the material declares _Pattern; every number
            // is formatted in the invariant culture, _Pattern to one decimal and the others to two
            // or three.
            return mat.HasProperty("_Pattern")
                ? FormattableString.Invariant($"{drawn} pattern {mat.GetFloat("_Pattern"):0.#} ") +
                  FormattableString.Invariant($"density {mat.GetFloat("_Density"):0.##} strength {mat.GetFloat("_Strength"):0.##} ")
                  + FormattableString.Invariant($"speed {mat.GetFloat("_Speed"):0.##} reflection {mat.GetFloat("_Reflection"):0.###} ")
                  + FormattableString.Invariant($"distortion {mat.GetFloat("_Distortion"):0.###}")
                : drawn;
        }

        /// <summary>Every property the bubble's material shader declares, with its current
        /// value, plus the shader's name, render queue and keywords, so a wrong property name
        /// shows here as a missing property rather than as a silent no-op.</summary>
        [TestHook("ComfortMagicBubbles.bubble.shaderProps")]
        static string ShaderProps(string who, string effect)
        {
            MeshRenderer sphere = FindSphere(who, effect, out string problem);
            if (sphere == null) return problem;

            Material mat = sphere.sharedMaterial;
            Shader shader = mat.shader;
            List<string> props = new List<string>();
            // Every property the shader declares is visited, whether or not the bubble code sets
            // it.
            for (int i = 0; i < shader.GetPropertyCount(); i++)
            {
                string name = shader.GetPropertyName(i);
                ShaderPropertyType kind = shader.GetPropertyType(i);
                string value;
                switch (kind)
                {
                    case ShaderPropertyType.Color:
                        value = mat.GetColor(name).ToString();
                        break;
                    case ShaderPropertyType.Float:
                    // Float and Range properties are both read as floats with up to three
                    // decimals.
                    case ShaderPropertyType.Range:
                        value = mat.GetFloat(name).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case ShaderPropertyType.Vector:
                        value = mat.GetVector(name).ToString();
                        break;
                    // Every remaining property kind is read as a texture, printing its name or
                    // "none".
                    default:
                        value = mat.GetTexture(name) != null ? mat.GetTexture(name).name : "none";
                        break;
                }
                props.Add($"{name}:{kind}={value}");
            }
            // The report gives the shader name, the material's render queue and its enabled
            // keywords, then each property as name:kind=value.
            string report = $"shader '{shader.name}' (queue {mat.renderQueue}), " +
                            $"keywords [{string.Join(" ", mat.shaderKeywords)}]: {string.Join(", ", props)}";
            ModLog.Info($"BubbleTestHooks: {report}");
            return report;
        }

        /// <summary>Moves every ScrollView in every UIDocument to a vertical offset, and every
        /// "fensaro-scroll" element that carries a UiScroll helper through that helper. Returns
        /// how many views were moved.</summary>
        [TestHook("ComfortMagicBubbles.bubble.hubScroll")]
        static string HubScroll(float y)
        {
            int moved = 0;
            UIDocument[] docs = UnityEngine.Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.None);
            foreach (UIDocument doc in docs)
            {
                // Documents that have no root element are skipped.
                if (doc.rootVisualElement == null) continue;
                doc.rootVisualElement.Query<ScrollView>().ForEach(view =>
                {
                    // The horizontal offset is always reset to 0; only y is taken from the
                    // argument.
                    view.scrollOffset = new Vector2(0f, y);
                    moved++;
                });
                // These elements are found by name, and the helper in userData does the scrolling.
                doc.rootVisualElement.Query<VisualElement>("fensaro-scroll").ForEach(element =>
                {
                    // "fensaro-scroll" elements without a UiScroll in userData are skipped and not
                    // counted.
                    if (element.userData is UiScroll scroll)
                    {
                        scroll.ScrollTo(y);
                        moved++;
                    }
                });
            }
            return $"scrolled {moved} view(s)";
        }


        // ---- shared lookups ----

        /// <summary>The auto-fade block on the hub's Bubbles tab.</summary>
        static AutoFadePage HubFadePage()
        {
            // Null when the feature has no instance or is not running, which the callers report as
            // "no hub auto-fade block".
            BubblesFeature bubbles = BubblesFeature.Instance;
            return bubbles != null && bubbles.Running
                ? BubblesPageModel.Build(bubbles).AutoFade : null;
        }

        /// <summary>One fade-level rule on a built auto-fade block, by its title.</summary>
        static FadeRulePage FindFadeRule(AutoFadePage fade, string rule)
        {
            // The first rule whose title matches exactly is used; null when none does.
            foreach (FadeRulePage page in fade.Rules)
                if (page.Title == rule) return page;
            return null;
        }

        static BubbleKindPage HubKind(string kind)
        {
            BubblesFeature bubbles = BubblesFeature.Instance;
            if (bubbles == null || !bubbles.Running) return null;
            // A fresh page model is built for each lookup, and the first kind with exactly this
            // title is returned.
            foreach (BubbleKindPage page in BubblesPageModel.Build(bubbles).Kinds)
                if (page.Title == kind) return page;
            return null;
        }

        static BubbleRowPage FindHubRow(string kind, string row, out string problem)
        {
            // problem stays null when a row is found.
            problem = null;
            BubbleKindPage page = HubKind(kind);
            if (page == null)
            {
                problem = Reason("no hub page for '" + kind + "'");
                return null;
            }
            foreach (BubbleRowPage candidate in page.Rows)
                if (candidate.Label == row) return candidate;
            problem = Reason("no hub row '" + row + "' in '" + kind + "'");
            return null;
        }

        static Player FindPlayer(string who)
        {
            // "me", null and empty all mean the local player.
            if (string.IsNullOrEmpty(who) || who == "me") return Player.m_localPlayer;
            // Otherwise the first player with exactly this name is returned, so with duplicate
            // names the earlier one in GetAllPlayers wins.
            foreach (Player p in Player.GetAllPlayers())
                if (p.GetPlayerName() == who) return p;
            return null;
        }

        // who == "me" or empty is the local player.
        internal static MeshRenderer FindSphere(string who, string effect, out string problem)
        {
            problem = null;
            Player target = FindPlayer(who);
            if (target == null) { problem = Reason("no player '" + who + "'"); return null; }
            // SphereOf fills problem itself when it finds no sphere.
            return BubbleProbe.SphereOf(target, effect, out problem);
        }

        /// <summary>Logs the refusal reason at Verbose and returns it to the test as the hook
        /// result.</summary>
        internal static string Reason(string text)
        {
            // Every refusal is logged at Verbose here, so callers need not log it again.
            ModLog.Verbose($"BubbleTestHooks: {text}");
            return text;
        }

        // The replica fixture - the bubble prefab spawned for each status effect name.
        static readonly Dictionary<string, string> PrefabOf = new Dictionary<string, string>
        {
            ["Staff_shield"]       = BubbleRules.StaffShieldPrefab,
            ["Staff_FrostOrbs"]    = BubbleRules.FrostOrbsPrefab,
            ["GoblinShaman_shield"] = BubbleRules.GoblinShieldPrefab,
        };
    }
}
