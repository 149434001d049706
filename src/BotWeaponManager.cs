using UnityEngine;

/// <summary>
/// Holds a bot's weapons as children named like their items; currentWeapon is the one in hand, or null.
/// </summary>
public class BotWeaponManager : MonoBehaviour
{
    public GameObject currentWeapon;

    /// <summary>
    /// Takes the weapon child named itemName, loads it with that magazine and those bullets, and makes it
    /// the current weapon. An unknown name changes nothing.
    /// </summary>
    public void AddWeapon(string itemName, int currentMagazine, int totalBullets)
    {
        foreach (Transform weapon in transform)
        {
            if (weapon.name == itemName)
            {
                BotWeapon botWeapon = weapon.GetComponent<BotWeapon>();
                botWeapon.currentMagazine = currentMagazine;
                botWeapon.totalBullets = totalBullets;
                currentWeapon = weapon.gameObject;
            }
        }
    }
}
