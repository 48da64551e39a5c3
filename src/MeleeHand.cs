/*
 * Turns a hand collider into a timed hit box. Attack enables the trigger collider for
 * attackDuration seconds and fires the animation trigger. Any PlayerHealth touched during that
 * window takes damage, credited to the hand's root object. isAttacking drops repeat calls until
 * the window closes.
 */
using UnityEngine;
using System.Collections;

public class MeleeHand : MonoBehaviour
{
    [Header("Ajustes de golpe")]
    public float damage = 25f;
    public float attackDuration = 0.3f;
    
    [Header("Animación")]
    public Animator handAnimator;
    public string attackTriggerName = "Attack";

    private Collider handCollider;
    private bool isAttacking = false;

    private void Awake()
    {
        handCollider = GetComponent<Collider>();
        if (handCollider == null)
        {
            Debug.LogError(gameObject.name + " necesita un Collider!");
            return;
        }
        // The collider starts disabled so the hand deals damage only during an attack window.
        handCollider.isTrigger = true;
        handCollider.enabled = false;
    }

    public void Attack()
    {
        if (!isAttacking)
        {
            StartCoroutine(DoAttack());
        }
    }

    private IEnumerator DoAttack()
    {
        isAttacking = true;
        handCollider.enabled = true;
        
        // 🎬 LLAMAR AL TRIGGER DE LA ANIMACIÓN
        if (handAnimator != null && !string.IsNullOrEmpty(attackTriggerName))
        {
            handAnimator.SetTrigger(attackTriggerName);
        }
        
        yield return new WaitForSeconds(attackDuration);
        
        handCollider.enabled = false;
        isAttacking = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Comparing root transforms ignores hits on the attacker's own hierarchy.
        if (other.transform.root == transform.root) return;

        PlayerHealth target = other.GetComponent<PlayerHealth>();
        if (target != null)
        {
            target.TakeDamage(damage, transform.root.gameObject);
        }
    }
}
