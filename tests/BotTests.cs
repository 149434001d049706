/*
 * Exercises bot behaviour in a live simulated scene: name tags, damage and death, medkits, gear,
 * gas, bone search, skill, parachuting, item seeking, arming, aiming, stuck detection, landing
 * height and ground movement. The constructor runs before every test. It clears the engine, builds
 * a world with the local player at (0,1,-40) and puts a medkit far off. Each test spawns bots,
 * advances simulated time with SceneBuilder.Run or Engine.Frame, and then checks scene objects,
 * animator parameters and bot fields.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = BotController.State;

// The scene is shared, as in the engine: one test at a time, each on a cleared scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BotTests
{
    /// <summary>
    /// Place uses these prefabs by index: 0 is a rifle, which the item test expects to arrive with
    /// 30 in the magazine and 90 in total; 1 is a helmet; 2 is a medkit. The same array is handed
    /// to every bot as its item list.
    /// </summary>
    static readonly Item[] items =
    {
        SceneBuilder.ItemPrefab("Rifle", Item.ItemType.Weapon, 30, 90),
        SceneBuilder.ItemPrefab("Helmet", Item.ItemType.Gear),
        SceneBuilder.ItemPrefab("Medkit", Item.ItemType.Medkit),
    };

    /// <summary>
    /// Tests read the local player from this and assign its localGas.
    /// </summary>
    readonly GameManager manager;

    public BotTests()
    {
        Engine.Clear();
        manager = SceneBuilder.World(new Vector3(0, 1, -40));
        // Far off, so that a landed bot without a weapon always has an item to walk to.
        Place(2, new Vector3(0, 0, 500));
    }

    /// <summary>
    /// Clones the prefab with no rotation and returns the clone, so a test can move or destroy it.
    /// </summary>
    static GameObject Place(int item, Vector3 position) => Object.Instantiate(items[item].gameObject, position, Quaternion.identity);

    /// <summary>
    /// Marks the parachute as landed, so the bot starts on the ground phase. Weapon names given
    /// here leave the bot unarmed, as the arming test shows, and tests call AddWeapon to make it
    /// hold one.
    /// </summary>
    static Bot Landed(Vector3 position, params string[] weapons)
    {
        Bot bot = SceneBuilder.Bot("Bot", position, items, weapons);
        bot.GetComponent<Parachute>().landed = true;
        return bot;
    }

    /// <summary>
    /// Both arguments are unit vectors where this is used, so above 0.99 means within about 8
    /// degrees and above 0.95 within about 18.
    /// </summary>
    static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    [Fact]
    public void NameTagShowsTheGeneratedNameFacesTheLocalPlayerAndFadesBeyond10Units()
    {
        // The player starts 40 units away, beyond the 10-unit fade, so the tag must be nearly
        // invisible.
        Bot bot = Landed(new Vector3(0, 1, 0));
        Transform tag = bot.nameTag.transform;
        Transform player = manager.localPlayer.transform;
        SceneBuilder.Run(1);
        // The generated name is "Player" followed by one to three digits.
        Assert.Matches(@"^Player\d{1,3}$", bot.username);
        Assert.Equal(bot.username, tag.GetChild(0).GetComponent<Text>().text);
        Assert.True(bot.nameTag.GetComponent<CanvasGroup>().alpha < 0.05f);

        // Five units away is inside the fade distance, so the tag must turn opaque and face the
        // player.
        player.position = bot.transform.position + new Vector3(5, 0, 0);
        SceneBuilder.Run(1);
        Assert.True(bot.nameTag.GetComponent<CanvasGroup>().alpha > 0.95f);
        Assert.True(Dot(tag.forward, (player.position - tag.position).normalized) > 0.99f);
    }

    [Fact]
    public void DeathLeavesABodyForTenSecondsAndDropsWeaponAndWornGearAtTheFeet()
    {
        // The bot is placed away from the local player and the far medkit.
        Bot bot = Landed(new Vector3(10, 1, 10), "Rifle");
        bot.GetComponent<BotController>().weaponsManager.AddWeapon("Rifle", 5, 10);
        // The drops checked below expect this call to make the bot wear a helmet.
        bot.EquipGear(2);
        SceneBuilder.Run(0.1f);

        // 100 minus 60 leaves 40, so the bot survives this hit.
        bot.Damage(60, "Head", Vector3.zero, 0);
        SceneBuilder.Run(0.1f);
        Assert.True(bot);
        Assert.Equal(40, bot.health);

        Vector3 stood = bot.transform.position;
        // 40 more brings health to 0 and kills the bot.
        bot.Damage(40, "Head", Vector3.zero, 0);
        // A second hit in the same frame leaves no second body and no second drops.
        bot.Damage(30, "Head", Vector3.zero, 0);
        SceneBuilder.Run(0.1f);
        Assert.True(!bot);
        // Exactly one body, lying where the bot stood.
        Assert.True(Vector3.Distance(stood, Assert.Single(GameObject.FindGameObjectsWithTag("Dead Body")).transform.position) < 0.01f);
        // The z limit leaves out the medkit placed at z = 500 by the constructor.
        GameObject[] drops = GameObject.FindGameObjectsWithTag("Item").Where(i => i.transform.position.z < 100).ToArray();
        Assert.Equal(new[] { "Helmet", "Rifle" }, drops.Select(d => d.name).OrderBy(n => n));
        // Drops lie within 0.3 of a point 0.9 below where the bot stood.
        Assert.All(drops, d => Assert.True(Vector3.Distance(d.transform.position, stood - new Vector3(0, 0.9f, 0)) < 0.3f));

        // After ten seconds the body is gone.
        SceneBuilder.Run(10);
        Assert.Null(GameObject.FindGameObjectWithTag("Dead Body"));
    }

    [Fact]
    public void MedkitUsesOneAndHealsUpTo100()
    {
        Bot bot = Landed(Vector3.zero);
        bot.AddMedkit();
        bot.AddMedkit();
        bot.health = 90;
        // 90 + 25 is capped at 100 and the count drops from 2 to 1.
        bot.Medkit(25);
        Assert.Equal((100, 1), (bot.health, bot.medkitCount));
        bot.health = 50;
        // 50 + 25 gives 75 and uses the last medkit.
        bot.Medkit(25);
        Assert.Equal((75, 0), (bot.health, bot.medkitCount));
    }

    [Fact]
    public void GearIsPickedUpByNameAndWornOneOfEachPair()
    {
        Bot bot = Landed(new Vector3(0, 1, 0));
        BotController controller = bot.GetComponent<BotController>();
        SceneBuilder.Run(1 / 60f);
        // Lists the active gear pieces in a fixed order: chest plate, heavy chest plate, helmet,
        // heavy helmet.
        string Worn() => string.Join(", ", new[] { bot.chestPlate, bot.heavyChestPlate, bot.helmet, bot.heavyHelmet }.Where(g => g.activeInHierarchy).Select(g => g.name));

        controller.PickupGear("Heavy Chestplate");
        controller.PickupGear("Heavy Helmet");
        Assert.Equal("Heavy Chestplate, Heavy Helmet", Worn());
        // A light piece replaces the heavy one of its pair, and a medkit changes no worn gear.
        controller.PickupGear("Chestplate");
        controller.PickupGear("Helmet");
        controller.PickupGear("Medkit");
        Assert.Equal("Chestplate, Helmet", Worn());
    }

    [Fact]
    public void GasHurtsOnlyWhileTheManagerHasOneAndTheBotIsOutOfIt()
    {
        Bot bot = Landed(new Vector3(0, 1, 0));
        // A 10-unit trigger box at the origin; the call below tells the bot it is outside the gas.
        Collider gas = SceneBuilder.Box(SceneBuilder.Make("Gas", "Gas", Vector3.zero), new Vector3(10, 10, 10), true);
        bot.OnTriggerExit(gas);
        // The manager has no gas yet, so a second outside does no harm.
        SceneBuilder.Run(1);
        Assert.Equal(100, bot.health);

        manager.localGas = gas.gameObject;
        // About two seconds outside, once the manager has the gas, costs 3 to 5 health.
        SceneBuilder.Run(2.1f);
        Assert.InRange(bot.health, 95, 97);

        // Once the bot is inside, health is read after a 0.6 s pause and must then stay steady for
        // two seconds.
        bot.OnTriggerStay(gas);
        SceneBuilder.Run(0.6f);
        int health = bot.health;
        SceneBuilder.Run(2);
        Assert.Equal(health, bot.health);
    }

    [Fact]
    public void BoneSearchFindsTheFirstDescendantDepthFirstOrNull()
    {
        Bot bot = Landed(Vector3.zero, "Rifle", "Shotgun");
        // Both weapon models lie under the bot, and the match under the Rifle, named first, is the
        // one expected.
        Assert.Equal("Rifle", bot.SearchHierarchyForBone(bot.transform, "Bullet Spawn").parent.name);
        // No bone of that name exists, so null is expected.
        Assert.Null(bot.SearchHierarchyForBone(bot.transform, "Tail"));
    }

    [Fact]
    public void SkillIsOneToThreeAndSetsTheLookingSpeed()
    {
        // Twenty bots, 3 units apart, so the random skill roll is checked many times.
        BotController[] controllers = Enumerable.Range(0, 20).Select(i => Landed(new Vector3(i * 3, 1, 0)).GetComponent<BotController>()).ToArray();
        SceneBuilder.Run(1 / 60f);
        // The looking speed is the skill plus one, so 2 to 4.
        Assert.All(controllers, c => Assert.Equal(c.skill + 1, c.lookingSpeed));
        Assert.All(controllers, c => Assert.InRange(c.skill, 1, 3));
    }

    [Fact]
    public void ParachutingBotGlidesToALandingSpotNearTheTownTowardsMinusXAndLands()
    {
        // The landing spot is checked against this town at the origin.
        SceneBuilder.Make("Town", "Town", Vector3.zero);
        // Not landed, so the bot starts parachuting 100 up and 60 out along +x.
        Bot bot = SceneBuilder.Bot("Bot", new Vector3(60, 100, 0), items);
        Parachute parachute = bot.GetComponent<Parachute>();
        // At most 3600 frames, 60 seconds at 60 Hz, stopping once it lands.
        for (int frame = 0; frame < 60 * 60 && !parachute.landed; frame++)
            Engine.Frame(1 / 60f);

        Assert.True(parachute.landed);
        Assert.Equal(1, bot.transform.position.y, 3);
        // The landing spot must lie within about 52 of the town on both axes.
        Assert.InRange(bot.transform.position.x, -53, 52);
        Assert.InRange(bot.transform.position.z, -53, 52);
    }

    [Fact]
    public void UnarmedBotTakesTheClosestItemsUntilItHasAWeapon()
    {
        Bot bot = Landed(new Vector3(0, 1, 0), "Rifle");
        // Helmet, medkit and rifle lie along +z at 6, 12 and 18, nearest first.
        Place(1, new Vector3(0, 0, 6));
        Place(2, new Vector3(2, 0, 12));
        Place(0, new Vector3(0, 0, 18));
        // Within six seconds the bot takes all three and stops once armed, so only the far medkit
        // at z = 500 remains.
        SceneBuilder.Run(6);

        Assert.True(bot.helmet.activeInHierarchy);
        BotWeapon rifle = bot.GetComponent<BotController>().weaponsManager.currentWeapon.GetComponent<BotWeapon>();
        // The rifle it picked up keeps the prefab's ammunition.
        Assert.Equal(("Rifle", 30, 90), (rifle.name, rifle.currentMagazine, rifle.totalBullets));
        Assert.Single(GameObject.FindGameObjectsWithTag("Item"));

        // With no item left, an unarmed bot goes on moving.
        Object.Destroy(GameObject.FindGameObjectWithTag("Item"));
        // With no item left, this bot starts at height 4 and must still reach the ground.
        Bot unarmed = Landed(new Vector3(10, 4, 0));
        SceneBuilder.Run(1);
        Assert.Equal(1, unarmed.transform.position.y, 3);
    }

    [Fact]
    public void ArmingShowsOnlyTheHeldWeaponAndShotNeedsBullets()
    {
        Bot bot = Landed(new Vector3(0, 1, 0), "Rifle", "Shotgun");
        BotController controller = bot.GetComponent<BotController>();
        SceneBuilder.Run(0.1f);
        // Animator layer 1 has no weight while the bot holds no weapon.
        Assert.Equal(0, controller.animator.GetLayerWeight(1));

        // Once the shotgun is held, layer 1 is weighted, only the second child (the shotgun) is
        // shown, and the bot shoots at the player 40 units away.
        controller.weaponsManager.AddWeapon("Shotgun", 2, 10);
        SceneBuilder.Run(0.1f);
        Assert.Equal(1, controller.animator.GetLayerWeight(1));
        Assert.False(controller.weaponsManager.transform.GetChild(0).gameObject.activeInHierarchy);
        Assert.True(controller.weaponsManager.transform.GetChild(1).gameObject.activeInHierarchy);
        Assert.True(controller.animator.GetBool("Shot"));

        // An empty magazine clears the Shot flag.
        bot.currentWeapon.currentMagazine = 0;
        SceneBuilder.Run(1 / 60f);
        Assert.False(controller.animator.GetBool("Shot"));
    }

    [Fact]
    public void ArmedBotAimsAtTheClosestOtherPlayerAndTakesItsStanceByDistance()
    {
        Bot bot = Landed(new Vector3(0, 1, 0), "Rifle");
        BotController controller = bot.GetComponent<BotController>();
        controller.weaponsManager.AddWeapon("Rifle", 30, 90);
        Transform player = manager.localPlayer.transform;

        // The bot is a "Player" too: were it its own closest player, it would never see one to shoot.
        foreach (var (distance, state) in new[] { (45f, State.Crouching), (22f, State.Walking), (8f, State.Running) })
        {
            player.position = bot.transform.position + new Vector3(0, 0, -distance);
            SceneBuilder.Run(1);
            Assert.Equal(state, controller.state);
            Assert.True(bot.currentWeapon.shooting);
            Assert.Equal(state == State.Crouching, controller.animator.GetBool("Crouch"));
            Assert.Equal(state == State.Crouching ? 1 : 2, bot.GetComponent<CharacterController>().height, 1);
            Assert.True(controller.animator.GetBool("Grounded"));
        }
        // After the loop the bot must face the player within about 18 degrees.
        Assert.True(Dot(bot.transform.forward, (player.position - bot.transform.position).normalized) > 0.95f);

        // While shooting it strafes every way, not only towards -x and -z.
        bool strafedTowardsPlus = false;
        // Up to 15 seconds, looking for a frame that begins while shooting and moves the bot
        // towards +x or +z by more than 1e-4.
        for (int frame = 0; frame < 60 * 15 && !strafedTowardsPlus; frame++)
        {
            Vector3 before = bot.transform.position;
            bool shooting = bot.currentWeapon.shooting;
            Engine.Frame(1 / 60f);
            strafedTowardsPlus = shooting && (bot.transform.position.x > before.x + 1e-4f || bot.transform.position.z > before.z + 1e-4f);
        }
        Assert.True(strafedTowardsPlus);

        // At 70 units the player is out of range and the bot stops shooting.
        player.position = bot.transform.position + new Vector3(0, 0, -70);
        SceneBuilder.Run(0.1f);
        Assert.False(bot.currentWeapon.shooting);

        player.position = bot.transform.position + new Vector3(0, 0, -20);
        // At 20 units a 10 by 4 by 1 wall halfway between them blocks the shot.
        SceneBuilder.Box(SceneBuilder.Make("Wall", "Untagged", bot.transform.position + new Vector3(0, 0, -10)), new Vector3(10, 4, 1));
        SceneBuilder.Run(0.1f);
        Assert.False(bot.currentWeapon.shooting);
    }

    [Fact]
    public void StuckBotsTurnAwayFromTheirTargetsForAWhile()
    {
        // Each faces its target at +x behind a wall just ahead. A bot's random heading may lie near
        // +x by chance, but not all ten bots' headings.
        Bot[] bots = Enumerable.Range(0, 10).Select(i => Landed(new Vector3(0, 1, i * 10))).ToArray();
        foreach (Bot bot in bots)
        {
            // A yaw of 90 degrees faces the bot towards +x.
            bot.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));
            // Each bot's target is a medkit 30 units along +x in its own row.
            Place(2, new Vector3(30, 0, bot.transform.position.z));
        }
        // The wall is 0.6 thick at x = 1 and runs from z = -5 to 95, so it covers all ten rows.
        SceneBuilder.Box(SceneBuilder.Make("Wall", "Untagged", new Vector3(1, 1, 45)), new Vector3(0.6f, 4, 100));
        SceneBuilder.Run(0.5f);
        // A forward x below 0.9 means the bot has turned more than about 26 degrees away from +x.
        Assert.Contains(bots, bot => bot.transform.forward.x < 0.9f);
    }

    [Fact]
    public void OnlyAnObstacleWithin08AheadThatIsNotTerrainIgnoredOrAPlayerCountsAsStuck()
    {
        BotController controller = Landed(new Vector3(0, 1, 0)).GetComponent<BotController>();
        GameObject obstacle = SceneBuilder.Make("Obstacle", "Untagged", new Vector3(0, 1, 1));
        // The obstacle is 0.8 deep and centred at z = 1, so its near face at z = 0.6 lies within
        // 0.8 ahead.
        SceneBuilder.Box(obstacle, new Vector3(4, 4, 0.8f));
        Assert.True(controller.IsStuck());

        foreach (string tag in new[] { "Terrain", "Ignore Stuck" })
        {
            obstacle.tag = tag;
            Assert.False(controller.IsStuck());
        }
        obstacle.tag = "Untagged";
        // Placed under the local player, the obstacle counts as part of a player.
        obstacle.transform.parent = manager.localPlayer.transform;
        Assert.False(controller.IsStuck());
        obstacle.transform.parent = null;
        // Now the near face is at z = 1.1, beyond 0.8.
        obstacle.transform.position = new Vector3(0, 1, 1.5f);
        Assert.False(controller.IsStuck());
    }

    [Fact]
    public void LandingHeightIsTheGroundTopUnderThePointOr0()
    {
        BotController controller = Landed(new Vector3(0, 1, 0)).GetComponent<BotController>();
        // The rock spans x and z from 95 to 105 and its top is at y = 3, so the point above it
        // expects 3.
        SceneBuilder.Box(SceneBuilder.Make("Rock", "Terrain", new Vector3(100, 1.5f, 100)), new Vector3(10, 3, 10));
        Assert.Equal(3, controller.GetLandingHeightPosition(new Vector3(102, 50, 98)), 3);
        // Nothing lies under this point, so 0 is expected.
        Assert.Equal(0, controller.GetLandingHeightPosition(new Vector3(5000, 0, 5000)));
    }

    [Fact]
    public void LandedBotFallsToTheGroundAndRunsInsideItsLimit()
    {
        Bot bot = Landed(new Vector3(0, 4, 0));
        BotController controller = bot.GetComponent<BotController>();
        // The bot may run up to 20 along x and z.
        controller.limit = new Vector2(20, 20);
        SceneBuilder.Run(1);
        Assert.Equal(1, bot.transform.position.y, 3);
        // On the ground it runs at 6 units per second.
        Assert.Equal(6, bot.GetComponent<CharacterController>().velocity.magnitude, 1);
        Assert.Equal(State.Running, controller.state);
        Assert.True(controller.animator.GetBool("Run") && controller.animator.GetBool("Grounded"));

        SceneBuilder.Run(4);
        // In four more seconds it could cover 24 units, but it stops near the z limit of 20.
        Assert.InRange(bot.transform.position.z, 19.9f, 20.2f);
    }
}
