/*
 * Inventory-menu asset describing one container grid: name, size (6×6 by default), an optional
 * category whitelist and a quick-use flag, which Allows checks items against.
 */
using UnityEngine;

/// <summary>
/// Definition eines "Containers" – z. B. Belt, Backpack, SidePouch, PouchX.
/// </summary>
[CreateAssetMenu(menuName = "Inventory/Container Definition")]
public class ContainerDefinition : ScriptableObject
{
    [SerializeField] private string     displayName = "Container";
    [SerializeField] private Vector2Int gridSize = new Vector2Int(6, 6);

    [SerializeField] private ItemCategory[] allowedCategories;
    [SerializeField] private bool quickUse = false;

    public string     DisplayName    => displayName;
    public Vector2Int GridSize       => gridSize;
    public ItemCategory[] AllowedCategories => allowedCategories;
    public bool       QuickUse       => quickUse;

    /// <summary>
    /// Returns false for a null item and true when the whitelist is null or empty; otherwise an
    /// item passes only if its Category equals one of the listed entries, checked in order.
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
