using UnityEngine;

/// <summary>
/// Attach this to the prefab that contains your equipment anchors (e.g., WeaponAnchor).
/// On Awake it registers its anchors with the assigned PlayerInventory, or with PlayerInventory.instance if none is assigned.
/// </summary>
public class EquipmentAnchorRegister : MonoBehaviour
{
    [Header("Slot Anchors")]
    [SerializeField] private EquipmentAnchorSet anchors;
    [SerializeField] private PlayerInventory inventory;

    private void Awake()
    {
        // A reference assigned in the Inspector takes priority; the singleton is only a fallback.
        if (inventory == null) inventory = PlayerInventory.instance;
        // With neither present, only a warning is logged and the anchors stay unregistered.
        if (inventory != null)
        {
            inventory.RegisterAnchors(anchors);
        }
        else
        {
            Debug.LogWarning("EquipmentAnchorRegister: Kein PlayerInventory im Parent gefunden.");
        }
    }
}
