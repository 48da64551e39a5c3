using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Hides the owner's own body from the owner's camera only.
/// </summary>
public class FPSLocalHideSelf : MonoBehaviour
{
    [SerializeField] private GameObject modelRoot; // El padre de las manos/modelo (hijos del Visuals)

    private void Start()
    {
        var playerInput = GetComponent<PlayerInput>();
        var cam = GetComponentInChildren<Camera>();

        // Expects layers named PlayerSelf0, PlayerSelf1 and so on to exist. NameToLayer returns -1
        // for a missing name.
        int playerIndex = playerInput.playerIndex;
        string layerName = $"PlayerSelf{playerIndex}";
        int selfLayer = LayerMask.NameToLayer(layerName);

        // Asignar la capa a todos los renderers del modelo (Renderers = Mesh + Skinned)
        foreach (var rend in modelRoot.GetComponentsInChildren<Renderer>())
        {
            // Other players' cameras still draw this layer, so only the owner loses sight of this
            // body.
            rend.gameObject.layer = selfLayer;
        }

        // Configurar la cámara local para que NO renderice su propia capa
        cam.cullingMask &= ~(1 << selfLayer);
    }
}
