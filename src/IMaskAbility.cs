using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// A mask's attacks. PlayerMaskController initializes a new mask with its owner's input, camera and
/// hands, then enables it.
/// </summary>
public interface IMaskAbility
{
    void Initialize(PlayerInput input, Camera camera, Transform left, Transform right);
    void Enable();
    void Disable();
}
