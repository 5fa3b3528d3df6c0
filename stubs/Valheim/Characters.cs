// Stand-in for the game (Valheim): characters, players with their controls and attacks, tames and saddles.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>A living creature or player; every enabled one is in GetAllCharacters.</summary>
public class Character : MonoBehaviour
{
    internal static readonly List<Character> s_characters = new List<Character>();

    private SEMan m_seman;
    private bool m_tamed;

    public static List<Character> GetAllCharacters() => s_characters;

    private void Awake()
    {
        m_seman = new SEMan(this);
    }

    private void OnEnable()
    {
        if (!s_characters.Contains(this))
        {
            s_characters.Add(this);
        }

        if (this is Player player && !Player.s_players.Contains(player))
        {
            Player.s_players.Add(player);
        }
    }

    private void OnDisable()
    {
        s_characters.Remove(this);
        if (this is Player player)
        {
            Player.s_players.Remove(player);
        }
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(this, Player.m_localPlayer))
        {
            Player.m_localPlayer = null;
        }
    }

    public SEMan GetSEMan() => m_seman;

    public Vector3 GetCenterPoint() => transform.position + Vector3.up;

    /// <summary>Indoors: the game builds its interiors (dungeons) high above the world.</summary>
    public bool InInterior() => transform.position.y > 3000f;

    public bool IsTamed() => m_tamed;

    public void SetTamed(bool tamed)
    {
        m_tamed = tamed;
    }

    /// <summary>Whether this peer owns the character's network object (true without one).</summary>
    public bool IsOwner()
    {
        ZNetView view = GetComponent<ZNetView>();
        return view == null || view.IsOwner();
    }
}

/// <summary>
/// A player. The local one reads its controls every frame (SetControls) and drives its attack from
/// them: a bow draws while the attack is held, another weapon attacks again and again.
/// </summary>
public class Player : Character
{
    /// <summary>How long one (non-bow) attack lasts, and the pause before the next while held.</summary>
    private const float AttackSeconds = 1f;
    private const float AttackPause = 0.25f;

    public static Player m_localPlayer;
    internal static readonly List<Player> s_players = new List<Player>();

    internal string m_playerName = "";
    private readonly Inventory m_inventory = new Inventory();
    private ItemDrop.ItemData m_rightItem;
    private IDoodadController m_doodadController;

    private bool m_attack;
    private bool m_attackHold;
    private bool m_blocking;
    private float m_attackDrawTime;
    private Attack m_currentAttack;
    private float m_attackTimer;

    public static List<Player> GetAllPlayers() => s_players;

    public string GetPlayerName() => m_playerName;

    public Inventory GetInventory() => m_inventory;

    /// <summary>The item in the right hand, null when nothing is equipped.</summary>
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem;

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.GetAllItems().Contains(item))
        {
            return false;
        }

        UnequipAllItems();
        item.m_equipped = true;
        m_rightItem = item;
        return true;
    }

    public void UnequipAllItems()
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            item.m_equipped = false;
        }

        m_rightItem = null;
        m_currentAttack = null;
        m_attackDrawTime = 0f;
    }

    /// <summary>The controls of this frame, from the host's input.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(bool attack, bool attackHold, bool blockHold)
    {
        m_attack = attack;
        m_attackHold = attackHold;
        m_blocking = blockHold;
    }

    public bool IsDrawingBow() => m_attackDrawTime > 0f;

    public bool InAttack() => m_currentAttack != null;

    public bool IsBlocking() => m_blocking;

    /// <summary>Building: the equipped item carries build pieces (the hammer).</summary>
    public bool InPlaceMode() => m_rightItem != null && m_rightItem.m_shared.m_buildPieces != null;

    /// <summary>The saddle (or other doodad) being controlled, null when none.</summary>
    public IDoodadController GetDoodadController() => m_doodadController;

    internal void StartDoodadControl(IDoodadController controller)
    {
        m_doodadController = controller;
    }

    internal void StopDoodadControl()
    {
        m_doodadController = null;
    }

    private void Update()
    {
        if (!ReferenceEquals(this, m_localPlayer))
        {
            return;
        }

        SetControls(GameHost.AttackHeld, GameHost.AttackHeld, false);
        UpdateAttack(Time.deltaTime);
        if (m_doodadController is Component seat && seat != null)
        {
            transform.position = seat.transform.position;
        }
        else
        {
            m_doodadController = null;
        }
    }

    private void UpdateAttack(float dt)
    {
        Attack attack = m_rightItem?.m_shared.m_attack;
        bool bow = attack != null && attack.m_bowDraw;
        m_attackDrawTime = bow && m_attackHold ? m_attackDrawTime + dt : 0f;
        if (attack == null || bow || InPlaceMode() || !(m_attack || m_attackHold))
        {
            m_currentAttack = null;
            m_attackTimer = 0f;
            return;
        }

        m_attackTimer -= dt;
        if (m_currentAttack != null && m_attackTimer <= 0f)
        {
            m_currentAttack = null;
            m_attackTimer = AttackPause;
        }
        else if (m_currentAttack == null && m_attackTimer <= 0f)
        {
            m_currentAttack = attack;
            m_attackTimer = AttackSeconds;
        }
    }
}

/// <summary>Something a player can sit on and steer.</summary>
public interface IDoodadController
{
    bool IsValid();
}

/// <summary>The saddle on a tame creature, a child of it.</summary>
public class Sadle : MonoBehaviour, IDoodadController
{
    public Character GetCharacter() => GetComponentInParent<Character>();

    /// <summary>Usable while it and its creature live and the creature is tame.</summary>
    public bool IsValid()
    {
        Character character = this != null ? GetCharacter() : null;
        return character != null && character.IsTamed();
    }
}

/// <summary>Marks a creature that can be tamed.</summary>
public class Tameable : MonoBehaviour
{
    public void Tame()
    {
        GetComponent<Character>().SetTamed(true);
    }

    /// <summary>Tames every tameable, still wild character within the radius of the point.</summary>
    public static void TameAllInArea(Vector3 point, float radius)
    {
        foreach (Character character in Character.GetAllCharacters().ToArray())
        {
            Tameable tameable = character.GetComponent<Tameable>();
            if (tameable != null && !character.IsTamed() && Vector3.Distance(character.transform.position, point) <= radius)
            {
                tameable.Tame();
            }
        }
    }
}
