using System.Collections.Generic;
using ComfortMagicBubbles.Features.Bubbles.Domain;
using ComfortMagicBubbles.Features.Bubbles.Infrastructure;
using ComfortMagicBubbles.Integrations.Unity;
using KydlCore.Common;
using UnityEngine;

namespace ComfortMagicBubbles.Integrations.Valheim
{
    /// <summary>
    /// Lives on a Staff shield / Frost orbs / Goblin shield bubble object. When asked to restyle, it reads the
    /// feature's current settings for the bubble's kind and for who is in it - the local player,
    /// another player or a pet - and writes them into the bubble's material: the look, the
    /// pattern, the lights on it, the swirling smoke, and the colour of the bubble itself. Every
    /// frame it follows the auto-fade. "Game" values stay the game's own; changed values win. The
    /// material is this bubble's own copy - it is not shared with the other bubbles - and the
    /// game's original values are kept, so a reset takes it straight back.
    /// </summary>
    internal sealed class StyledBubble : MonoBehaviour
    {
        /// <summary>
        /// Property IDs are looked up once and shared by every bubble, so no string lookup happens
        /// per frame.
        /// </summary>
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int TintId = Shader.PropertyToID("_TintColor");
        private static readonly int RefractionId = Shader.PropertyToID("_RefractionIntensity");
        private static readonly int MetallicId = Shader.PropertyToID("_Metallic");
        private static readonly int GlossinessId = Shader.PropertyToID("_Glossiness");

        private static readonly int PatternId = Shader.PropertyToID("_Pattern");
        private static readonly int OpacityId = Shader.PropertyToID("_Opacity");
        private static readonly int StrengthId = Shader.PropertyToID("_Strength");
        private static readonly int SpeedId = Shader.PropertyToID("_Speed");
        private static readonly int DensityId = Shader.PropertyToID("_Density");
        private static readonly int ReflectionId = Shader.PropertyToID("_Reflection");
        private static readonly int DistortionId = Shader.PropertyToID("_Distortion");
        private static readonly int GlassTintId = Shader.PropertyToID("_GlassTint");
        private static readonly int GlassGlowId = Shader.PropertyToID("_GlassGlow");

        private const string SphereName = "Sphere";
        private const string StatusKey = "bubble-auto-fade";
        /// <summary>
        /// The status line is written at most once per 5 seconds, shared across all bubbles through
        /// the one key.
        /// </summary>
        private const double StatusSeconds = 5;

        // The reflection percentage maps onto the shader's 0-0.5 scale.
        private const float PatternReflection = 0.5f;

        // The clear-glass layer's own tint and glow.
        private const float GlassTint = 0.05f;
        private const float GlassGlow = 0.4f;

        private BubbleKind _kind;
        private Character _wearer;
        /// <summary>
        /// This bubble's own material instance. The _game* fields below are read from it once,
        /// before anything is written.
        /// </summary>
        private Material _material;
        private Material _patternMaterial;
        /// <summary>
        /// Says whether the last Render drew the pattern material rather than the game material.
        /// Paint's check depends on it.
        /// </summary>
        private bool _patternShown;

        private Color _gameColor;      // original _Color
        private Color _gameTint;       // original _TintColor
        private float _gameRefraction; // original _RefractionIntensity
        private float _gameMetallic;   // original _Metallic
        private float _gameGlossiness; // original _Glossiness

        private BubbleLights _lights;
        private BubbleSmoke _smoke;

        private BubbleLook _look = BubbleLook.Game;
        private Color _colour = Color.white;
        private bool _recolour;
        private BubbleFade _fade = BubbleFade.None;
        /// <summary>
        /// Only kept for the status log. The fade itself steps from _fade.
        /// </summary>
        private BubbleFade _fadeTarget = BubbleFade.None;
        /// <summary>
        /// The last logged set of causes, so a change is logged once rather than every frame.
        /// </summary>
        private BubbleFadeCauses _causes;

        private MeshRenderer _sphere;

        internal BubbleKind Kind => _kind;
        internal Character Wearer => _wearer;

        /// <summary>The bubble's current auto-fade state.</summary>
        internal BubbleFade Fade => _fade;

        /// <summary>Every bubble currently registered.</summary>
        internal static HashSet<StyledBubble> LiveBubbles => Live;

        /// <summary>
        /// Returns false when the bubble has no "Sphere" MeshRenderer or no material could be read.
        /// In either case nothing has been written to it.
        /// </summary>
        internal bool Initialise(BubbleKind kind, Character wearer)
        {
            _kind = kind;
            _wearer = wearer;

            var visual = transform.Find(SphereName);
            var meshRenderer = visual != null ? visual.GetComponent<MeshRenderer>() : null;
            if (meshRenderer == null)
            {
                ModLog.Warn(
                    $"StyledBubble: '{name}' has no '{SphereName}' MeshRenderer - the game changed the bubble prefab? The bubble is left as the game made it.");
                return false;
            }

            ReadGameValues(meshRenderer);
            return _material != null;
        }

        internal bool Apply()
        {
            // The wearer check uses Unity's null test, so a wearer that has been destroyed counts
            // as gone.
            var ready = _material != null && _wearer != null;
            if (!ready)
            {
                ModLog.Verbose(
                    $"StyledBubble: '{name}' ({_kind}) not restyled - material {(_material != null ? "ok" : "gone")}, wearer {(_wearer != null ? "ok" : "gone")}");
            }

            // Paint runs only when ready. Its result says whether the opacity actually landed.
            return ready && Paint();
        }

        /// <summary>Restyle every bubble that is on screen - after the settings for them changed.</summary>
        /// <remarks>
        /// Iterates a copy, because a bubble can be destroyed - its buff runs out - between noticing
        /// the change and getting around to it.
        /// </remarks>
        internal static void RestyleAll()
        {
            foreach (var bubble in new List<StyledBubble>(Live))
            {
                // A bubble destroyed since the copy was taken compares equal to null under Unity's
                // rules, and it is skipped.
                if (bubble != null)
                {
                    bubble.Apply();
                }
            }
        }

        // --- Reading the game's own look --------------------------------------

        private void ReadGameValues(MeshRenderer meshRenderer)
        {
            _sphere = meshRenderer;
            // Reading .material makes this renderer its own instance. OnDestroy must destroy it,
            // because Unity does not free it with the object.
            _material = meshRenderer.material; // an own copy of the shared material, never edited in place

            // A property the shader lacks gets a neutral default. Write and Render also skip such
            // properties, so the default is never written back.
            _gameColor = _material.HasProperty(ColorId) ? _material.GetColor(ColorId) : Color.white;
            _gameTint = _material.HasProperty(TintId) ? _material.GetColor(TintId) : Color.white;
            _gameRefraction = _material.HasProperty(RefractionId) ? _material.GetFloat(RefractionId) : 0f;
            _gameMetallic = _material.HasProperty(MetallicId) ? _material.GetFloat(MetallicId) : 0f;
            _gameGlossiness = _material.HasProperty(GlossinessId) ? _material.GetFloat(GlossinessId) : 0f;

            _lights = new BubbleLights(gameObject);
            _smoke = new BubbleSmoke(gameObject);

            ModLog.Verbose(
                $"StyledBubble: '{name}' ({_kind}) material '{_material.name}' shader '{_material.shader.name}', game colour {_gameColor}, tint {_gameTint}, " +
                $"refraction {_gameRefraction}, metallic {_gameMetallic}, glossiness {_gameGlossiness}, " +
                $"{_lights.Count} light(s), {_smoke.Count} particle system(s)");
        }

        // --- Keeping the look in line with the settings -----------------------

        /// <summary>Write the feature's current bubble look, colour and auto-fade into this bubble.</summary>
        /// <remarks>
        /// The colour and look are needed only when the settings change; the auto-fade is followed
        /// every frame as well, because what the wearer is standing near changes with them, not
        /// with the settings.
        /// </remarks>
        private bool Paint()
        {
            var feature = BubblesFeature.Instance;
            var shown = feature != null && feature.Running;

            var choice = shown
                ? feature.Choose(_kind, Target(out var playerName), playerName)
                : BubbleColorChoice.GameDefault;

            _look = shown ? feature.LookOf(_kind) : BubbleLook.Game;
            _recolour = shown && !choice.UseGameColor;
            // Byte channels go to Unity's 0-1 range. Example: 128 / 255 is about 0.502.
            _colour = _recolour
                ? new Color(choice.Color.R / (float)BubbleRgb.Max, choice.Color.G / (float)BubbleRgb.Max, choice.Color.B / (float)BubbleRgb.Max)
                : Color.white;

            // The auto-fade does not run without the feature - an off feature leaves every bubble
            // exactly as the game made it, solid and visible.
            if (!shown)
            {
                // The fade is reset here as well, so a feature started again later begins from
                // solid rather than from the last fade.
                _fade = BubbleFade.None;
                _fadeTarget = BubbleFade.None;
            }

            var applied = Render();

            ModLog.Verbose(
                $"StyledBubble: '{name}' ({_kind}) opacity {_look.OpacityPercent}%, distortion-free {_look.DistortionFree}, reflection {_look.ReflectionPercent}%, pattern {_look.Pattern.Pattern} (shown {_patternShown}), colour {(_recolour ? choice.Color.ToHex() : "game")}, " +
                $"auto-fade {_fade}, {_lights.Count} light(s) and {_smoke.Count} particle system(s) follow");
            // Only half the state is written in any one pass - a pattern is drawn by its own
            // material, the game look by the sphere's - so the pass is checked against whichever
            // state it wrote.
            if (_patternShown)
            {
                return Mathf.Approximately(_patternMaterial.GetFloat(OpacityId), PatternOpacity(applied));
            }

            // A material without _Color has nothing to check, so the pass counts as applied.
            return !_material.HasProperty(ColorId) ||
                   Mathf.Approximately(_material.GetColor(ColorId).a, applied.ScaleAlpha(_gameColor.a));
        }

        /// <summary>
        /// Draw the current look onto the sphere - the game's own surface, or a pattern - and the
        /// lights and smoke around it. An invisible pattern switches the sphere off.
        /// </summary>
        private BubbleLook Render()
        {
            // The fade is layered on the configured look. The look itself in _look stays unfaded,
            // so every frame starts again from the settings.
            var shown = _look.WithFade(_fade);

            var invisible = shown.Pattern.IsInvisible;
            if (invisible)
            {
                // An invisible pattern both switches off the renderer and zeroes the look. The
                // lights and smoke then disappear with it.
                shown = shown.Hidden();
            }

            if (_sphere != null)
            {
                _sphere.enabled = !invisible;
            }

            // Pattern mode needs a non-game pattern or clear glass, a loaded shader and a sphere.
            // If any of these is missing, the game's own material is drawn instead.
            _patternShown = (!shown.Pattern.IsGame || shown.UsesClearGlass) && !invisible &&
                            PatternShader.Available && _sphere != null;

            // Lights and smoke follow the look. Under a pattern with no colour change of its own
            // they take the pattern's colour.
            var lightsRecolour = _recolour;
            var lightsColour = _colour;
            if (_patternShown)
            {
                WritePattern(shown);
                // Clear glass counts as a game pattern, so it never lends its colour to the
                // lights.
                if (!_recolour && !shown.Pattern.IsGame)
                {
                    var own = BubblePatterns.Info(shown.Pattern.Pattern).Colour;
                    lightsRecolour = true;
                    lightsColour = new Color(own.R / (float)BubbleRgb.Max, own.G / (float)BubbleRgb.Max, own.B / (float)BubbleRgb.Max);
                }
            }
            else
            {
                // The sphere is switched back to its own material copy. This undoes a pattern that
                // was shown on an earlier pass.
                ShowMaterial(_material);
                Write(ColorId, _gameColor, shown);
                Write(TintId, _gameTint, shown);

                if (_material.HasProperty(RefractionId))
                {
                    _material.SetFloat(RefractionId, shown.DistortionFree ? 0f : _gameRefraction);
                }

                if (_material.HasProperty(MetallicId))
                {
                    // Metallic and glossiness are written back on every game-look pass. They
                    // always end at the values read at start.
                    _material.SetFloat(MetallicId, _gameMetallic);
                }

                if (_material.HasProperty(GlossinessId))
                {
                    _material.SetFloat(GlossinessId, _gameGlossiness);
                }
            }

            _lights.Apply(lightsRecolour, lightsColour, shown);
            _smoke.Apply(lightsRecolour, lightsColour, shown);
            return shown;
        }

        // --- Patterns ----------------------------------------------------------

        /// <summary>Draw the pattern look with the feature's pattern shader on the sphere.</summary>
        /// <remarks>
        /// When the colour is not being changed, clear glass renders in the game's own colour and
        /// any other pattern in its own colour.
        /// </remarks>
        private void WritePattern(BubbleLook shown)
        {
            if (_patternMaterial == null)
            {
                // The pattern material is made once per bubble, on first use, and kept. OnDestroy
                // destroys it.
                _patternMaterial = new Material(PatternShader.Shader)
                {
                    name = $"CMB pattern {name}",
                };
            }

            var pattern = shown.Pattern;
            var info = BubblePatterns.Info(pattern.Pattern);
            var clearGlass = shown.UsesClearGlass;

            var gameHue = clearGlass
                ? new Color(_gameColor.r, _gameColor.g, _gameColor.b)
                : new Color(info.Colour.R / (float)BubbleRgb.Max, info.Colour.G / (float)BubbleRgb.Max, info.Colour.B / (float)BubbleRgb.Max);
            var patternColour = _recolour ? _colour : gameHue;

            // Clear glass always uses the glass shader pattern, whatever info.ShaderId holds.
            _patternMaterial.SetFloat(PatternId, clearGlass ? BubblePatterns.GlassShaderId : info.ShaderId);
            _patternMaterial.SetColor(ColorId, patternColour);
            _patternMaterial.SetFloat(OpacityId, PatternOpacity(shown));
            _patternMaterial.SetFloat(StrengthId, pattern.StrengthPercent / (float)BubblePatternSettings.Authored);
            _patternMaterial.SetFloat(SpeedId, pattern.SpeedPercent / (float)BubblePatternSettings.Authored);
            // The percentage scales the pattern's own density. Example: density 2 at 150% gives 3.
            _patternMaterial.SetFloat(DensityId, info.Density * pattern.DensityPercent / BubblePatternSettings.Authored);
            _patternMaterial.SetFloat(ReflectionId, PatternReflection * shown.ReflectionPercent / BubbleLook.MaxReflection);
            _patternMaterial.SetFloat(DistortionId, shown.DistortionFree ? 0f : _gameRefraction);
            _patternMaterial.SetFloat(GlassTintId, GlassTint);
            _patternMaterial.SetFloat(GlassGlowId, GlassGlow);

            ShowMaterial(_patternMaterial);
        }

        /// <summary>
        /// The pattern's own opacity: under clear glass scaled with the game's _Color alpha, so a
        /// changed opacity keeps the game's own transparency ratio; otherwise scaled from full.
        /// </summary>
        private float PatternOpacity(BubbleLook shown) =>
            shown.ScaleAlpha(shown.UsesClearGlass ? _gameColor.a : 1f);

        private void ShowMaterial(Material material)
        {
            // The material is assigned only when it differs, so a pass that keeps the same mode
            // does not reassign it.
            if (_sphere != null && _sphere.sharedMaterial != material)
            {
                _sphere.sharedMaterial = material;
            }
        }

        // --- The choice -------------------------------------------------------

        /// <summary>Who this bubble is being shown around, and the feature's name for them.</summary>
        private BubbleTarget Target(out string playerName)
        {
            // A tamed creature is not a Player, so playerName stays null for pets.
            var player = _wearer as Player;
            playerName = player != null ? player.GetPlayerName() : null;

            // _wearer is non-null here, because Apply only calls Paint once the wearer check has
            // passed.
            return BubbleRules.Classify(
                player != null,
                player != null && player == Player.m_localPlayer,
                _wearer.IsTamed());
        }

        private void Write(int propertyId, Color gameValue, BubbleLook shown)
        {
            if (!_material.HasProperty(propertyId))
            {
                return;
            }

            var colour = _recolour ? _colour : gameValue;
            // Alpha always comes from the game's own value, even when recolouring. That keeps the
            // game's transparency ratio.
            colour.a = shown.ScaleAlpha(gameValue.a);

            _material.SetColor(propertyId, colour);
        }

        // --- Following the bubble's own state ---------------------------------

        private void Update()
        {
            var feature = BubblesFeature.Instance;
            // Without a running feature, the bubble is left as the last Paint wrote it. Paint
            // resets the fade when the feature is off.
            if (_material == null || _wearer == null || feature == null || !feature.Running)
            {
                return;
            }

            var settings = feature.FadeSettings;
            var facts = BubbleSituation.FactsFor(_wearer, settings);
            MeasureCamera(ref facts);

            var target = BubbleFadeRules.Target(settings, facts);
            var causes = BubbleFadeRules.Causes(settings, facts);

            // The camera, the wearer and the threshold decide this bubble's state, so a change to
            // any of them is logged here rather than in the rules, which have no memory: without
            // it, a report would show a change in opacity with nothing to connect it to.
            if (causes != _causes)
            {
                ModLog.State(
                    $"auto-fade rules of '{name}' ({_kind}) on {_wearer.name}",
                    _causes.ToString(), causes.ToString(),
                    $"target {target}, camera {facts.CameraDistanceMetres:0.0} m from the centre, radius {facts.BubbleRadiusMetres:0.0} m; {BubbleSituation.Describe()}");
                _causes = causes;
            }

            _fadeTarget = target;

            // The fade moves toward the target over BlendSeconds rather than jumping.
            var next = BubbleFadeRules.Step(_fade, target, Time.deltaTime, settings.BlendSeconds);
            // Render runs only when the fade state changes, so a steady bubble writes nothing to
            // its material each frame.
            if (!next.Equals(_fade))
            {
                _fade = next;
                Render();
            }

            // IsDue is checked first, so the status string is built only when it will actually be
            // written.
            if (ModLog.IsDue(StatusKey, StatusSeconds))
            {
                ModLog.Every(StatusKey, StatusSeconds,
                    $"StyledBubble: {Live.Count} bubble(s) on screen; '{name}' ({_kind}) on {_wearer.name}: auto-fade {_fade} (target {_fadeTarget}); {BubbleSituation.Describe()}");
            }
        }

        /// <summary>How close the camera is to the bubble, from its own geometry.</summary>
        private void MeasureCamera(ref BubbleFadeFacts facts)
        {
            var camera = Camera.main;
            // Without a sphere or a camera, the facts keep whatever FactsFor gave them.
            if (_sphere == null || camera == null)
            {
                return;
            }

            var bounds = _sphere.bounds;
            // The bounds are in world space, so the radius includes the bubble's scale. The x
            // extent is taken as the radius.
            facts.BubbleRadiusMetres = bounds.extents.x;
            facts.CameraDistanceMetres = Vector3.Distance(camera.transform.position, bounds.center);
        }

        private void OnEnable()
        {
            // Only enabled bubbles are in Live, so a disabled bubble is skipped by RestyleAll.
            // Being a HashSet, adding twice is harmless.
            Live.Add(this);
        }

        private void OnDisable()
        {
            Live.Remove(this);
        }

        private void OnDestroy()
        {
            if (_material != null)
            {
                ModLog.Verbose($"StyledBubble: '{name}' ({_kind}) is gone - its material copy '{_material.name}' is destroyed");
                Destroy(_material); // never touches the game's own material
            }

            if (_patternMaterial != null)
            {
                Destroy(_patternMaterial);
            }
        }

        private static readonly HashSet<StyledBubble> Live = new HashSet<StyledBubble>();
    }
}
