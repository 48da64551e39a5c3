/*
 * Forwards the MeleeLeft and MeleeRight input actions to the matching hand's Attack; an unassigned
 * hand makes its action do nothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(PlayerInput))]
public class PlayerCombat : MonoBehaviour
{
    public MeleeHand leftHand;
    public MeleeHand rightHand;

    private PlayerInput playerInput;

    private void Awake()
    {
        playerInput = GetComponent<PlayerInput>();

        playerInput.actions["MeleeLeft"].performed += ctx => leftHand?.Attack();
        playerInput.actions["MeleeRight"].performed += ctx => rightHand?.Attack();
    }
}
