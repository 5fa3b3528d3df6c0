// Stand-in for the game (Valheim): the host's side - builds the world, plays the input, joins players, rides.
using System;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Stand-in only: what the running game would be for the example console and the tests. Boot builds
/// the world (databases, prefabs, the local player "Tester" with Hammer, Bow and StaffFireball, the
/// camera, trees, logs, rocks and a built piece); the rest plays the host's input.
/// </summary>
public static class GameHost
{
    /// <summary>How far the nearest saddled tame may stand for Ride.</summary>
    private const float RideReach = 5f;

    private static GameObject s_prefabRoot;

    /// <summary>The attack button: the local player's SetControls gets it every frame as attack and hold.</summary>
    public static bool AttackHeld;

    public static void Boot()
    {
        GameObject main = new GameObject("_GameMain");
        ObjectDB db = main.AddComponent<ObjectDB>();
        main.AddComponent<ZNetScene>();
        main.AddComponent<EnvMan>();
        main.AddComponent<ZoneSystem>();

        // Prefab templates live under an inactive root: never awake, never found, copied by Instantiate.
        s_prefabRoot = new GameObject("_Prefabs");
        s_prefabRoot.SetActive(false);
        Shader bubble = new Shader("Custom/Bubble", ("_Color", ShaderPropertyType.Color), ("_TintColor", ShaderPropertyType.Color),
            ("_RefractionIntensity", ShaderPropertyType.Range), ("_Metallic", ShaderPropertyType.Range),
            ("_Glossiness", ShaderPropertyType.Range), ("_MainTex", ShaderPropertyType.Texture));
        GameObject[] bubbles =
        {
            Bubble(bubble, "vfx_StaffShield", new Color(0.35f, 0.6f, 1f, 0.45f), new Color(0.3f, 0.55f, 1f, 0.6f), 0.05f, 0.2f, 0.85f,
                new Color(0.4f, 0.65f, 1f), 1.2f, false, new Color(0.5f, 0.7f, 1f, 0.35f), new Color(0.3f, 0.5f, 1f, 0.25f)),
            Bubble(bubble, "vfx_FrostOrbs", new Color(0.6f, 0.85f, 1f, 0.3f), new Color(0.7f, 0.9f, 1f, 0.5f), 0.08f, 0.1f, 0.9f,
                new Color(0.6f, 0.85f, 1f), 1.5f, true, new Color(0.85f, 0.95f, 1f, 0.4f), new Color(0.6f, 0.8f, 1f, 0.3f)),
            Bubble(bubble, "vfx_GoblinShield", new Color(0.95f, 0.65f, 0.2f, 0.4f), new Color(1f, 0.7f, 0.3f, 0.5f), 0.12f, 0.3f, 0.7f,
                new Color(1f, 0.65f, 0.3f), 1f, false, new Color(0.9f, 0.6f, 0.3f, 0.3f), new Color(0.7f, 0.4f, 0.2f, 0.2f)),
        };
        db.m_StatusEffects.Add(Effect("Staff_shield", bubbles[0]));
        db.m_StatusEffects.Add(Effect("Staff_FrostOrbs", bubbles[1]));
        db.m_StatusEffects.Add(Effect("GoblinShaman_shield", bubbles[2]));

        GameObject wall = Template("wood_wall", typeof(ZNetView), typeof(Piece), typeof(Destructible));
        PieceTable pieces = ScriptableObject.CreateInstance<PieceTable>();
        pieces.name = "_HammerPieceTable";
        pieces.m_pieces.Add(wall);
        db.m_items.Add(Item("Hammer", "$item_hammer", ItemDrop.ItemData.ItemType.Tool, Skills.SkillType.None,
            new Attack { m_attackType = Attack.AttackType.Horizontal }, pieces));
        db.m_items.Add(Item("Bow", "$item_bow", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Bows,
            new Attack { m_attackType = Attack.AttackType.Projectile, m_bowDraw = true, m_drawAnimationState = "bow_aim" }, null));
        db.m_items.Add(Item("StaffFireball", "$item_stafffireball", ItemDrop.ItemData.ItemType.TwoHandedWeapon,
            Skills.SkillType.ElementalMagic, new Attack { m_attackType = Attack.AttackType.Projectile }, null));

        Template("Wolf", typeof(ZNetView), typeof(Character), typeof(Tameable));
        GameObject lox = Template("Lox", typeof(ZNetView), typeof(Character), typeof(Tameable));
        Child(lox, "Saddle", new Vector3(0f, 2f, 0f)).AddComponent<Sadle>();
        Template("Greydwarf", typeof(ZNetView), typeof(Character));
        Template("Beech1", typeof(ZNetView), typeof(TreeBase));
        Template("beech_log", typeof(ZNetView), typeof(TreeLog));
        Template("MineRock_Tin", typeof(ZNetView), typeof(MineRock));
        Template("rock4_forest", typeof(ZNetView), typeof(MineRock5));
        Template("stubbe", typeof(ZNetView), typeof(Destructible));

        Player me = MakePlayer("Tester", Vector3.zero);
        Player.m_localPlayer = me;
        foreach (GameObject item in db.m_items)
        {
            me.GetInventory().AddItem(item);
        }

        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = me.transform.position + new Vector3(0f, 2f, -6f);
        camera.transform.rotation = Quaternion.LookRotation(me.GetCenterPoint() - camera.transform.position);

        Place("Beech1", 6f, 8f);
        Place("Beech1", 30f, 30f);
        Place("beech_log", -4f, 6f);
        Place("MineRock_Tin", -7f, -4f);
        Place("rock4_forest", 8f, -3f);
        Place("stubbe", 3f, -6f);
        Place("wood_wall", -3f, -3f);
    }

    /// <summary>Destroys the world and forgets every static of the game, so a test can boot again.</summary>
    public static void Shutdown()
    {
        EngineLoop.Reset();
        Character.s_characters.Clear();
        Player.s_players.Clear();
        Player.m_localPlayer = null;
        ObjectDB.instance = null;
        ZNetScene.instance = null;
        EnvMan.instance = null;
        ZoneSystem.instance = null;
        AttackHeld = false;
        s_prefabRoot = null;
    }

    /// <summary>Another player joins (owned by their peer), 2 m beside the local player.</summary>
    public static Player Join(string name)
    {
        Player player = FindPlayer(name);
        if (player == null)
        {
            player = MakePlayer(name, Player.m_localPlayer.transform.position + new Vector3(2f, 0f, 0f));
            player.GetComponent<ZNetView>().m_owner = false;
        }

        return player;
    }

    /// <summary>"me", a player's name or "camera"; null when unknown.</summary>
    public static Transform Find(string who)
    {
        if (who == "camera")
        {
            Camera camera = Camera.main;
            return camera != null ? camera.transform : null;
        }

        Player player = who == "me" ? Player.m_localPlayer : FindPlayer(who);
        return player != null ? player.transform : null;
    }

    /// <summary>Equips the local player's item made from that prefab.</summary>
    public static string Equip(string prefab)
    {
        Player me = Player.m_localPlayer;
        ItemDrop.ItemData item = me.GetInventory().GetAllItems().Find(i => i.m_dropPrefab != null && i.m_dropPrefab.name == prefab);
        return item != null && me.EquipItem(item) ? "equipped " + prefab : "no '" + prefab + "' in the inventory";
    }

    /// <summary>The local player takes the saddle of the nearest tame within reach.</summary>
    public static string Ride()
    {
        Player me = Player.m_localPlayer;
        if (me.GetDoodadController() != null)
        {
            return "already riding";
        }

        Sadle best = null;
        float bestDistance = RideReach;
        foreach (Sadle saddle in UnityEngine.Object.FindObjectsByType<Sadle>(FindObjectsSortMode.None))
        {
            float d = saddle.IsValid() ? Vector3.Distance(saddle.GetCharacter().transform.position, me.transform.position) : float.MaxValue;
            if (d <= bestDistance)
            {
                best = saddle;
                bestDistance = d;
            }
        }

        if (best == null)
        {
            return "no saddled tame within " + RideReach + " m";
        }

        me.StartDoodadControl(best);
        me.transform.position = best.transform.position;
        return "riding " + best.GetCharacter().name;
    }

    /// <summary>The local player leaves the saddle and stands beside the mount.</summary>
    public static string Dismount()
    {
        Player me = Player.m_localPlayer;
        if (!(me.GetDoodadController() is Sadle saddle) || saddle == null)
        {
            me.StopDoodadControl();
            return "not riding";
        }

        me.StopDoodadControl();
        Vector3 at = saddle.transform.position + new Vector3(1.5f, 0f, 0f);
        at.y = ZoneSystem.instance.GetGroundHeight(at);
        me.transform.position = at;
        return "dismounted from " + saddle.GetCharacter().name;
    }

    /// <summary>That object arrives from another peer (ZNetScene.CreateObject); null for an unknown prefab.</summary>
    public static GameObject Net(string prefab, Vector3 at) => ZNetScene.instance.CreateObject(prefab, at, Quaternion.identity);

    private static Player FindPlayer(string name) => Player.GetAllPlayers().Find(p => p.GetPlayerName() == name);

    private static Player MakePlayer(string name, Vector3 at)
    {
        at.y = ZoneSystem.instance.GetGroundHeight(at);
        GameObject go = new GameObject("Player(" + name + ")");
        go.transform.position = at;
        go.AddComponent<ZNetView>();
        go.AddComponent<Rigidbody>();
        Player player = go.AddComponent<Player>();
        player.m_playerName = name;
        return player;
    }

    private static void Place(string prefab, float x, float z)
    {
        Vector3 at = new Vector3(x, 0f, z);
        at.y = ZoneSystem.instance.GetGroundHeight(at);
        UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), at, Quaternion.identity);
    }

    private static GameObject Template(string name, params Type[] components)
    {
        GameObject go = Child(s_prefabRoot, name, Vector3.zero);
        ZNetScene.instance.m_prefabs.Add(go);
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }

        return go;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    private static StatusEffect Effect(string name, GameObject startEffect)
    {
        StatusEffect effect = ScriptableObject.CreateInstance<StatusEffect>();
        effect.name = name;
        effect.m_startEffects.m_effectPrefabs.Add(startEffect);
        return effect;
    }

    private static GameObject Item(string name, string token, ItemDrop.ItemData.ItemType type, Skills.SkillType skill,
        Attack attack, PieceTable buildPieces)
    {
        GameObject go = Template(name, typeof(ZNetView), typeof(ItemDrop));
        ItemDrop.ItemData.SharedData shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = token;
        shared.m_itemType = type;
        shared.m_skillType = skill;
        shared.m_attack = attack;
        shared.m_buildPieces = buildPieces;
        return go;
    }

    /// <summary>
    /// A bubble: a 2.5 m "Sphere" (radius 1.25 m) drawn with the bubble shader, a light (flickering
    /// or steady) and a smoke particle system, on a networked root.
    /// </summary>
    private static GameObject Bubble(Shader shader, string name, Color color, Color tint, float refraction, float metallic,
        float glossiness, Color light, float intensity, bool flicker, Color smokeMin, Color smokeMax)
    {
        GameObject root = Template(name, typeof(ZNetView));
        GameObject sphere = Child(root, "Sphere", Vector3.zero);
        sphere.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
        Material material = new Material(shader) { name = name + "_mat", renderQueue = 3000 };
        material.SetColor("_Color", color);
        material.SetColor("_TintColor", tint);
        material.SetFloat("_RefractionIntensity", refraction);
        material.SetFloat("_Metallic", metallic);
        material.SetFloat("_Glossiness", glossiness);
        sphere.AddComponent<MeshFilter>();
        sphere.AddComponent<MeshRenderer>().sharedMaterial = material;

        GameObject lightObject = Child(root, "Point light", new Vector3(0f, 0.5f, 0f));
        Light lamp = lightObject.AddComponent<Light>();
        lamp.color = light;
        lamp.intensity = intensity;
        if (flicker)
        {
            lightObject.AddComponent<LightFlicker>();
        }

        ParticleSystem smoke = Child(root, "Smoke", Vector3.zero).AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = smoke.main;
        main.startColor = new ParticleSystem.MinMaxGradient(smokeMin, smokeMax);
        return root;
    }
}
