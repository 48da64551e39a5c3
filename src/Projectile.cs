using UnityEngine;

/// <summary>
/// A shot that hurts the first other player whose body it meets, credited to its owner.
/// </summary>
public class Projectile : MonoBehaviour
{
    [Header("Daño")]
    [SerializeField] private float damage = 10f;
    [SerializeField] private float lifeTime = 3f;

    private GameObject owner;

    public void SetOwner(GameObject newOwner)
    {
        owner = newOwner;
    }

    private void Start()
    {
        // Nothing else removes a shot that misses.
        Destroy(gameObject, lifeTime);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Other shots, the pickup and the owner's own body (where the shot is born) are ignored.
        PlayerHealth target = other.GetComponentInParent<PlayerHealth>();
        if (!target || target.gameObject == owner) return;

        target.TakeDamage(damage, owner);
        Destroy(gameObject);
    }
}
