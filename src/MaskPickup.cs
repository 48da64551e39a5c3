/*
 * Gives a player without a mask a randomly chosen mask prefab on trigger contact. It then hides
 * the pickup for respawnTime seconds before restoring it, and isCollected blocks further claims in
 * between.
 */
using UnityEngine;
using System.Collections;

public class MaskPickup : MonoBehaviour
{
    [Header("Máscaras disponibles")]
    [SerializeField] private GameObject[] maskPrefabs;
    [SerializeField] private float respawnTime = 5f;

    private bool isCollected = false;

    private Renderer[] renderers;
    private Collider[] colliders;

    private void Awake()
    {
        // guardar referencias una sola vez
        renderers = GetComponentsInChildren<Renderer>(true);
        colliders = GetComponentsInChildren<Collider>(true);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isCollected) return;

        PlayerMaskController player = other.GetComponent<PlayerMaskController>();
        if (!player) return;

        // evita reclamar si ya tiene máscara
        if (player.HasMask) return;

        // An empty array leaves the pickup in place and unclaimed.
        if (maskPrefabs.Length == 0) return;

        // elegir máscara aleatoria
        GameObject selectedMask =
            maskPrefabs[Random.Range(0, maskPrefabs.Length)];

        player.EquipMask(selectedMask);

        // iniciar respawn
        SetActiveState(false);
        isCollected = true;

        StartCoroutine(RespawnMask());
    }

    private IEnumerator RespawnMask()
    {
        yield return new WaitForSeconds(respawnTime);

        SetActiveState(true);
        isCollected = false;
    }

    private void SetActiveState(bool state)
    {
        foreach (Renderer r in renderers)
            r.enabled = state;

        foreach (Collider c in colliders)
            c.enabled = state;
    }
}
