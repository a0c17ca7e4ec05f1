/*
 * Serializable per-section settings listed inside a ContainerProfile asset: an id, name, grid
 * size, optional category whitelist and quick-use flag.
 */
using UnityEngine;

/// <summary>
/// Definition einer einzelnen Section innerhalb eines ContainerProfiles.
/// </summary>
[System.Serializable]
public class ContainerSectionDefinition
{
    [SerializeField] private string     id = "Main";
    [SerializeField] private string     displayName = "Main";
    [SerializeField] private Vector2Int gridSize = new Vector2Int(6, 6);

    [SerializeField] private ItemCategory[] allowedCategories;
    [SerializeField] private bool quickUse = false;

    public string     Id              => id;
    public string     DisplayName     => displayName;
    public Vector2Int GridSize        => gridSize;
    public ItemCategory[] AllowedCategories => allowedCategories;
    public bool       QuickUse        => quickUse;

    /// <summary>
    /// A null item is refused and a null or empty whitelist admits everything; otherwise the item's
    /// Category must equal one listed entry, the same rule ContainerDefinition.Allows applies to a
    /// whole container.
    /// </summary>
    public bool Allows(Item item)
    {
        if (item == null) return false;
        if (allowedCategories == null || allowedCategories.Length == 0)
            return true;

        for (int i = 0; i < allowedCategories.Length; i++)
        {
            if (item.Category == allowedCategories[i])
                return true;
        }
        return false;
    }
}
