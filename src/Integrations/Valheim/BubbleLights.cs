using ComfortMagicBubbles.Features.Bubbles.Domain;
using HarmonyLib;
using KydlCore.Common;
using UnityEngine;

namespace ComfortMagicBubbles.Integrations.Valheim;

/// <summary>
/// Everything recolouring and dimming needs from one bubble's lights, with the game's own values
/// captured first - colour and brightness; a light driven by a LightFlicker gets its brightness
/// through the flicker's base value.
/// </summary>
internal sealed class BubbleLights
{
    /// <summary>
    /// Harmony field ref to LightFlicker's private base brightness. A flickering light is read and
    /// written here instead of through Light.intensity.
    /// </summary>
    private static readonly AccessTools.FieldRef<LightFlicker, float> FlickerBase =
        AccessTools.FieldRefAccess<LightFlicker, float>("m_baseIntensity");

    private readonly Light[] _lights;
    private readonly LightFlicker[] _flickers;
    private readonly Color[] _gameColors;
    private readonly float[] _gameIntensities;

    internal BubbleLights(GameObject bubble)
    {
        // Inactive child lights are included, so lights switched on later are styled too.
        _lights = bubble.GetComponentsInChildren<Light>(true);
        _flickers = new LightFlicker[_lights.Length];
        _gameColors = new Color[_lights.Length];
        _gameIntensities = new float[_lights.Length];
        for (int i = 0; i < _lights.Length; ++i)
        {
            _flickers[i] = _lights[i].GetComponent<LightFlicker>();
            // The game colour and brightness are captured once, here. Apply always starts from
            // them, so repeated Applies never compound. For example, a look that halves brightness
            // turns 2 into 1 on every call, not 1 and then 0.5.
            _gameColors[i] = _lights[i].color;
            _gameIntensities[i] = BaseIntensity(_lights[i]);
            ModLog.Verbose("BubbleLights: '" + bubble.name + "' light '" + _lights[i].name + "': game colour "
                           + _gameColors[i] + ", game brightness " + _gameIntensities[i].ToString("0.##")
                           + ", flicker " + (_flickers[i] != null ? "yes (brightness goes through its base value)" : "no"));
        }
    }

    internal int Count => _lights.Length;

    /// <summary>A bubble's light brightness, flicker or not: the brightness it would hold undimmed; 0 without a light.</summary>
    internal static float BaseIntensity(Light light)
    {
        LightFlicker flicker = light != null ? light.GetComponent<LightFlicker>() : null;
        return flicker != null ? FlickerBase(flicker) : light != null ? light.intensity : 0f;
    }

    /// <summary>Recolours and dims every light; returns how many were touched.</summary>
    internal int Apply(bool recolour, Color colour, BubbleLook look)
    {
        int touched = 0;
        for (int i = 0; i < _lights.Length; ++i)
        {
            // Lights destroyed since capture are skipped and not counted.
            if (_lights[i] != null)
            {
                // Without recolour the captured game colour is put back.
                _lights[i].color = recolour ? colour : _gameColors[i];
                SetBrightness(i, look.ScaleIntensity(_gameIntensities[i]));
                ++touched;
            }
        }

        return touched;
    }

    private void SetBrightness(int index, float brightness)
    {
        if (_flickers[index] != null)
        {
            FlickerBase(_flickers[index]) = brightness;
        }
        else
        {
            _lights[index].intensity = brightness;
        }
    }
}
