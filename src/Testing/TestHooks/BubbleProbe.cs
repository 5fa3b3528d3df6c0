using System;
using ComfortMagicBubbles.Features.Bubbles.Domain;
using ComfortMagicBubbles.Integrations.Valheim;
using HarmonyLib;
using UnityEngine;

namespace ComfortMagicBubbles.Testing.TestHooks
{
    /// <summary>
    /// Reads what a bubble shows: finds the sphere of the bubble a status effect gave a character and
    /// describes its colour, its lights and its smoke.
    /// </summary>
    internal static class BubbleProbe
    {
        private static readonly AccessTools.FieldRef<StatusEffect, GameObject[]> Instances =
            AccessTools.FieldRefAccess<StatusEffect, GameObject[]>("m_startEffectInstances");

        /// <summary>The "Sphere" renderer of the bubble the effect gave the character, or null and why not.</summary>
        internal static MeshRenderer SphereOf(Character character, string effect, out string whyNot)
        {
            whyNot = null;
            StatusEffect on = character.GetSEMan().GetStatusEffect(effect.GetStableHashCode());
            if (on == null)
            {
                whyNot = BubbleTestHooks.Reason("'" + effect + "' is not on " + character.name);
                return null;
            }
            foreach (GameObject instance in Instances(on) ?? new GameObject[0])
            {
                if (instance == null || !BubbleRules.TryGetKind(instance.name, out _)) continue;
                Transform sphere = instance.transform.Find("Sphere");
                MeshRenderer renderer = sphere != null ? sphere.GetComponent<MeshRenderer>() : null;
                if (renderer != null) return renderer;
            }
            whyNot = BubbleTestHooks.Reason("'" + effect + "' on " + character.name + " shows no bubble sphere");
            return null;
        }

        /// <summary>The sphere's colour, alpha in percent and whether it is drawn.</summary>
        internal static string Look(MeshRenderer sphere)
        {
            Material mat = sphere.sharedMaterial;
            Color c = mat.HasProperty("_Color") ? mat.GetColor("_Color") : Color.white;
            float alpha = mat.HasProperty("_Opacity") ? mat.GetFloat("_Opacity") : c.a;
            return $"colour {Hex(c)} alpha {Mathf.RoundToInt(alpha * 100)} drawn {sphere.enabled}";
        }

        /// <summary>Each light of the bubble: colour and brightness.</summary>
        internal static string LightOf(MeshRenderer sphere)
        {
            Light[] lights = Bubble(sphere).GetComponentsInChildren<Light>(true);
            string[] parts = new string[lights.Length];
            for (int i = 0; i < lights.Length; i++)
            {
                parts[i] = FormattableString.Invariant($"{Hex(lights[i].color)} x{BubbleLights.BaseIntensity(lights[i]):0.00}");
            }
            return lights.Length > 0 ? string.Join("; ", parts) : "no light";
        }

        /// <summary>Each smoke particle system of the bubble: start colour and alpha in percent.</summary>
        internal static string SmokeOf(MeshRenderer sphere)
        {
            ParticleSystem[] systems = Bubble(sphere).GetComponentsInChildren<ParticleSystem>(true);
            string[] parts = new string[systems.Length];
            for (int i = 0; i < systems.Length; i++)
            {
                Color c = BubbleSmoke.StartColour(systems[i]);
                parts[i] = $"{Hex(c)} alpha {Mathf.RoundToInt(c.a * 100)}";
            }
            return systems.Length > 0 ? string.Join("; ", parts) : "no smoke";
        }

        private static GameObject Bubble(MeshRenderer sphere) =>
            sphere.transform.parent != null ? sphere.transform.parent.gameObject : sphere.gameObject;

        private static string Hex(Color c) =>
            $"#{Mathf.RoundToInt(c.r * BubbleRgb.Max):X2}{Mathf.RoundToInt(c.g * BubbleRgb.Max):X2}{Mathf.RoundToInt(c.b * BubbleRgb.Max):X2}";
    }
}
