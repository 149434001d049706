using UnityEngine;

/// <summary>
/// An item lying in the world, tagged "Item". Gear and weapon names match the bot's gear and weapon
/// object names.
/// </summary>
public class Item : MonoBehaviour
{
    public string itemName;
    public ItemType itemType;

    /// <summary>
    /// The picked-up item leaves the world.
    /// </summary>
    public void PickupInteract()
    {
        Destroy(gameObject);
    }

    public enum ItemType
    {
        Gear,
        Weapon,
        Medkit
    }
}
