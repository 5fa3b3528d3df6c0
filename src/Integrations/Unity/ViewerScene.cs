using ComfortMagicBubbles.Ui;
using KydlCore.Common;
using KydlCore.Ui;
using UnityEngine;

namespace ComfortMagicBubbles.Integrations.Unity
{
    /// <summary>
    /// Where the bubble model is shown: a free layer only the viewer's camera draws, set up with
    /// the shared ModelViewerRig.
    /// </summary>
    internal static class ViewerScene
    {
        // Unnamed layers are searched from the top down; the game names the lower ones.
        private const int FirstLayer = 31;
        /// <summary>
        /// The search runs from 31 down to 24, both ends inclusive.
        /// </summary>
        private const int LastLayer = 24;

        internal static IModelScene Make(System.Func<string, GameObject> makeModel, ViewerSettings settings)
        {
            var layer = PickLayer();

            // Logged so a report shows whether the main camera draws the chosen layer.
            var camera = Camera.main;
            // Checks the layer's bit in the mask. Example: layer 30 tests 1 << 30.
            var seesTheLayer = camera != null && (camera.cullingMask & (1 << layer)) != 0;
            ModLog.Verbose($"ViewerScene: layer {layer} ('{LayerMask.LayerToName(layer)}'), main camera " +
                           (camera != null
                               ? $"'{camera.name}' far clip {camera.farClipPlane:0} m, sees the layer {seesTheLayer}, rendering path {camera.actualRenderingPath}"
                               : "none") +
                           $" (the rig stands {Vector3.Distance(camera != null ? camera.transform.position : Vector3.zero, ModelViewerRig.Park):0} m away)");

            return new ModelViewerRig(makeModel, layer, settings, UiKit.Track, s => ModLog.Verbose(s),
                "ComfortMagicBubbles_ViewerRig");
        }

        private static int PickLayer()
        {
            for (var layer = FirstLayer; layer >= LastLayer; layer--)
            {
                // The first unnamed layer wins, so the highest free layer is used.
                if (string.IsNullOrEmpty(LayerMask.LayerToName(layer))) return layer;
            }

            ModLog.Warn($"ViewerScene: layers {LastLayer}..{FirstLayer} all have names in the game - using {FirstLayer} ('{LayerMask.LayerToName(FirstLayer)}'); the view may show other objects");
            // When every layer in the range has a name, 31 is shared with whatever the game puts
            // there.
            return FirstLayer;
        }
    }
}
