// Stand-in for the Unity engine (UnityEngine): lights and cameras.
namespace UnityEngine
{
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredShading = 3 }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera, on an active object, whose GameObject is tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                {
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        /// <summary>Layers drawn, one bit per layer; all by default.</summary>
        public int cullingMask { get; set; } = -1;
        public float farClipPlane { get; set; } = 1000f;
        public float fieldOfView { get; set; } = 60f;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

        /// <summary>The path in use: the camera's own, or the project's (Forward) when it uses the player settings.</summary>
        public RenderingPath actualRenderingPath => renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath;
    }
}
