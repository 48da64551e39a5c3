/*
 * Runs a two-button fire attack from a single muzzle point. Fire releases a shotgun burst of
 * randomly scattered projectiles, and AltFire releases a fixed horizontal arc. Both are aimed from
 * the muzzle toward whatever lies under the screen centre. The input callbacks only set flags, and
 * Update turns held flags into bursts paced by one shared timer. Each burst costs ammo, each
 * projectile is destroyed after a set lifetime, and reaching zero ammo unsubscribes the component
 * and destroys it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class FireMaskAbility : MonoBehaviour, IMaskAbility
{
    [Header("Escopeta")]
    [SerializeField] private GameObject spreadProjectilePrefab;
    [SerializeField] private int projectileCount = 12;
    [SerializeField] private float spreadAngle = 30f;
    [SerializeField] private float projectileSpeed = 20f;

    [Header("Arco W")]
    [SerializeField] private GameObject wProjectilePrefab;
    [SerializeField] private int wProjectileCount = 5;
    [SerializeField] private float wArcAngle = 45f;
    [SerializeField] private float wProjectileSpeed = 10f;
    [SerializeField] private float wLifeTime = 1f;

    [Header("Vida proyectiles (escopeta)")]
    [SerializeField] private float projectileLifeTime = 2f;

    [Header("Munición")]
    [SerializeField] private float maxAmmo = 100f;
    [SerializeField] private float ammoCostPerShot = 5f;
    [SerializeField] private float fireRate = 0.2f;

    private float currentAmmo;
    private float fireTimer;

    private PlayerInput ownerInput;
    private Camera cam;
    private Transform muzzlePoint;
    private Transform handsRoot;

    private bool firingSpread;
    private bool firingW;
    private bool initialized;

    public void Initialize(PlayerInput input, Camera camera, Transform muzzle, Transform hands)
    {
        ownerInput = input;
        cam = camera;
        muzzlePoint = muzzle;
        handsRoot = hands;
        currentAmmo = maxAmmo;
        initialized = true;
    }

    public void Enable()
    {
        if (!initialized) return;

        // Named methods, so Disable can remove the same delegates.
        ownerInput.actions["Fire"].performed += StartSpread;
        ownerInput.actions["Fire"].canceled += StopSpread;
        ownerInput.actions["AltFire"].performed += StartW;
        ownerInput.actions["AltFire"].canceled += StopW;
    }

    public void Disable()
    {
        if (!initialized) return;

        ownerInput.actions["Fire"].performed -= StartSpread;
        ownerInput.actions["Fire"].canceled -= StopSpread;
        ownerInput.actions["AltFire"].performed -= StartW;
        ownerInput.actions["AltFire"].canceled -= StopW;
        // Clearing the flags stops any held burst, even though the release callbacks have just
        // been removed.
        firingSpread = false;
        firingW = false;
    }

    private void StartSpread(InputAction.CallbackContext ctx) => firingSpread = true;
    private void StopSpread(InputAction.CallbackContext ctx) => firingSpread = false;
    private void StartW(InputAction.CallbackContext ctx) => firingW = true;
    private void StopW(InputAction.CallbackContext ctx) => firingW = false;

    private void Update()
    {
        // Update waits for both Initialize and a muzzle, since every shot spawns at muzzlePoint.
        if (!initialized || muzzlePoint == null) return;
        if (currentAmmo <= 0f) return;

        fireTimer += Time.deltaTime;

        if (firingSpread && fireTimer >= fireRate)
        {
            ShootSpread();
            fireTimer = 0f;
        }

        // With both buttons held and a positive fireRate, the shotgun resets the shared timer
        // first and takes the frame.
        if (firingW && fireTimer >= fireRate)
        {
            ShootW();
            fireTimer = 0f;
        }
    }

    private void ShootSpread()
    {
        if (currentAmmo < ammoCostPerShot) return;

        Vector3 shootDir = GetAimDirection();

        for (int i = 0; i < projectileCount; i++)
        {
            // Each pellet gets an independent, uniform yaw and pitch within half of spreadAngle
            // either side. With a spreadAngle of 30, both fall between -15 and 15 degrees.
            float angleX = Random.Range(-spreadAngle / 2f, spreadAngle / 2f);
            float angleY = Random.Range(-spreadAngle / 2f, spreadAngle / 2f);
            Quaternion spread = Quaternion.Euler(angleY, angleX, 0);
            Quaternion rotation = Quaternion.LookRotation(shootDir) * spread;

            GameObject proj = Instantiate(spreadProjectilePrefab, muzzlePoint.position, rotation);
            SetupProjectile(proj, projectileSpeed);
            // The delayed Destroy removes each pellet no later than projectileLifeTime seconds
            // after it spawns.
            Destroy(proj, projectileLifeTime);
        }

        ConsumeAmmo();
    }

    private void ShootW()
    {
        if (currentAmmo < ammoCostPerShot) return;

        Vector3 shootDir = GetAimDirection();
        float startAngle = -wArcAngle / 2f;
        // The arc is centred on the aim. With wArcAngle 45 and 5 projectiles the step is 45/4 =
        // 11.25, which gives yaws of -22.5, -11.25, 0, 11.25 and 22.5 degrees.
        float angleStep = wArcAngle / (wProjectileCount - 1);

        for (int i = 0; i < wProjectileCount; i++)
        {
            float currentAngle = startAngle + (angleStep * i);
            Quaternion spread = Quaternion.Euler(0, currentAngle, 0);
            Quaternion rotation = Quaternion.LookRotation(shootDir) * spread;

            GameObject proj = Instantiate(wProjectilePrefab, muzzlePoint.position, rotation);
            SetupProjectile(proj, wProjectileSpeed);
            Destroy(proj, wLifeTime);
        }

        ConsumeAmmo();
    }

    private Vector3 GetAimDirection()
    {
        Ray camRay = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        // A hit within 200 units makes the muzzle aim at that point; otherwise the camera's own
        // forward is used.
        if (Physics.Raycast(camRay, out RaycastHit camHit, 200f))
            return (camHit.point - muzzlePoint.position).normalized;
        return camRay.direction;
    }

    private void SetupProjectile(GameObject proj, float speed)
    {
        Rigidbody rb = proj.GetComponent<Rigidbody>();
        if (rb != null)
            rb.linearVelocity = proj.transform.forward * speed;

        FireProjectileDamage damageScript = proj.GetComponent<FireProjectileDamage>();
        if (damageScript != null)
            damageScript.SetOwner(ownerInput.gameObject);
    }

    private void ConsumeAmmo()
    {
        currentAmmo -= ammoCostPerShot;
        // currentAmmo is not clamped here, but zero or below ends the ability. With 100 ammo and a
        // cost of 5, the twentieth burst triggers Disable and Destroy.
        if (currentAmmo <= 0f)
        {
            Disable();
            Destroy(gameObject);
        }
    }
}
