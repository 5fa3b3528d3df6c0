// Stand-in for the maker's core library (KydlCore.Ui): a model shown by its own camera on a layer of its own, parked away from the world.
using System;
using UnityEngine;

namespace KydlCore.Ui;

public sealed class ViewerSettings
{
    /// <summary>What the rig asks makeModel for.</summary>
    public string Model = "";
    public float Distance = 3f;
    public float Height = 1f;
    public float FieldOfView = 30f;
}

public interface IModelScene : IDisposable
{
    GameObject Model { get; }
    Camera Camera { get; }
    int Layer { get; }
}

public sealed class ModelViewerRig : IModelScene
{
    /// <summary>Where rigs stand: far below the world, out of the game's sight.</summary>
    public static readonly Vector3 Park = new Vector3(0f, -1000f, 0f);
    private readonly GameObject _root;

    /// <summary>Builds the rig object at Park, its camera (drawing only the layer) and the model, all on the layer;
    /// track ties the rig to the UI, log gets one line.</summary>
    public ModelViewerRig(Func<string, GameObject> makeModel, int layer, ViewerSettings settings, Action<UnityEngine.Object> track,
        Action<string> log, string name)
    {
        settings = settings ?? new ViewerSettings();
        Layer = layer;
        _root = new GameObject(name) { layer = layer };
        _root.transform.position = Park;
        var eye = new GameObject(name + "_Camera") { layer = layer };
        eye.transform.SetParent(_root.transform, false);
        eye.transform.localPosition = new Vector3(0f, settings.Height, -settings.Distance);
        Camera = eye.AddComponent<Camera>();
        Camera.cullingMask = 1 << layer;
        Camera.fieldOfView = settings.FieldOfView;
        Model = makeModel?.Invoke(settings.Model);
        if (Model != null)
        {
            Model.transform.SetParent(_root.transform, false);
            Model.transform.localPosition = Vector3.zero;
            OnLayer(Model.transform, layer);
        }
        track?.Invoke(_root);
        log?.Invoke($"ModelViewerRig '{name}': layer {layer}, model {(Model != null ? Model.name : "none")}, camera {settings.Distance:0.##} m off");
    }

    public GameObject Model { get; }
    public Camera Camera { get; }
    public int Layer { get; }

    public void Dispose()
    {
        if (_root != null) UnityEngine.Object.Destroy(_root);
    }

    private static void OnLayer(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        for (int i = 0; i < t.childCount; i++) OnLayer(t.GetChild(i), layer);
    }
}
