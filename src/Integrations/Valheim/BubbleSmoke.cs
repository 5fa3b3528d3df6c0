using ComfortMagicBubbles.Features.Bubbles.Domain;
using KydlCore.Common;
using UnityEngine;

namespace ComfortMagicBubbles.Integrations.Valheim;

/// <summary>
/// Everything recolouring and dimming needs from one bubble's smoke particles, with the game's own
/// start colour captured first (sampled at the middle of its range).
/// </summary>
internal sealed class BubbleSmoke
{
    /// <summary>
    /// Position in the gradient or range at which the start colour is sampled.
    /// </summary>
    private const float MiddleOfRange = 0.5f;

    private readonly ParticleSystem[] _systems;
    private readonly ParticleSystem.MinMaxGradient[] _gameColors;

    internal BubbleSmoke(GameObject bubble)
    {
        // Inactive particle systems are included, so smoke switched on later is styled too.
        _systems = bubble.GetComponentsInChildren<ParticleSystem>(true);
        _gameColors = new ParticleSystem.MinMaxGradient[_systems.Length];
        for (int i = 0; i < _systems.Length; ++i)
        {
            // The game start colour is captured once, so Apply always tints from it and never
            // compounds.
            _gameColors[i] = _systems[i].main.startColor;
            ModLog.Verbose("BubbleSmoke: '" + bubble.name + "' particles '" + _systems[i].name
                           + "': game start colour " + StartColour(_systems[i]) + " (mode " + _gameColors[i].mode + "), "
                           + "active " + _systems[i].gameObject.activeInHierarchy);
        }
    }

    internal int Count => _systems.Length;

    /// <summary>The colour a particle system starts new particles with, sampled at the middle of its range.</summary>
    internal static Color StartColour(ParticleSystem system) => system.main.startColor.Evaluate(MiddleOfRange);

    /// <summary>Recolours and dims every particle system; returns how many were touched.</summary>
    internal int Apply(bool recolour, Color colour, BubbleLook look)
    {
        int touched = 0;
        for (int i = 0; i < _systems.Length; ++i)
        {
            if (_systems[i] != null)
            {
                // MainModule is a handle, so assigning startColor through this copy changes the
                // system itself.
                ParticleSystem.MainModule main = _systems[i].main;
                main.startColor = Tinted(_gameColors[i], recolour, colour, look);
                ++touched;
            }
        }

        return touched;
    }

    private static ParticleSystem.MinMaxGradient Tinted(ParticleSystem.MinMaxGradient game, bool recolour,
        Color colour, BubbleLook look)
    {
        Color gameColour = game.Evaluate(MiddleOfRange);
        Color tinted = recolour ? colour : gameColour;
        // Alpha always comes from the game colour's alpha, even when recoloured, so the chosen
        // colour's own alpha is not used.
        tinted.a = look.ScaleAlpha(gameColour.a);
        // With no recolour and game opacity, the original gradient comes back intact, mode and
        // all. Otherwise it is collapsed to a single colour.
        return recolour || !look.IsGameOpacity
            ? new ParticleSystem.MinMaxGradient(tinted)
            : game;
    }
}
