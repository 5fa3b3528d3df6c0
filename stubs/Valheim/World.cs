// Stand-in for the game (Valheim): the network scene and views, day and night, the ground, lights and world objects.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The networked prefabs and the objects made from them.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance { get; internal set; }

    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p != null && p.name == name);

    /// <summary>Destroys a networked object; only its owner may.</summary>
    public void Destroy(GameObject go)
    {
        ZNetView view = go != null ? go.GetComponent<ZNetView>() : null;
        if (view != null && !view.IsOwner())
        {
            Debug.LogWarning("ZNetScene: not the owner of '" + go.name + "', not destroyed");
            return;
        }

        Object.Destroy(go);
    }

    /// <summary>Makes the object another peer created (owned by that peer); null for an unknown prefab.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject CreateObject(string prefabName, Vector3 position, Quaternion rotation)
    {
        GameObject prefab = GetPrefab(prefabName);
        if (prefab == null)
        {
            return null;
        }

        GameObject go = Object.Instantiate(prefab, position, rotation);
        foreach (ZNetView view in go.GetComponentsInChildren<ZNetView>(true))
        {
            view.m_owner = false;
        }

        return go;
    }
}

/// <summary>A networked object's link to the network: valid while it lives in the world.</summary>
public class ZNetView : MonoBehaviour
{
    internal bool m_owner = true;
    private bool m_valid;

    private void Awake()
    {
        m_valid = true;
    }

    private void OnDestroy()
    {
        m_valid = false;
    }

    public bool IsValid() => m_valid;

    public bool IsOwner() => m_owner;

    public void ClaimOwnership()
    {
        m_owner = true;
    }
}

/// <summary>The time of day: 0 midnight, 0.5 noon. The day starts at noon.</summary>
public class EnvMan : MonoBehaviour
{
    public static EnvMan instance { get; internal set; }

    public long m_dayLengthSec = 10800;
    public bool m_debugTimeOfDay;
    public float m_debugTime = 0.5f;
    private float m_startTime;

    private void Awake()
    {
        instance = this;
        m_startTime = Time.time;
    }

    public float GetDayFraction()
    {
        if (m_debugTimeOfDay)
        {
            return m_debugTime;
        }

        return (0.5f + (Time.time - m_startTime) / m_dayLengthSec) % 1f;
    }

    public static bool IsNight()
    {
        float fraction = instance != null ? instance.GetDayFraction() : 0.5f;
        return fraction < 0.25f || fraction > 0.75f;
    }
}

/// <summary>The terrain: gently rolling ground about 30 m up.</summary>
public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance { get; internal set; }

    private void Awake()
    {
        instance = this;
    }

    public float GetGroundHeight(Vector3 p) => 30f + Mathf.Sin(p.x * 0.05f) * Mathf.Cos(p.z * 0.05f);
}

/// <summary>Makes a light flicker around its base brightness.</summary>
public class LightFlicker : MonoBehaviour
{
    public float m_flickerIntensity = 0.15f;
    public float m_flickerSpeed = 9f;
    private float m_baseIntensity;
    private Light m_light;

    private void Awake()
    {
        m_light = GetComponent<Light>();
        m_baseIntensity = m_light.intensity;
    }

    private void Update()
    {
        m_light.intensity = m_baseIntensity * (1f + m_flickerIntensity * Mathf.Sin(Time.time * m_flickerSpeed));
    }
}

public class TreeBase : MonoBehaviour
{
}

public class TreeLog : MonoBehaviour
{
}

public class MineRock : MonoBehaviour
{
}

public class MineRock5 : MonoBehaviour
{
}

public class Destructible : MonoBehaviour
{
}

/// <summary>Something a player built.</summary>
public class Piece : MonoBehaviour
{
}

public static class StringExtensionMethods
{
    /// <summary>A hash of the text that is the same in every run and process (FNV-1a).</summary>
    public static int GetStableHashCode(this string text)
    {
        uint hash = 2166136261;
        foreach (char c in text)
        {
            hash = unchecked((hash ^ c) * 16777619);
        }

        return unchecked((int)hash);
    }
}
