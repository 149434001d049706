using UnityEngine;

/// <summary>
/// The ammunition of a weapon item, beside its Item.
/// </summary>
public class WeaponItem : MonoBehaviour
{
    public int currentMagazine;
    public int totalBullets;
}
