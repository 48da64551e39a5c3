/*
 * Bobs the object on a sine wave around its starting local position and spins it steadily about
 * its own axes, every frame.
 */
using UnityEngine;

public class FloatingPickup : MonoBehaviour
{
    [Header("Levitación")]
    [SerializeField] private float floatHeight = 0.25f;
    [SerializeField] private float floatSpeed = 2f;

    [Header("Rotación")]
    [SerializeField] private Vector3 rotationSpeed = new Vector3(0f, 90f, 0f);

    private Vector3 startPos;

    private void Awake()
    {
        startPos = transform.localPosition;
    }

    private void Update()
    {
        Float();
        Rotate();
    }

    private void Float()
    {
        // With floatHeight 0.25 and floatSpeed 2, y swings between -0.25 and 0.25, completing one
        // cycle every π seconds.
        float newY = Mathf.Sin(Time.time * floatSpeed) * floatHeight;
        transform.localPosition = startPos + Vector3.up * newY;
    }

    private void Rotate()
    {
        transform.Rotate(rotationSpeed * Time.deltaTime, Space.Self);
    }
}
