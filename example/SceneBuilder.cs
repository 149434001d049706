using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Places the objects that a scene file would hold and sets the fields that it would set. The example
/// builds its scene with it, and so do the tests.
/// </summary>
public static class SceneBuilder
{
    public static GameObject Make(string name, string tag, Vector3 position, Transform parent = null)
    {
        GameObject gameObject = new GameObject(name) { tag = tag };
        gameObject.transform.position = position;
        gameObject.transform.parent = parent;
        return gameObject;
    }

    public static Collider Box(GameObject gameObject, Vector3 size, bool isTrigger = false)
    {
        Collider box = gameObject.AddComponent<Collider>();
        box.size = size;
        box.isTrigger = isTrigger;
        return box;
    }

    /// <summary>
    /// Ground tagged "Terrain" with its top at y = 0, and a "Manager" whose local player stands there.
    /// </summary>
    public static GameManager World(Vector3 localPlayerPosition)
    {
        Box(Make("Ground", "Terrain", new Vector3(0, -5, 0)), new Vector3(2000, 10, 2000));
        GameManager manager = Make("Manager", "Manager", Vector3.zero).AddComponent<GameManager>();
        manager.localPlayer = Make("Local Player", "Player", localPlayerPosition);
        Box(manager.localPlayer, new Vector3(1, 2, 1));
        return manager;
    }

    /// <summary>
    /// An item prefab, out of the scene: the world's items and a bot's drops are copies of it.
    /// </summary>
    public static Item ItemPrefab(string itemName, Item.ItemType itemType, int currentMagazine = 0, int totalBullets = 0)
    {
        GameObject gameObject = Make(itemName, "Item", Vector3.zero);
        Item item = gameObject.AddComponent<Item>();
        item.itemName = itemName;
        item.itemType = itemType;
        if (itemType == Item.ItemType.Weapon)
        {
            WeaponItem weaponItem = gameObject.AddComponent<WeaponItem>();
            weaponItem.currentMagazine = currentMagazine;
            weaponItem.totalBullets = totalBullets;
        }
        Engine.Prefab(gameObject);
        return item;
    }

    /// <summary>
    /// A "Player" bot with a box collider, CharacterController, Bot, BotController, Animator and
    /// Parachute; inactive gear, a name tag, a spine, and under it a weapons manager whose inactive weapon
    /// children are named like the weapon items. It drops copies of the items, and a dead body prefab.
    /// </summary>
    public static Bot Bot(string name, Vector3 position, Item[] items, params string[] weapons)
    {
        GameObject gameObject = Make(name, "Player", position);
        Box(gameObject, new Vector3(1, 2, 1));
        gameObject.AddComponent<CharacterController>();
        Bot bot = gameObject.AddComponent<Bot>();
        bot.health = 100;
        bot.items = items;
        bot.deadReplacement = Engine.Prefab(Make("Dead Body", "Dead Body", Vector3.zero));
        bot.chestPlate = Gear("Chestplate", gameObject);
        bot.heavyChestPlate = Gear("Heavy Chestplate", gameObject);
        bot.helmet = Gear("Helmet", gameObject);
        bot.heavyHelmet = Gear("Heavy Helmet", gameObject);
        bot.nameTag = Make("Name Tag", "Untagged", position + new Vector3(0, 1.5f, 0), gameObject.transform);
        bot.nameTag.AddComponent<CanvasGroup>();
        Make("Name", "Untagged", bot.nameTag.transform.position, bot.nameTag.transform).AddComponent<Text>();

        BotController controller = gameObject.AddComponent<BotController>();
        controller.walkSpeed = 3;
        controller.crouchSpeed = 1.5f;
        controller.runSpeed = 6;
        controller.gravity = 20;
        controller.parachuteSpeed = 10;
        controller.parachuteGravity = 0.5f;
        controller.limit = new Vector2(500, 500);
        controller.spine = Make("Spine", "Untagged", position + new Vector3(0, 0.5f, 0), gameObject.transform).transform;
        controller.animator = gameObject.AddComponent<Animator>();
        controller.layerMask = ~0;
        controller.weaponsManager = Make("Weapons", "Untagged", position, controller.spine).AddComponent<BotWeaponManager>();
        foreach (string weaponName in weapons)
        {
            BotWeapon weapon = Gear(weaponName, controller.weaponsManager.gameObject).AddComponent<BotWeapon>();
            weapon.range = 60;
            weapon.bulletSpawn = Make("Bullet Spawn", "Untagged", position + new Vector3(0, 0.5f, 0.8f), weapon.transform).transform;
            weapon.layer = ~0;
        }
        gameObject.AddComponent<Parachute>();
        return bot;
    }

    /// <summary>
    /// Runs that many seconds of frames, at 60 frames a second.
    /// </summary>
    public static void Run(float seconds)
    {
        for (int frame = 0; frame < seconds * 60; frame++)
            Engine.Frame(1 / 60f);
    }

    // An inactive child, as the gear and the weapons are until taken.
    static GameObject Gear(string name, GameObject parent)
    {
        GameObject gear = Make(name, "Untagged", parent.transform.position, parent.transform);
        gear.SetActive(false);
        return gear;
    }
}
