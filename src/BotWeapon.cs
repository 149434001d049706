using UnityEngine;

/// <summary>
/// A weapon a bot can hold: a child of its BotWeaponManager, named like the weapon's item. The bot's
/// controller sets shooting, and its ray of sight hits only what is on layer.
/// </summary>
public class BotWeapon : MonoBehaviour
{
    public bool shooting;
    public int currentMagazine;
    public int totalBullets;
    public float range;
    public Transform bulletSpawn;
    public LayerMask layer;
}
