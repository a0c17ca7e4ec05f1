using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Beschreibt eine "Tasche" mit mehreren Abschnitten (Sections).
/// Die erste Section (Index 0) wird als Main verwendet.
/// </summary>
[CreateAssetMenu(menuName = "Inventory/Container Profile")]
public class ContainerProfile : ScriptableObject
{
    [SerializeField] private string containerId = "Player.Pouch";
    [SerializeField] private string displayName = "Container Profile";
    [SerializeField] private List<ContainerSectionDefinition> sections = new List<ContainerSectionDefinition>();

    public string ContainerId => containerId;
    public string DisplayName => displayName;
    /// <summary>
    /// Returned as IReadOnlyList, so callers see the authored order but cannot add or remove
    /// sections through this property.
    /// </summary>
    public IReadOnlyList<ContainerSectionDefinition> Sections => sections;
}
