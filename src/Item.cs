using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Grid inventory item. Getters clamp the serialized size and stack values to at least 1.
/// </summary>
public class Item : MonoBehaviour
{
    [Header("Meta")]
    [SerializeField] private string id;
    [SerializeField] private string displayName;
    [TextArea][SerializeField] private string description;
    [SerializeField] private Texture2D icon;
    [SerializeField] private Texture2D iconIso;

    [Header("Inventory Settings")]
    [SerializeField] private int width = 1;
    [SerializeField] private int height = 1;

    [SerializeField] private int stackMax = 1;
    [SerializeField] private int stackSize = 1;

    [SerializeField] private ItemCategory category;

    // Gewicht (pro Stück)
    [SerializeField] private float weightPerUnit = 0f;

    [Header("Grid Runtime State")]
    [SerializeField] private Vector2Int gridPos;   // Top-Left
    [SerializeField] private bool rotated;         // 90° gedreht?
    [SerializeField] private GridContainer currentContainer;

    // Welche Section innerhalb des Containers beansprucht das Item?
    [SerializeField] private string sectionId = "Main";

    // Getter/Setter
    public string ID => id;
    public string DisplayName => displayName;
    public string Description => description;
    public Texture2D Icon => icon;
    public Texture2D IconIso => iconIso;
    public ItemCategory Category => category;
    public int Width => Mathf.Max(1, width);
    public int Height => Mathf.Max(1, height);
    public int StackMax => Mathf.Max(1, stackMax);

    /// <summary>
    /// The field may be out of range. Add and remove work from this clamped value.
    /// </summary>
    public int StackSize => Mathf.Clamp(stackSize, 0, StackMax);

    // Gewicht gesamt = Stückzahl * Gewicht/Stück
    public float WeightTotal => StackSize * Mathf.Max(0f, weightPerUnit);
    public float WeightPerUnit => weightPerUnit;

    public bool IsStackable => StackMax > 1;
    public bool IsFull => StackSize >= StackMax;
    public bool IsEmpty => StackSize <= 0;

    // Anzeige-/Greifmaße (rotationsbewusst)
    public int W => Rotated ? Height : Width;
    public int H => Rotated ? Width : Height;

    public Vector2Int GridPos => gridPos;
    public bool Rotated => rotated;
    public GridContainer Container => currentContainer;

    // Komfort-Property (null-sicher → "Main")
    public string SectionId => string.IsNullOrEmpty(sectionId) ? "Main" : sectionId;

    // Basic Interactions
    [Space(20)]
    [Header("Basic Item Interaction")]
    [SerializeField] private Interaction inspect;
    [SerializeField] private Interaction placing;
    [SerializeField] private Interaction taking;
    public Interaction Taking { get => taking; }
    public Interaction Inspect { get => inspect; }
    public Interaction Placing { get => placing; }

    private void Awake()
    {
        if (displayName == "" || displayName == null)
        {
            displayName = gameObject.name;
        }
    }
    private void OnEnable()
    {
        // Entferne (Clone) aus dem Namen hier, wenn gespawnt, um lookups beim taking aus den Containern zu vermeiden
        gameObject.name = gameObject.name.Replace("(Clone)", "");
    }

    /// <summary>
    /// Setzt den Inventar-Status des Items: Container, Grid-Position und Rotation.
    /// </summary>
    /// <param name="container">Ziel‐Container im Inventar</param>
    /// <param name="pos">Top‐Left im Grid</param>
    /// <param name="rotated">90° gedreht?</param>
    public void SetGridState(GridContainer container, Vector2Int pos, bool rotated)
    {
        // Keeps the current section.
        SetGridState(container,pos, rotated, sectionId);
    }
    // Überladung mit Section
    public void SetGridState(GridContainer container, Vector2Int pos, bool rotated, string section)
    {
        // Reparents only when the container changes, without keeping world position. A null
        // container leaves the parent as it is.
        if (currentContainer != container)
        {
            currentContainer = container;
            if (currentContainer != null)
                transform.SetParent(currentContainer.transform, false);
        }
        gridPos = pos;
        this.rotated = rotated;
        sectionId = string.IsNullOrEmpty(section) ? "Main" : section;
    }

    /// <summary>
    /// Löscht den Grid‐Status (bei Drop außerhalb oder Destroy).
    /// </summary>
    public void ClearGridState()
    {
        currentContainer = null;
        gridPos = default;
        rotated = false;
        sectionId = "Main";
    }

    /// <summary>
    /// Fügt dem Item einen Betrag hinzu, bis StackMax erreicht ist.
    /// Gibt die Menge zurück, die tatsächlich hinzugefügt wurde.
    /// </summary>
    public int AddToStack(int amount)
    {
        // Non-stackable items never grow. Example: stack 7 of 10, adding 5 adds 3.
        if (!IsStackable || amount <= 0) return 0;

        int canAdd = Mathf.Min(amount, StackMax - StackSize);
        stackSize += canAdd;
        return canAdd;
    }

    /// <summary>
    /// Nimmt einen Betrag vom Item ab, höchstens die vorhandene Menge.
    /// Gibt die tatsächlich abgezogene Menge zurück.
    /// </summary>
    public int RemoveFromStack(int amount)
    {
        if (amount <= 0) return 0;

        int removed = Mathf.Min(amount, StackSize);
        stackSize -= removed;
        return removed;
    }
    /// <summary>
    /// Generiert ein Icon in iso Perspektive für dieses Item.
    /// </summary>
    public async void GenerateIcon()
    {
        // iconIso is set only once the capture completes, after this method returns.
        iconIso = await Inspector.instance.CaptureIcon(gameObject, false, true);
    }
    /// <summary>
    /// Setzt das Iso-Icon direkt.
    /// </summary>
    public void SetIconIso(Texture2D icon) => iconIso = icon;
    /// <summary>
    /// Setzt das Icon direkt.
    /// </summary>
    public void SetIcon(Texture2D icon) => this.icon = icon;
    /// <summary>
    /// Liefert den Anzeigenamen, ersatzweise den Namen des GameObjects.
    /// </summary>
    public string GetName() {
        if (displayName == null || displayName == "")
        { return gameObject.name; }
        else
            return displayName;
    }
    public void Place(Vector3 position, Quaternion rotation)
    {
        var inv = (GameManager.instance != null && GameManager.instance.defaultInventory != null)
            ? GameManager.instance.defaultInventory
            : PlayerInventory.instance;

        if (inv != null)
        {
            // Item garantiert aus dem (ggf. versteckten) BG-Root lösen
            inv.DetachFromInventory(this);
        }
        else if (Container != null) // Fallback falls kein Player-Inventory verfügbar ist
        {
            Container.Remove(this);
        }

        // Moves to the scene root keeping world pose, then applies the requested pose.
        transform.SetParent(null, true);
        transform.position = position;
        transform.rotation = rotation;
        if (!gameObject.activeSelf) gameObject.SetActive(true);
    }

    public void OnPlace() {
        PlacementManager manager = PlacementManager.Instance;
        if (manager == null)
        { Debug.LogError("PlacementManager.Instance ist null – ist der Manager in der Szene?"); }
        else
            manager.StartPlacing(this);
    }
    public void OnInspect() {
        gameObject.Inspect();
    }

    public void OnTake()
    {
        // Captured first because Take can shrink or destroy this stack.
        int count = stackSize;
        // TryTake gives the "no space" message without side effects. Take can still fail
        // afterwards.
        if (TryTake(GameManager.instance.defaultInventory) && Take())
        {
            UIDialogSystem.Instance.SendDialog($"Picking up {count} {displayName}", Dialog_Type.text);
        }
        else
        {
            UIDialogSystem.Instance.SendDialog("Not enough space in Inventory", Dialog_Type.error);
        }
    }
    /// <summary>
    /// Versucht das Item in den Spieler‐Taschen zu verstauen,
    /// entfernt es aus dem aktuellen Container und deaktiviert es.
    /// </summary>
    public bool Take()
    {
        var inv = GameManager.instance.defaultInventory;
        if (inv == null)
        {
            Debug.LogWarning("Take(): Kein PlayerInventory verfügbar!");
            return false;
        }

        // 0) Wenn das Item explizit ausrüstbar ist → direkt anlegen versuchen

        var wearable = GetComponent<Wearable>();
        if (wearable != null)
        {
            var slot = wearable.Slot;
            // Equips only into an empty slot. If EquipAtSlot fails, the item has already left its
            // container and goes on to the normal search.
            if (inv.CanEquipAtSlot(slot, this) && inv.Get(slot) == null)
            {
                
                // aus aktuellem Container lösen
                if (Container != null) Container.Remove(this);
                if (!gameObject.activeSelf) gameObject.SetActive(true);

                if (inv.EquipAtSlot(slot, this))
                    return true;
                // wenn Equip scheitert, fällt es unten in die normale Inventarsuche
            }
        }
        // 1) Ziel-Container in definierter Reihenfolge
        var primary = inv.GetPlayerPouch();
        var belt = inv.GetContainer(EquipmentSlot.Belt);
        var backpack = inv.GetContainer(EquipmentSlot.Backpack);
        var sidePouch = inv.GetContainer(EquipmentSlot.SidePouch);

        // Search order is pouch, belt, backpack, side pouch. Missing containers are null and
        // skipped.
        var targetContainers = new[] { primary, belt, backpack, sidePouch };

        // 2) Stackable: versuche zuerst aufzustocken
        if (IsStackable)
        {
            foreach (var c in targetContainers)
            {
                if (c == null) continue;
                var allSections = c.Sections;
                for (int s = 0; s < allSections.Count; s++)
                {
                    var secItems = allSections[s].items; // GridContainer.Section.items
                    for (int i = 0; i < secItems.Count; i++)
                    {
                        Item existing = secItems[i];
                        if (existing == null) continue;
                        if (existing.ID != ID) continue;   // nur gleiche Items
                        if (existing.IsFull) continue;     // schon voll

                        // Example: own 8, existing 6/10 adds 4, leaving 4 here to merge or place
                        // further. A full merge destroys this object.
                        int added = existing.AddToStack(StackSize);
                        if (added > 0)
                        {
                            // nur teilweise aufgestockt: der Rest wird weiter verstaut
                            if (added < StackSize) { RemoveFromStack(added); continue; }
                            // eigenes Item wird vollständig weggelegt
                            if (Container != null) Container.Remove(this);
                            Destroy(gameObject);
                            return true;
                        }
                    }
                }
            }
        }

        // 3) Nicht-stackbar oder kein Stack zum Aufstocken:
        //    Suche freie Zelle in den Containern (inkl. Rotation) & platzieren
        foreach (var c in targetContainers)
        {
            if (c == null) continue;
            // The item is hidden before TryPlace and reactivated if placing fails, then the next
            // container is tried.
            if (c.TryFindSpot(this, out string foundSection, out Vector2Int pos, out bool rot))
            {
                // aus aktuellem Container entfernen
                if (Container != null) Container.Remove(this);

                // Item im Weltgraph "hide"
                gameObject.SetActive(false);

                // Zielplatzierung
                if (c.TryPlace(this, foundSection, pos, rot))
                {
                    return true;
                }
                else
                {
                    // Falls das Platzieren scheitert: Item wieder aktivieren
                    Debug.LogWarning("Take(): Platz gefunden, aber TryPlace() schlug fehl.");
                    gameObject.SetActive(true);
                }
            }
        }

        Debug.Log("Take(): Kein Platz in den Player-Containern!");
        // Partial merges done above are kept even though the call returns false.
        return false;
    }
    /// <summary>
    /// Prüft ob ein Item in die Taschen gepackt werden kann, versucht aber nicht es einzupacken
    /// </summary>
    public bool TryTake(PlayerInventory inv)
    {

        if (inv == null) return false;

        // 0) equip versuchen
        var wearable = GetComponent<Wearable>();
        if (wearable != null)
        {
            var slot = wearable.Slot;
            if (inv.CanEquipAtSlot(slot, this) && inv.Get(slot) == null)
                return true;
        }

        // 1) Ziel-Container (Reihenfolge)
        var primary = inv.GetPlayerPouch();
        var belt = inv.GetContainer(EquipmentSlot.Belt);
        var backpack = inv.GetContainer(EquipmentSlot.Backpack);
        var sidePouch = inv.GetContainer(EquipmentSlot.SidePouch);

        var targetContainers = new[] { primary, belt, backpack, sidePouch };

        // 2) Stackable → aufstocken möglich?
        if (IsStackable)
        {
            foreach (var c in targetContainers)
            {
                if (c == null) continue;
                var allSections = c.Sections;
                for (int s = 0; s < allSections.Count; s++)
                {
                    var secItems = allSections[s].items; // GridContainer.Section.items
                    for (int i = 0; i < secItems.Count; i++)
                    {
                        Item existing = secItems[i];
                        if (existing == null) continue;
                        if (existing.ID != ID) continue;   // nur gleiche Items
                        if (existing.IsFull) continue;     // schon voll

                        return true;
                    }
                }
            }
        }

        // 3) irgendwo ein freier Platz?
        foreach (var c in targetContainers)
        {
            if (c == null) continue;
            if (c.TryFindSpot(this, out _, out _, out _))
            {
                return true;
            }
        }

        //  Kein Platz
        return false;
    }
}
