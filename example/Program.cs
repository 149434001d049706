using System.Linq;
using UnityEngine;

// The engine's part: builds one small scene in code, adds the bot scripts, runs it at 60 frames a
// second of frame time and prints, a line a second, what each bot does.
Item[] items =
{
    SceneBuilder.ItemPrefab("Rifle", Item.ItemType.Weapon, 30, 90),
    SceneBuilder.ItemPrefab("Shotgun", Item.ItemType.Weapon, 8, 24),
    SceneBuilder.ItemPrefab("Helmet", Item.ItemType.Gear),
    SceneBuilder.ItemPrefab("Heavy Chestplate", Item.ItemType.Gear),
    SceneBuilder.ItemPrefab("Medkit", Item.ItemType.Medkit),
};
Vector3[] itemSpots = { new Vector3(-6, 0, 6), new Vector3(6, 0, -6), new Vector3(3, 0, 2), new Vector3(-3, 0, -3), new Vector3(0, 0, 4) };

GameManager manager = SceneBuilder.World(new Vector3(8, 1, 8));
SceneBuilder.Make("Town", "Town", Vector3.zero);
for (int i = 0; i < items.Length; i++)
    Object.Instantiate(items[i].gameObject, itemSpots[i], Quaternion.identity);
manager.localGas = SceneBuilder.Make("Gas", "Gas", Vector3.zero);
Collider gas = SceneBuilder.Box(manager.localGas, new Vector3(300, 300, 300), true);
// Bot A's landing spot always lies towards -x of it.
Bot[] bots =
{
    SceneBuilder.Bot("Bot A", new Vector3(60, 100, 20), items, "Rifle", "Shotgun"),
    SceneBuilder.Bot("Bot B", new Vector3(-20, 100, 70), items, "Rifle", "Shotgun"),
};

bool gasClosed = false;
for (int second = 1; second <= 300 && bots.Any(b => b); second++)
{
    SceneBuilder.Run(1);
    foreach (Bot bot in bots.Where(b => b))
    {
        BotController controller = bot.GetComponent<BotController>();
        BotWeapon weapon = bot.currentWeapon;
        string gear = string.Join(", ", new[] { bot.chestPlate, bot.heavyChestPlate, bot.helmet, bot.heavyHelmet }.Where(g => g.activeInHierarchy).Select(g => g.name));
        System.Console.WriteLine($"{second,3}s {bot.username,-9} at {bot.transform.position} landed {bot.GetComponent<Parachute>().landed,-5} " +
            $"{controller.state,-9} health {bot.health,3} gear [{gear}] weapon {(weapon ? $"{weapon.name} {weapon.currentMagazine}" : "none")} " +
            $"shooting {weapon && weapon.shooting}, {Angle(bot.transform, manager.localPlayer.transform):F0}° off the local player");
    }

    if (!gasClosed && bots.All(b => b.currentWeapon))
    {
        System.Console.WriteLine("Both bots are armed: the gas closes past them.");
        foreach (Bot bot in bots)
            bot.OnTriggerExit(gas);
        gasClosed = true;
    }
}

System.Console.WriteLine("Both bots are dead; 11 s later:");
SceneBuilder.Run(11);
foreach (GameObject item in GameObject.FindGameObjectsWithTag("Item"))
    System.Console.WriteLine($"  {item.name} lies at {item.transform.position}");
System.Console.WriteLine($"  dead bodies left: {GameObject.FindGameObjectsWithTag("Dead Body").Length}");

// How far a bot's facing is turned from the local player, on the ground plane, in degrees.
static float Angle(Transform bot, Transform player)
{
    Vector3 to = player.position - bot.position;
    Vector3 forward = bot.forward;
    float cos = (to.x * forward.x + to.z * forward.z) / (new Vector3(to.x, 0, to.z).magnitude * new Vector3(forward.x, 0, forward.z).magnitude);
    return System.MathF.Acos(Mathf.Clamp(cos, -1, 1)) * 180 / System.MathF.PI;
}
