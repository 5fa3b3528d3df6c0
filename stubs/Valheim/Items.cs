// Stand-in for the game (Valheim): items, their attacks and skills, build piece tables and the inventory.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>An item prefab: the item's data.</summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public enum ItemType { None, Material, OneHandedWeapon, Bow, Shield, TwoHandedWeapon, Tool }

        /// <summary>What every item of one kind has in common (shared by reference, not copied per item).</summary>
        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public Attack m_attack;
            public Attack m_secondaryAttack;
            public PieceTable m_buildPieces;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public bool m_equipped;
        public GameObject m_dropPrefab;
    }
}

/// <summary>How an item attacks.</summary>
[Serializable]
public class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area, TriggerProjectile }

    public AttackType m_attackType;
    public bool m_bowDraw;
    public string m_drawAnimationState = "";
    public string m_chargeAnimationBool = "";
    public bool m_requiresReload;
}

public class Skills
{
    public enum SkillType { None, Swords, Clubs, Axes, Bows, Pickaxes, ElementalMagic, BloodMagic }
}

/// <summary>The pieces a build tool (the hammer) can place.</summary>
public class PieceTable : ScriptableObject
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

/// <summary>A character's items.</summary>
public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    /// <summary>Adds one item made from an item prefab (its shared data kept shared); null when it is no item.</summary>
    public ItemDrop.ItemData AddItem(GameObject prefab)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null)
        {
            return null;
        }

        ItemDrop.ItemData item = new ItemDrop.ItemData { m_shared = drop.m_itemData.m_shared, m_dropPrefab = prefab };
        m_inventory.Add(item);
        return item;
    }
}
