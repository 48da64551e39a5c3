/*
 * Runs a two-button projectile attack driven by the owner's input actions. Fire fans a spread of
 * projectiles from the left hand, and AltFire launches one projectile from the right hand. Both
 * are aimed at whatever lies under the screen centre. Initialize must run first, because Enable
 * and Disable do nothing until it has. The input callbacks only set flags, and Update turns held
 * flags into shots paced by one shared timer. Each shot that passes its checks costs ammo, and
 * reaching zero ammo unsubscribes the component and destroys its GameObject.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class AirMaskAbility : MonoBehaviour, IMaskAbility
{
    [Header("Click Izquierdo - 3 proyectiles (MANO IZQUIERDA)")]
    [SerializeField] private GameObject spreadProjectilePrefab;
    [SerializeField] private int projectileCount = 3;
    [SerializeField] private float spreadAngle = 15f; // Ángulo entre cada proyectil
    [SerializeField] private float projectileSpeed = 20f;

    [Header("Click Derecho - 1 proyectil (MANO DERECHA)")]
    [SerializeField] private GameObject singleProjectilePrefab;
    [SerializeField] private float singleProjectileSpeed = 20f;

    [Header("Munición")]
    [SerializeField] private float maxAmmo = 100f;
    [SerializeField] private float ammoCostPerShot = 5f;
    [SerializeField] private float fireRate = 0.2f; // Cada cuánto se dispara

    private float currentAmmo;
    private float fireTimer;

    private PlayerInput ownerInput;
    private Camera cam;
    private Transform leftHand;    // Para ataque de escopeta
    private Transform rightHand;   // Para ataque de proyectil único
    private bool initialized;

    private bool firingSpread;
    private bool firingSingle;

    /// <summary>
    /// Goes from 1 after Initialize down to 0, because ConsumeAmmo never lets currentAmmo drop
    /// below zero.
    /// </summary>
    public float AmmoNormalized => currentAmmo / maxAmmo;

    public void Initialize(PlayerInput input, Camera camera, Transform left, Transform right)
    {
        ownerInput = input;
        cam = camera;
        leftHand = left;
        rightHand = right;

        currentAmmo = maxAmmo;
        fireTimer = 0f;
        initialized = true;
    }

    public void Enable()
    {
        if (!initialized) return;

        // Click izquierdo -> Escopeta (3 proyectiles) con mano izquierda
        ownerInput.actions["Fire"].performed += StartSpread;
        ownerInput.actions["Fire"].canceled += StopSpread;

        // Click derecho -> Proyectil simple con mano derecha
        ownerInput.actions["AltFire"].performed += StartSingle;
        ownerInput.actions["AltFire"].canceled += StopSingle;
    }

    public void Disable()
    {
        if (!initialized) return;

        ownerInput.actions["Fire"].performed -= StartSpread;
        ownerInput.actions["Fire"].canceled -= StopSpread;

        ownerInput.actions["AltFire"].performed -= StartSingle;
        ownerInput.actions["AltFire"].canceled -= StopSingle;

        // Clearing the flags stops firing even when the button release is never seen, since the
        // canceled handlers are already removed.
        firingSpread = false;
        firingSingle = false;
    }

    private void StartSpread(InputAction.CallbackContext ctx) => firingSpread = true;
    private void StopSpread(InputAction.CallbackContext ctx) => firingSpread = false;
    private void StartSingle(InputAction.CallbackContext ctx) => firingSingle = true;
    private void StopSingle(InputAction.CallbackContext ctx) => firingSingle = false;

    private void Update()
    {
        if (!initialized || currentAmmo <= 0f)
            return;

        // The timer keeps growing while nothing is held, so the first press after a pause fires on
        // the next frame.
        fireTimer += Time.deltaTime;

        if (firingSpread && fireTimer >= fireRate)
        {
            ShootSpread();
            fireTimer = 0f;
        }

        // Both modes share fireTimer. With a positive fireRate and both buttons held, the spread
        // shot resets the timer first, so the single shot cannot fire in the same frame.
        if (firingSingle && fireTimer >= fireRate)
        {
            ShootSingle();
            fireTimer = 0f;
        }
    }

    // ========== CLICK IZQUIERDO - Escopeta de 3 proyectiles (SALEN DE LA MANO IZQUIERDA) ==========
    private void ShootSpread()
    {
        // Once currentAmmo is below ammoCostPerShot but still above zero, every shot is refused
        // while Update keeps running. For example, maxAmmo 12 with a cost of 5 leaves 2 that are
        // never spent.
        if (currentAmmo < ammoCostPerShot) return;
        if (!leftHand || spreadProjectilePrefab == null) return;

        Vector3 aimDir = GetAimDirection(leftHand);

        // Escopeta: 3 proyectiles con spread
        float startAngle = -spreadAngle;
        // The fan runs from -spreadAngle to +spreadAngle in equal steps. With 15 and 3 projectiles
        // the step is 30/2 = 15, which gives yaws of -15, 0 and 15 degrees.
        float angleStep = (spreadAngle * 2) / (projectileCount - 1);

        for (int i = 0; i < projectileCount; i++)
        {
            float currentSpread = startAngle + (angleStep * i);
            Quaternion spread = Quaternion.Euler(0, currentSpread, 0);
            // Applying the yaw after the aim rotation turns each projectile about the aim's own up
            // axis, so the fan stays level relative to the aim direction.
            Quaternion rotation = Quaternion.LookRotation(aimDir) * spread;

            // ✅ Sale desde la MANO IZQUIERDA
            GameObject projectile = Instantiate(spreadProjectilePrefab, leftHand.position, rotation);
            Projectile projScript = projectile.GetComponent<Projectile>();
            if (projScript != null)
                projScript.SetOwner(ownerInput.gameObject);

            Rigidbody rb = projectile.GetComponent<Rigidbody>();
            if (rb != null)
                rb.linearVelocity = projectile.transform.forward * projectileSpeed;
        }

        ConsumeAmmo();
    }

    // ========== CLICK DERECHO - Proyectil simple (SALE DE LA MANO DERECHA) ==========
    private void ShootSingle()
    {
        if (currentAmmo < ammoCostPerShot) return;
        if (!rightHand || singleProjectilePrefab == null) return;

        Vector3 aimDir = GetAimDirection(rightHand);
        Quaternion rotation = Quaternion.LookRotation(aimDir);

        // ✅ Sale desde la MANO DERECHA
        GameObject projectile = Instantiate(singleProjectilePrefab, rightHand.position, rotation);
        Projectile projScript = projectile.GetComponent<Projectile>();
        if (projScript != null)
            projScript.SetOwner(ownerInput.gameObject);

        Rigidbody rb = projectile.GetComponent<Rigidbody>();
        if (rb != null)
            rb.linearVelocity = projectile.transform.forward * singleProjectileSpeed;

        ConsumeAmmo();
    }

    private Vector3 GetAimDirection(Transform hand)
    {
        // Viewport (0.5, 0.5) is the centre of the view. A hit within 200 units makes the hand aim
        // at that point, so both hands converge on it; with no hit, the camera's forward is used
        // as is.
        Ray camRay = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        if (Physics.Raycast(camRay, out RaycastHit camHit, 200f))
            return (camHit.point - hand.position).normalized;
        return camRay.direction;
    }

    private void ConsumeAmmo()
    {
        currentAmmo -= ammoCostPerShot;
        currentAmmo = Mathf.Max(currentAmmo, 0f);

        Debug.Log($"[AIR MASK] {ownerInput.gameObject.name} | Ammo: {currentAmmo}/{maxAmmo}");

        // Disable runs before Destroy so the input actions stop calling into this component once
        // it is gone.
        if (currentAmmo <= 0f)
        {
            Disable();
            Destroy(gameObject);
        }
    }
}
