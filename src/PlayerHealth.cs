using UnityEngine;

/// <summary>
/// Health that melee hands, shots and sprays take from. It never goes below zero.
/// </summary>
public class PlayerHealth : MonoBehaviour
{
    [Header("Vida")]
    [SerializeField] private float maxHealth = 100f;

    private float currentHealth;

    public float CurrentHealth => currentHealth;

    private void Awake()
    {
        currentHealth = maxHealth;
    }

    public void TakeDamage(float amount, GameObject attacker)
    {
        bool wasAlive = currentHealth > 0f;
        currentHealth = Mathf.Max(currentHealth - amount, 0f);

        Debug.Log($"[HEALTH] {gameObject.name} | Hit by {attacker.name} for {amount} | Health: {currentHealth}/{maxHealth}");

        if (wasAlive && currentHealth <= 0f)
            Debug.Log($"[HEALTH] {gameObject.name} | Killed by {attacker.name}");
    }
}
