// Stand-in for the Unity engine (UnityEngine): rigid bodies and layer names.
namespace UnityEngine
{
    /// <summary>A body without a physics step: its position is its transform's.</summary>
    public class Rigidbody : Component
    {
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Vector3 linearVelocity { get; set; }
        public bool isKinematic { get; set; }
    }

    public struct LayerMask
    {
        private static readonly string[] Names = NewNames();

        private static string[] NewNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        /// <summary>The layer's name; "" when unnamed or out of range.</summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] ?? "" : "";

        /// <summary>Stand-in only: names a layer as a project's settings would (null or "" unnames it).</summary>
        public static void SetLayerName(int layer, string layerName) => Names[layer] = layerName;
    }
}
