// Stand-in for the maker's core library (KydlCore): clock, feature contract and feature host.
using System.Collections.Generic;
using KydlCore.Common;

namespace KydlCore.Core;

/// <summary>A source of time in seconds.</summary>
public interface IClock
{
    float Now { get; }
}

/// <summary>A part of a mod that can be switched on and off at run time.</summary>
public interface IFeature
{
    string Id { get; }
    bool IsEnabled();
    bool Start();
    bool Stop();
}

/// <summary>Starts the enabled features and stops the disabled ones; each change is logged as a state.</summary>
public sealed class FeatureHost
{
    readonly List<IFeature> _features = new List<IFeature>();
    readonly HashSet<IFeature> _running = new HashSet<IFeature>();
    // Features whose Start returned false; Sync retries them only after they were disabled once.
    readonly HashSet<IFeature> _failed = new HashSet<IFeature>();

    public IReadOnlyList<IFeature> Features => _features;

    public void Add(IFeature feature)
    {
        if (!_features.Contains(feature)) _features.Add(feature);
    }

    public void StartEnabled()
    {
        foreach (IFeature f in _features)
            if (!_running.Contains(f) && f.IsEnabled()) Start(f);
    }

    /// <summary>Call every frame: starts enabled features not running, stops running ones no longer enabled.</summary>
    public void Sync()
    {
        foreach (IFeature f in _features)
        {
            bool on = f.IsEnabled();
            if (!on) _failed.Remove(f);
            if (on && !_running.Contains(f) && !_failed.Contains(f)) Start(f);
            else if (!on && _running.Contains(f)) Stop(f, "no longer enabled");
        }
    }

    public void StopAll()
    {
        for (int i = _features.Count - 1; i >= 0; i--)
            if (_running.Contains(_features[i])) Stop(_features[i], "stop all");
        _failed.Clear();
    }

    public bool IsRunning(string id)
    {
        foreach (IFeature f in _running)
            if (f.Id == id) return true;
        return false;
    }

    void Start(IFeature f)
    {
        bool ok = f.Start();
        if (ok) { _running.Add(f); _failed.Remove(f); }
        else _failed.Add(f);
        ModLog.State("feature " + f.Id, "stopped", ok ? "running" : "failed", ok ? "enabled" : "Start returned false");
    }

    void Stop(IFeature f, string why)
    {
        bool ok = f.Stop();
        _running.Remove(f);
        ModLog.State("feature " + f.Id, "running", "stopped", why + (ok ? "" : ", Stop returned false"));
    }
}
