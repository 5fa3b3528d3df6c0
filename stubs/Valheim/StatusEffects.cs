// Stand-in for the game (Valheim): status effects, their start effects, each character's SEMan and the ObjectDB.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The status effects on one character.</summary>
public class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character)
    {
        m_character = character;
    }

    /// <summary>
    /// Starts a copy of the ObjectDB effect on the character (its start effects spawn); returns the
    /// effect on, or null when the name is unknown.
    /// </summary>
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false)
    {
        StatusEffect on = GetStatusEffect(nameHash);
        StatusEffect template = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        if (on != null || template == null)
        {
            return on;
        }

        StatusEffect effect = UnityEngine.Object.Instantiate(template);
        effect.m_nameHash = nameHash;
        effect.m_character = m_character;
        m_statusEffects.Add(effect);
        effect.TriggerStartEffects();
        return effect;
    }

    /// <summary>Stops the effect (its start effect instances are destroyed); false when it was not on.</summary>
    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect effect = GetStatusEffect(nameHash);
        if (effect == null)
        {
            return false;
        }

        m_statusEffects.Remove(effect);
        effect.Stop();
        return true;
    }

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(e => e.NameHash() == nameHash);
}

/// <summary>A status effect; ObjectDB holds the templates, SEMan runs copies of them.</summary>
public class StatusEffect : ScriptableObject
{
    public Character m_character;
    public EffectList m_startEffects = new EffectList();
    internal int m_nameHash;
    private GameObject[] m_startEffectInstances;

    public int NameHash()
    {
        if (m_nameHash == 0)
        {
            m_nameHash = name.GetStableHashCode();
        }

        return m_nameHash;
    }

    /// <summary>Spawns the start effects on the character, at its centre, as its children.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void TriggerStartEffects()
    {
        m_startEffectInstances = m_startEffects.Create(m_character.GetCenterPoint(), m_character.transform.rotation,
            m_character.transform);
    }

    internal void Stop()
    {
        foreach (GameObject instance in m_startEffectInstances ?? new GameObject[0])
        {
            if (instance != null)
            {
                UnityEngine.Object.Destroy(instance);
            }
        }

        UnityEngine.Object.Destroy(this);
    }
}

/// <summary>A list of effect prefabs spawned together.</summary>
[Serializable]
public class EffectList
{
    public List<GameObject> m_effectPrefabs = new List<GameObject>();

    public GameObject[] Create(Vector3 position, Quaternion rotation, Transform parent)
    {
        GameObject[] instances = new GameObject[m_effectPrefabs.Count];
        for (int i = 0; i < instances.Length; ++i)
        {
            instances[i] = UnityEngine.Object.Instantiate(m_effectPrefabs[i], parent);
            instances[i].transform.position = position;
            instances[i].transform.rotation = rotation;
        }

        return instances;
    }
}

/// <summary>The game's item and status effect database.</summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; internal set; }

    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake()
    {
        instance = this;
    }

    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(e => e.NameHash() == nameHash);
}
