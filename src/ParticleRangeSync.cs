using UnityEngine;

public class ParticleRangeSync : MonoBehaviour
{
    [Header("Ataque rápido (Click izquierdo)")]
    public ParticleSystem fastParticles;
    public float fastRange = 12f;

    [Header("Ataque lento (Click derecho)")]
    public ParticleSystem slowParticles;
    public float slowRange = 3f;

    [Header("Configuración")]
    public bool useConeScale = true;

    private void Awake()
    {
        SyncAll();
    }

    public void SyncAll()
    {
        if (fastParticles != null)
            SyncParticle(fastParticles, fastRange);

        if (slowParticles != null)
            SyncParticle(slowParticles, slowRange);
    }

    private void SyncParticle(ParticleSystem ps, float range)
    {
        // === LIFETIME BASADO EN VELOCIDAD ===
        var main = ps.main;
        // Only the constant start speed is read.
        float speed = main.startSpeed.constant;
        // Prevents division by zero; a speed of zero or less is treated as 1.
        if (speed <= 0) speed = 1f;

        // Particles live just long enough to cover the range. Without the cone scale, a range of
        // 12 at a speed of 20 takes 0.6 s; with it, the z scale already stretches travel to the
        // range, so one local unit is enough.
        main.startLifetime = useConeScale ? 1f / speed : range / speed;

        // === FORMA CÓNICA ===
        if (useConeScale)
        {
            Vector3 scale = ps.transform.localScale;
            // Stretches the system along its forward axis to the range.
            scale.z = range;
            ps.transform.localScale = scale;
        }

        Debug.Log($"[ParticleRangeSyncDual] {ps.name} ajustado a rango {range}");
    }

    // API dinámica (opcional)
    public void SetRanges(float newFastRange, float newSlowRange)
    {
        // These ranges are not linked to the ranges in SprayMaskAbility.
        fastRange = newFastRange;
        slowRange = newSlowRange;
        SyncAll();
    }
}
