using UnityEngine;

/// <summary>
/// Equipment slot for an item, plus an optional container owned by the item.
/// </summary>
public class Wearable : MonoBehaviour
{
    [Header("Wearable")]
    [SerializeField] private EquipmentSlot slot;

    [Header("Container (eine Option wählen)")]
    // Wenn aktiviert, baut Wearable bei Bedarf einen Runtime-Container unter diesem GameObject.
    [SerializeField] private bool providesContainer;

    // Fester Sections-Setup (GridContainer-Style).
    [SerializeField] private ContainerDefinition containerDef;

    // Gatekeeping für Section-Perks (z. B. CanHoldWeapons).
    [SerializeField] private ContainerProfile containerProfile;
    [SerializeField] private string containerIdSuffix = "";


    // Laufzeit-Referenz
    [SerializeField] private GridContainer runtimeContainer;

    public EquipmentSlot Slot => slot;

    public bool ProvidesContainer => providesContainer;
    public ContainerDefinition ContainerDef => containerDef;
    public ContainerProfile ContainerProfile => containerProfile;

    public string ContainerIdSuffix => containerIdSuffix;

    public GridContainer RuntimeContainer => runtimeContainer;

    /// <summary>
    /// Wenn providesContainer true ist, wird ein Runtime-Container unter dieser GameObj und persistent (mit den init properies)
    /// erstellt.
    /// Wird als Runtime Template für bereits platzierte/herum liegende Items verwendet
    /// </summary>
    private void Awake()
    {
        if (!providesContainer) return;
        // An already assigned container is reused, so no second one is built.
        if (runtimeContainer != null) return;

        // Neuer, persistenter Container NUR beim WorldItem
        var go = new GameObject("ItemContainer");
        go.transform.SetParent(transform, false);
        runtimeContainer = go.AddComponent<GridContainer>();

        // The ID comes from the GameObject name, so objects with equal names get equal IDs.
        string containerId = "World." + gameObject.name;
        // A profile wins over a definition. With neither, Initialize receives a null definition.
        if (containerProfile != null) runtimeContainer.Initialize(containerProfile, containerId);
        else if (containerDef != null) runtimeContainer.Initialize(containerDef, containerId);
        else runtimeContainer.Initialize((ContainerDefinition)null, containerId);
    }
    public GridContainer GetContainer()
    {
        return runtimeContainer;
    }
}
