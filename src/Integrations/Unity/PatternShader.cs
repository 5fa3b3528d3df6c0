using ComfortMagicBubbles.Bootstrap;
using KydlCore.Common;
using UnityEngine;

namespace ComfortMagicBubbles.Integrations.Unity
{
    /// <summary>
    /// The feature's own shader, loaded from the embedded AssetBundle.
    /// </summary>
    /// <remarks>
    /// Loaded lazily, on first use - the mod as a whole loads without a working shader. A missing
    /// or unsupported shader degrades to the game's own bubble look, never to an error.
    /// </remarks>
    internal static class PatternShader
    {
        /// <summary>
        /// Matched against Shader.name, the name the shader declares, not the asset's file name.
        /// </summary>
        private const string ShaderName = "ComfortMagicBubbles/Pattern";

        private static Shader _shader;
        private static bool _tried;

        /// <summary>The pattern shader, or null when it is not available.</summary>
        internal static Shader Shader
        {
            get
            {
                // Load runs on first access. Available reads Shader too, so it can be the thing
                // that triggers the load.
                if (!_tried)
                {
                    Load();
                }

                return _shader;
            }
        }

        internal static bool Available => Shader != null;

        private static void Load()
        {
            var bundle = Plugin.Bundle;
            if (bundle == null)
            {
                ModLog.Warn("PatternShader: the plugin has no AssetBundle (not embedded in the DLL, or Unity could not read it) - patterns are unavailable, bubbles keep the game's look.");
                return;
            }

            // Looked up through LoadAllAssets by the shader's own name rather than by asset name.
            _tried = true;
            // If several shaders share the name, the last one found wins.
            foreach (var shader in bundle.LoadAllAssets<Shader>())
            {
                if (shader != null && shader.name == ShaderName)
                {
                    _shader = shader;
                }
            }

            // A shader that loaded but cannot run on this GPU is dropped. Callers then fall back
            // to the game look exactly as if it were missing.
            if (_shader != null && !_shader.isSupported)
            {
                ModLog.Warn($"PatternShader: '{ShaderName}' is not supported by this graphics card - patterns are unavailable.");
                _shader = null;
            }

            ModLog.State("pattern shader", "not loaded", _shader != null ? "loaded" : "unavailable",
                $"bundle assets {bundle.GetAllAssetNames().Length}, shader '{ShaderName}'");
        }
    }
}
