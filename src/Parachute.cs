using UnityEngine;

/// <summary>
/// A bot starts in the air, not landed. It lands once its CharacterController stands on the ground, and
/// stays landed.
/// </summary>
public class Parachute : MonoBehaviour
{
    public bool landed;
    CharacterController controller;

    void Start()
    {
        controller = GetComponent<CharacterController>();
    }

    void Update()
    {
        if (controller.isGrounded)
            landed = true;
    }
}
