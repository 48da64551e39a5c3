using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Wears the mask that MaskPickup hands over. Sits on the player's root beside the body collider.
/// </summary>
public class PlayerMaskController : MonoBehaviour
{
    private GameObject currentMask;

    /// <summary>
    /// False again once the mask has run dry and destroyed itself.
    /// </summary>
    public bool HasMask => currentMask != null;

    public void EquipMask(GameObject maskPrefab)
    {
        currentMask = Instantiate(maskPrefab, transform);

        // The hands are the ones PlayerCombat swings: left first, then right.
        PlayerCombat combat = GetComponent<PlayerCombat>();
        IMaskAbility ability = currentMask.GetComponent<IMaskAbility>();
        ability.Initialize(GetComponent<PlayerInput>(), GetComponentInChildren<Camera>(),
            combat.leftHand.transform, combat.rightHand.transform);
        ability.Enable();
    }
}
