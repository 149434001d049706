/*
 * Tracks one bot's health, medkits, worn armour and floating name tag. Damage lowers health, and
 * on the hit that crosses zero it spawns a corpse and calls Death. Death destroys the bot and
 * drops item prefabs whose names match its held weapon and each active armour piece. The trigger
 * callbacks set gas to false inside a "Gas"-tagged collider and to true on leaving it. While gas
 * is true and the manager's localGas is set, Update starts GasDamage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Bot : MonoBehaviour
{
    public string username;
    public int health;
    public BotWeapon currentWeapon;
    public GameObject playerWeapons;
    public int medkitCount;
    public Item[] items;
    public GameObject deadReplacement;
    public GameObject chestPlate;
    public GameObject heavyChestPlate;
    public GameObject helmet;
    public GameObject heavyHelmet;
    public GameObject nameTag;

    GameManager manager;
    bool gas;
    bool canGasDamage;
    string lastDamageBone;
    int lastDamageForce;
    Vector3 lastDamageDirection;

    void Start()
    {
        manager = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameManager>();
        canGasDamage = true;

        GenerateUsername();

        nameTag.transform.GetChild(0).GetComponent<Text>().text = username;
    }

    /// <summary>
    /// There is no lower clamp, so health can go negative. Only the hit that takes health from
    /// above 0 to 0 or below spawns the body and calls Death, so later hits in that frame drop
    /// nothing more.
    /// </summary>
    public void Damage(int damage, string bone, Vector3 direction, int force)
    {
        health -= damage;
        lastDamageBone = bone;
        lastDamageDirection = direction;
        lastDamageForce = force;

        if (health <= 0 && health + damage > 0)
        {
            DeadReplacement();
            Death();
        }
    }

    void DeadReplacement()
    {
        GameObject deadBody = Instantiate(deadReplacement, this.transform.position, this.transform.rotation);

        Destroy(deadBody, 10);
    }

    public void Medkit(int amount)
    {
        // The count drops on every call, even at full health. Healing then caps at 100: health 80
        // with amount 50 becomes 130, then 100.
        medkitCount--;

        if (health < 100)
            health += amount;

        if (health > 100)
            health = 100;
    }

    public void AddMedkit()
    {
        medkitCount++;
    }

    /// <summary>
    /// Spawns a copy of every entry in items whose itemName equals the given name, so duplicates in
    /// the array drop several copies and no match drops nothing. Each copy lands within 0.2 units
    /// of the bot on x and z, 0.9 below the root's y.
    /// </summary>
    public void DropItem(string itemName)
    {
        foreach (Item targetItem in items)
        {
            if (targetItem.itemName == itemName)
            {
                GameObject newItem = Instantiate(targetItem.gameObject, this.transform.position, Quaternion.identity);
                Vector3 newPosition = new Vector3(this.transform.position.x + Random.Range(-0.2f, 0.2f), this.transform.root.position.y - 0.9f, this.transform.position.z + Random.Range(-0.2f, 0.2f));

                newItem.transform.position = newPosition;
            }
        }
    }

    public void Death()
    {
        // Unity defers Destroy to the end of the frame, so the drops below can still read this
        // transform.
        Destroy(this.gameObject);

        if (currentWeapon != null)
            DropItem(currentWeapon.name);

        if (helmet.gameObject.activeInHierarchy)
            DropItem(helmet.name);

        if (heavyHelmet.gameObject.activeInHierarchy)
            DropItem(heavyHelmet.name);

        if (chestPlate.gameObject.activeInHierarchy)
            DropItem(chestPlate.name);

        if (heavyChestPlate.gameObject.activeInHierarchy)
            DropItem(heavyChestPlate.name);
    }

    void Update()
    {
        nameTag.transform.LookAt(manager.localPlayer.transform);

        CanvasGroup cg = nameTag.GetComponent<CanvasGroup>();

        // Each frame the tag fades a 6*deltaTime step towards 0 beyond 10 units of the local
        // player, or towards 1 within them.
        if (Vector3.Distance(manager.localPlayer.transform.position, this.transform.position) > 10)
            cg.alpha = Mathf.Lerp(cg.alpha, 0, 6 * Time.deltaTime);
        else
            cg.alpha = Mathf.Lerp(cg.alpha, 1, 6 * Time.deltaTime);

        // canGasDamage is false while a GasDamage coroutine waits, so at most one runs at a time.
        // With gas on, health falls by about 2 per second.
        if (manager.localGas != null && gas && canGasDamage)
            StartCoroutine(GasDamage());
    }

    /// <summary>
    /// Indices 0 and 1 choose the light or heavy chest plate, and 2 and 3 the light or heavy
    /// helmet. Each index turns off the other variant of that slot, and other indices change
    /// nothing.
    /// </summary>
    public void EquipGear(int index)
    {
        if (index == 0)
        {
            chestPlate.SetActive(true);
            heavyChestPlate.SetActive(false);
        }

        if (index == 1)
        {
            chestPlate.SetActive(false);
            heavyChestPlate.SetActive(true);
        }

        if (index == 2)
        {
            helmet.SetActive(true);
            heavyHelmet.SetActive(false);
        }

        if (index == 3)
        {
            helmet.SetActive(false);
            heavyHelmet.SetActive(true);
        }
    }

    public void OnTriggerEnter(Collider collider)
    {
        if (collider.transform.tag == "Gas")
            gas = false;
    }

    public void OnTriggerStay(Collider collider)
    {
        if (collider.transform.tag == "Gas")
            gas = false;
    }

    public void OnTriggerExit(Collider collider)
    {
        if (collider.transform.tag == "Gas")
            gas = true;
    }

    /// <summary>
    /// Clears canGasDamage before waiting so Update cannot start a second one, then deals 1 damage
    /// through Damage, which can kill the bot.
    /// </summary>
    IEnumerator GasDamage()
    {
        canGasDamage = false;

        yield return new WaitForSeconds(0.5f);

        Damage(1, "Gas", Vector3.zero, 0);

        canGasDamage = true;
    }

    /// <summary>
    /// Searches depth-first, checking current before its children in order. Returns the first
    /// Transform with that exact name, or null.
    /// </summary>
    public Transform SearchHierarchyForBone(Transform current, string name)
    {
        if (current.name == name)
            return current;

        for (int i = 0; i < current.childCount; ++i)
        {
            Transform found = SearchHierarchyForBone(current.GetChild(i), name);

            if (found != null)
                return found;
        }

        return null;
    }

    public void GenerateUsername()
    {
        // Integer Random.Range excludes the maximum, giving Player0 to Player998. Names are not
        // checked for uniqueness, so two bots may share one.
        username = "Player" + Random.Range(0, 999).ToString();
    }

}
