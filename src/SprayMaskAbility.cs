/*
 * Runs two held-button spray attacks. Fire damages whatever a ray from the left hand hits within
 * fastRange. AltFire damages the best-aligned PlayerHealth within slowRange and autoAimAngle of
 * the right hand. The input callbacks start and stop the matching particle effect and set a flag.
 * While a flag is set, each Update drains ammo and deals per-second damage scaled by the frame
 * time, and once ammo reaches zero the next Update unsubscribes and destroys the ability.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class SprayMaskAbility : MonoBehaviour, IMaskAbility
{
    [Header("PARTÍCULAS (HIJAS DEL PREFAB)")]
    [SerializeField] private ParticleSystem fastParticles;   // Partículas del click izquierdo
    [SerializeField] private ParticleSystem slowParticles;   // Partículas del click derecho

    [Header("MUNICIÓN")]
    [SerializeField] private float maxAmmo = 100f;
    [SerializeField] private float fastAmmoCostPerSecond = 10f;
    [SerializeField] private float slowAmmoCostPerSecond = 25f;

    [Header("DAÑO")]
    [SerializeField] private float fastRange = 12f;
    [SerializeField] private float fastDamagePerSecond = 40f;
    [SerializeField] private float slowRange = 3f;
    [SerializeField] private float slowDamagePerSecond = 80f;
    [SerializeField][Range(10f, 90f)] private float autoAimAngle = 40f;

    [Header("CAPAS")]
    [SerializeField] private LayerMask hitLayers;

    private float currentAmmo;
    private PlayerInput ownerInput;
    private Camera cam;
    private Transform leftHand;
    private Transform rightHand;

    private bool fastFiring;
    private bool slowFiring;
    private bool initialized;

    private void Awake()
    {
        // Auto-encontrar partículas (hijos en orden)
        ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>(true);
        // The first two ParticleSystems among the children, in hierarchy order, replace the
        // serialized ones: the first becomes the fast spray and the second the slow spray.
        if (particles.Length > 0) fastParticles = particles[0];
        if (particles.Length > 1) slowParticles = particles[1];

        // Stopping with children included keeps both effects off until a button is pressed.
        fastParticles?.Stop(true);
        slowParticles?.Stop(true);
    }

    public void Initialize(PlayerInput input, Camera camera, Transform left, Transform right)
    {
        ownerInput = input;
        cam = camera;
        leftHand = left;
        rightHand = right;
        currentAmmo = maxAmmo;
        initialized = true;
    }

    public void Enable()
    {
        // Enable and Disable read ownerInput, so Initialize must run first.
        ownerInput.actions["Fire"].performed += StartFast;
        ownerInput.actions["Fire"].canceled += StopFast;
        ownerInput.actions["AltFire"].performed += StartSlow;
        ownerInput.actions["AltFire"].canceled += StopSlow;
    }

    public void Disable()
    {
        ownerInput.actions["Fire"].performed -= StartFast;
        ownerInput.actions["Fire"].canceled -= StopFast;
        ownerInput.actions["AltFire"].performed -= StartSlow;
        ownerInput.actions["AltFire"].canceled -= StopSlow;
    }

    private void Update()
    {
        if (!initialized) return;

        if (currentAmmo <= 0f)
        {
            Disable();
            Destroy(gameObject);
            return;
        }

        if (fastFiring)
        {
            // Costs are per second of holding. With 100 ammo, fast alone lasts 10 s, slow alone 4
            // s, and both together 100/35 ≈ 2.9 s.
            ConsumeAmmo(fastAmmoCostPerSecond);
            FastAttack();
        }

        if (slowFiring)
        {
            ConsumeAmmo(slowAmmoCostPerSecond);
            SlowAutoAttack();
        }
    }

    private void StartFast(InputAction.CallbackContext ctx)
    {
        fastFiring = true;
        fastParticles?.Play();
    }

    private void StopFast(InputAction.CallbackContext ctx)
    {
        fastFiring = false;
        fastParticles?.Stop();
    }

    private void StartSlow(InputAction.CallbackContext ctx)
    {
        slowFiring = true;
        slowParticles?.Play();
    }

    private void StopSlow(InputAction.CallbackContext ctx)
    {
        slowFiring = false;
        slowParticles?.Stop();
    }

    private void FastAttack()
    {
        if (!leftHand) return;

        // Sincronización con mano + rotación exacta
        fastParticles.transform.position = leftHand.position;
        fastParticles.transform.rotation = leftHand.rotation;

        Ray hitRay = new Ray(leftHand.position, leftHand.forward);
        // The ray follows the hand's forward, not the camera's, and only colliders on hitLayers
        // count.
        if (!Physics.Raycast(hitRay, out RaycastHit hit, fastRange, hitLayers))
            return;

        ApplyDamage(hit, fastDamagePerSecond);
    }

    private void SlowAutoAttack()
    {
        if (!rightHand) return;

        slowParticles.transform.position = rightHand.position;
        slowParticles.transform.rotation = rightHand.rotation;

        PlayerHealth target = FindAutoTarget(rightHand);
        if (!target) return;

        // At 60 frames per second, 80 damage per second deals about 1.33 per frame.
        target.TakeDamage(slowDamagePerSecond * Time.deltaTime, ownerInput.gameObject);
    }

    private void ApplyDamage(RaycastHit hit, float damage)
    {
        PlayerHealth target = hit.collider.GetComponentInParent<PlayerHealth>();
        // GetComponentInParent lets a hit on any child collider count, and the shooter's own
        // PlayerHealth is skipped.
        if (!target || target.gameObject == ownerInput.gameObject) return;

        target.TakeDamage(damage * Time.deltaTime, ownerInput.gameObject);
    }

    private PlayerHealth FindAutoTarget(Transform origin)
    {
        // With autoAimAngle 40, a player 30 degrees off the hand's forward is kept and one at 50
        // degrees is skipped. Among the players kept, the highest dot product wins, meaning the
        // smallest angle, regardless of distance.
        Collider[] cols = Physics.OverlapSphere(origin.position, slowRange, hitLayers);
        PlayerHealth bestTarget = null;
        float bestScore = -1f;

        foreach (Collider col in cols)
        {
            PlayerHealth p = col.GetComponentInParent<PlayerHealth>();
            if (!p || p.gameObject == ownerInput.gameObject) continue;

            Vector3 dirToTarget = (p.transform.position - origin.position).normalized;
            float angle = Vector3.Angle(origin.forward, dirToTarget);

            if (angle > autoAimAngle) continue;
            float score = Vector3.Dot(origin.forward, dirToTarget);
            if (score > bestScore)
            {
                bestScore = score;
                bestTarget = p;
            }
        }
        return bestTarget;
    }

    private void ConsumeAmmo(float amount)
    {
        currentAmmo -= amount * Time.deltaTime;
        currentAmmo = Mathf.Max(currentAmmo, 0f);
    }
}
