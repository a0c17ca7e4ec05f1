using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Raster-Container (Tasche) mit einer oder mehreren Sections.
/// - Vorlage: ContainerProfile (mehrere Sections) oder ContainerDefinition (eine Section "Main")
/// - Jede Section hält ihre Items; die Belegung ergibt sich aus GridPos/W/H der Items
/// - Platzieren/Verschieben/Entfernen halten den Grid-Status des Items (SetGridState/ClearGridState) aktuell
/// </summary>
public class GridContainer : MonoBehaviour
{
    /// <summary>
    /// Ein Abschnitt des Containers (Vorlage: ContainerSectionDefinition).
    /// </summary>
    [Serializable]
    public class Section
    {
        [SerializeField] private string id = "Main";
        [SerializeField] private Vector2Int size = new Vector2Int(6, 6);
        [SerializeField] private ItemCategory[] allowedCategories;
        [SerializeField] private bool quickUse;

        // Items dieser Section (Top-Left = Item.GridPos)
        public List<Item> items = new List<Item>();

        public string Id => string.IsNullOrEmpty(id) ? "Main" : id;
        public Vector2Int Size => size;
        public bool QuickUse => quickUse;
        // Anzahl der (nicht zerstörten) Items
        public int Count
        {
            get
            {
                int n = 0;
                foreach (var item in items)
                    if (item != null) n++;
                return n;
            }
        }

        public Section() { } // für die Serialisierung

        public Section(string id, Vector2Int size, ItemCategory[] allowedCategories, bool quickUse)
        {
            this.id = id;
            this.size = size;
            this.allowedCategories = allowedCategories;
            this.quickUse = quickUse;
        }

        /// <summary>Darf die Kategorie des Items in diese Section? (leer = alles erlaubt)</summary>
        public bool Allows(Item item)
            => item != null && (allowedCategories == null || allowedCategories.Length == 0 || Array.IndexOf(allowedCategories, item.Category) >= 0);

        /// <summary>
        /// Liegt der Footprint ganz im Raster und überlappt kein anderes Item? (das Item selbst zählt nicht)
        /// </summary>
        public bool IsFree(Item item, Vector2Int pos, bool rotated)
        {
            int w = rotated ? item.Height : item.Width;
            int h = rotated ? item.Width : item.Height;
            if (pos.x < 0 || pos.y < 0 || pos.x + w > size.x || pos.y + h > size.y)
                return false;

            foreach (var other in items)
            {
                if (other == null || other == item) continue; // zerstörte Items belegen nichts
                Vector2Int o = other.GridPos;
                if (pos.x < o.x + other.W && o.x < pos.x + w && pos.y < o.y + other.H && o.y < pos.y + h)
                    return false;
            }
            return true;
        }
    }

    [Header("Vorlage (für Container, die in der Szene liegen)")]
    [SerializeField] private ContainerProfile profile;
    [SerializeField] private ContainerDefinition definition;
    [SerializeField] private string containerId;

    [Header("Runtime")]
    [SerializeField] private List<Section> sections = new List<Section>();

    public IReadOnlyList<Section> Sections => sections;

    private void Awake()
    {
        // In der Szene platzierter Container (z. B. Player-Pouch): aus der Vorlage bauen,
        // sofern noch nicht per Initialize() aufgebaut.
        if (sections.Count > 0) return;
        if (profile != null) Initialize(profile, containerId);
        else if (definition != null) Initialize(definition, containerId);
    }

    /// <summary>Baut die Sections aus einem ContainerProfile (Index 0 = Main).</summary>
    public void Initialize(ContainerProfile profile, string id)
    {
        this.profile = profile;
        containerId = string.IsNullOrEmpty(id) && profile != null ? profile.ContainerId : id;
        ResetSections();
        if (profile == null) return;
        foreach (var def in profile.Sections)
        {
            if (def != null)
                sections.Add(new Section(def.Id, def.GridSize, def.AllowedCategories, def.QuickUse));
        }
    }

    /// <summary>Baut eine einzelne Section "Main" aus einer ContainerDefinition (null = 6x6, alles erlaubt).</summary>
    public void Initialize(ContainerDefinition definition, string id)
    {
        this.definition = definition;
        containerId = id;
        ResetSections();
        if (definition != null)
            sections.Add(new Section("Main", definition.GridSize, definition.AllowedCategories, definition.QuickUse));
        else
            sections.Add(new Section("Main", new Vector2Int(6, 6), null, false));
    }

    private void ResetSections()
    {
        foreach (var sec in sections)
            foreach (var item in sec.items)
                if (item != null && item.Container == this) item.ClearGridState();
        sections.Clear();
    }

    /// <summary>Section per Id; "Main"/leer liefert ersatzweise die erste Section.</summary>
    public Section GetSection(string id)
    {
        for (int i = 0; i < sections.Count; i++)
        {
            if (sections[i].Id == id) return sections[i];
        }
        if ((string.IsNullOrEmpty(id) || id == "Main") && sections.Count > 0)
            return sections[0];
        return null;
    }

    /// <summary>
    /// Sucht den ersten freien Platz (Section-Reihenfolge, Zeile für Zeile) in einer Section,
    /// die die Kategorie erlaubt. Gedreht nur, wenn ungedreht in der Section nichts passt.
    /// </summary>
    public bool TryFindSpot(Item item, out string section, out Vector2Int pos, out bool rotated)
    {
        section = null;
        pos = default;
        rotated = false;
        if (item == null) return false;

        foreach (var sec in sections)
        {
            if (!sec.Allows(item)) continue;
            for (int r = 0; r < 2; r++)
            {
                bool rot = r == 1;
                if (rot && item.Width == item.Height) break;
                for (int y = 0; y < sec.Size.y; y++)
                {
                    for (int x = 0; x < sec.Size.x; x++)
                    {
                        var p = new Vector2Int(x, y);
                        if (!sec.IsFree(item, p, rot)) continue;
                        section = sec.Id;
                        pos = p;
                        rotated = rot;
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Legt das Item an pos in die Section (Kategorie erlaubt, im Raster, keine Überlappung).
    /// Liegt es schon in einem Container, wird es erst bei Erfolg dort herausgenommen.
    /// </summary>
    public bool TryPlace(Item item, string sectionId, Vector2Int pos, bool rotated)
    {
        if (item == null) return false;
        var sec = GetSection(sectionId);
        if (sec == null || !sec.Allows(item) || !sec.IsFree(item, pos, rotated))
            return false;

        // aus der bisherigen Section lösen (auch aus einem anderen Container)
        if (item.Container != null && item.Container != this)
            item.Container.Remove(item);
        foreach (var s in sections)
            s.items.Remove(item);

        sec.items.Add(item);
        item.SetGridState(this, pos, rotated, sec.Id);
        return true;
    }

    /// <summary>Verschiebt/dreht ein Item innerhalb seiner aktuellen Section.</summary>
    public bool TryMove(Item item, Vector2Int pos, bool rotated)
    {
        if (item == null || item.Container != this) return false;
        return TryPlace(item, item.SectionId, pos, rotated);
    }

    /// <summary>Verschiebt ein Item dieses Containers in eine andere Section.</summary>
    public bool TryMoveToSection(Item item, string sectionId, Vector2Int pos, bool rotated)
    {
        if (item == null || item.Container != this) return false;
        return TryPlace(item, sectionId, pos, rotated);
    }

    /// <summary>Nimmt das Item aus dem Container und löscht seinen Grid-Status.</summary>
    public bool Remove(Item item)
    {
        if (item == null) return false;
        bool removed = false;
        foreach (var s in sections)
            removed |= s.items.Remove(item);
        if (item.Container == this)
        {
            item.ClearGridState();
            removed = true;
        }
        return removed;
    }
}
