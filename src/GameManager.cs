using UnityEngine;

/// <summary>
/// Found by bots through the "Manager" tag: the local player, whom their name tags face, and the gas,
/// which hurts them only while it is set.
/// </summary>
public class GameManager : MonoBehaviour
{
    public GameObject localPlayer;
    public GameObject localGas;
}
