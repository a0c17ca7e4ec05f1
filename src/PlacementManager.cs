/*
 * Runs one placement session at a time. StartPlacing makes either an existing Item or a new copy
 * of a prefab the preview. Begin moves the preview's whole hierarchy to the Ignore Raycast layer,
 * enables its colliders and the placement action map, and each Update repositions it from the
 * placement origin and checks for overlap again. Confirm leaves the preview where it is and calls
 * Item.Place for an Item; Cancel restores the Item's parent, transform and active state, or
 * destroys the prefab copy. Either way End clears the session state, and Update calls End if the
 * preview was destroyed elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Platzieren von Items und Möbeln: eine Vorschau folgt dem Placement-Origin des Spielers
/// (Raycast nach vorn auf den Boden), lässt sich bei gehaltenem StartRotate drehen und anheben,
/// und ist nur gültig, wo sie keinen anderen Collider überlappt.
/// </summary>
public class PlacementManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. A later duplicate destroys only its own component.
    /// </summary>
    public static PlacementManager Instance { get; private set; }

    /// <summary>
    /// Layer 2 is Unity's built-in Ignore Raycast layer. UpdatePreviewFromOrigin also removes it
    /// from the ray mask, so the rays never hit the preview itself.
    /// </summary>
    private const int IgnoreRaycastLayer = 2; // Vorschau wird von eigenen Raycasts ignoriert

    [Header("Refs")]
    [Tooltip("Wird vom Player gesetzt (Player.OnEnable).")]
    public Transform placementOrigin;
    [SerializeField] private UIPlacementManager placementUI;
    [SerializeField] private UIPlacementWorldSpace worldSpaceUI;

    [Header("Prefabs (Möbel)")]
    [Tooltip("Platzierbare Prefabs; Schlüssel im Lookup ist die Item-ID.")]
    [SerializeField] private List<GameObject> placeablePrefabs = new List<GameObject>();
    /// <summary>
    /// Filled in Awake from placeablePrefabs.
    /// </summary>
    public Dictionary<string, GameObject> prefabLookup = new Dictionary<string, GameObject>();

    [Header("Placement")]
    [SerializeField] private LayerMask placementMask = ~0;
    [SerializeField] private float maxDistance = 5f;
    [SerializeField] private float rotateSpeed = 90f;    // Grad pro Sekunde
    [SerializeField] private float offsetSpeed = 0.5f;   // Meter pro Sekunde
    /// <summary>
    /// heightOffset is clamped between minHeight and maxHeight while it changes.
    /// </summary>
    [SerializeField] private float minHeight = 0f;
    [SerializeField] private float maxHeight = 2f;
    [Tooltip("Berührung innerhalb dieser Haut zählt nicht als Überlappung.")]
    [SerializeField] private float skin = 0.01f;

    [Header("Input Layer (Action Map)")]
    [SerializeField] private PlayerInput playerInput;
    [SerializeField] private string actionMapName = "Placement";

    public bool HasActivePlacement => PreviewInstance != null;
    public Item CurrentItem { get; private set; }
    public GameObject CurrentPrefab { get; private set; }
    public GameObject PreviewInstance { get; private set; }
    public bool IsValidPlacement { get; private set; }

    // Eingabe
    private bool rotating;
    /// <summary>
    /// Each axis holds the last value read from its action, in degrees-per-second units scaled by
    /// rotateSpeed.
    /// </summary>
    private Vector3 rotateInput;   // x = Pitch, y = Yaw, z = Roll
    private float offsetInput;

    // Vorschau-Zustand
    private Vector3 rotationEuler;
    /// <summary>
    /// Extra lift above the hit surface, added after the preview is stood on it.
    /// </summary>
    private float heightOffset;

    // Zustand eines Items vor der Vorschau (für Cancel)
    private Transform itemParent;
    private Vector3 itemLocalPos;
    private Quaternion itemLocalRot;
    private Vector3 itemLocalScale;
    private bool itemActive;
    /// <summary>
    /// The original layer of every object in the preview hierarchy, restored by both Confirm and
    /// Cancel.
    /// </summary>
    private readonly List<KeyValuePair<GameObject, int>> savedLayers = new List<KeyValuePair<GameObject, int>>();
    /// <summary>
    /// The original enabled state of each preview collider. Only Cancel restores it.
    /// </summary>
    private readonly List<KeyValuePair<Collider, bool>> savedColliders = new List<KeyValuePair<Collider, bool>>();

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Debug.LogError("PlacementManager darf nur einmal existieren.");
            Destroy(this);
            return;
        }
        Instance = this;

        foreach (GameObject prefab in placeablePrefabs)
        {
            if (prefab == null) continue;
            Item item = prefab.GetComponent<Item>();
            // The key is the Item's ID if the prefab has an Item with a non-empty ID, otherwise
            // the prefab's name. A duplicate key keeps the later prefab in the list.
            prefabLookup[item != null && !string.IsNullOrEmpty(item.ID) ? item.ID : prefab.name] = prefab;
        }
    }

    private void Update()
    {
        if (!HasActivePlacement)
        {
            // A destroyed preview compares equal to null, but CurrentItem or CurrentPrefab may
            // still be set. End then clears the session and hides the UI.
            if (CurrentItem != null || CurrentPrefab != null) End(); // Vorschau wurde zerstört
            return;
        }

        if (IsRotating())
        {
            // Rotation and height change only while StartRotate is held. For example,
            // rotateInput.y = 1 at 90 degrees per second over a 0.5 s frame adds 45 degrees of
            // yaw.
            rotationEuler += rotateInput * rotateSpeed * Time.deltaTime;
            heightOffset = Mathf.Clamp(heightOffset + offsetInput * offsetSpeed * Time.deltaTime, minHeight, maxHeight);
        }

        UpdatePreviewFromOrigin();
    }

    public bool IsRotating() => rotating && HasActivePlacement;

    #region Start / Ende
    /// <summary>Das Item selbst wird zur Vorschau; Cancel stellt es zurück, Confirm legt es ab (Item.Place).</summary>
    public void StartPlacing(Item item)
    {
        if (item == null) return;
        // A running placement is cancelled first, which returns its item or destroys its copy.
        if (HasActivePlacement) Cancel();

        Transform t = item.transform;
        itemParent = t.parent;
        itemLocalPos = t.localPosition;
        itemLocalRot = t.localRotation;
        itemLocalScale = t.localScale; // das Lösen vom Parent ändert die lokale Skalierung
        itemActive = item.gameObject.activeSelf;

        CurrentItem = item;
        // Detached with its world pose kept, so the preview starts where the item was. The saved
        // local values let Cancel put it back under the old parent.
        t.SetParent(null, true);
        // An inactive item is activated so it is visible and its colliders take part in bounds and
        // overlap.
        if (!item.gameObject.activeSelf) item.gameObject.SetActive(true);
        Begin(item.gameObject);
    }

    /// <summary>Eine Kopie des Prefabs wird zur Vorschau; Confirm lässt sie stehen.</summary>
    public void StartPlacing(GameObject prefab)
    {
        if (prefab == null) return;
        if (HasActivePlacement) Cancel();

        CurrentPrefab = prefab;
        // A new copy for each start. Cancel destroys it; Confirm leaves it standing.
        GameObject preview = Instantiate(prefab);
        if (!preview.activeSelf) preview.SetActive(true);
        Begin(preview);
    }

    private void Begin(GameObject preview)
    {
        PreviewInstance = preview;
        rotating = false;
        rotateInput = Vector3.zero;
        offsetInput = 0f;
        rotationEuler = Vector3.zero;
        heightOffset = 0f;

        // Vorschau auf "Ignore Raycast", Collider an (für Größe und Überlappung)
        savedLayers.Clear();
        // true includes inactive children, so every layer in the hierarchy is saved and later
        // restored.
        foreach (Transform t in preview.GetComponentsInChildren<Transform>(true))
        {
            savedLayers.Add(new KeyValuePair<GameObject, int>(t.gameObject, t.gameObject.layer));
            t.gameObject.layer = IgnoreRaycastLayer;
        }
        savedColliders.Clear();
        foreach (Collider c in preview.GetComponentsInChildren<Collider>(true))
        {
            savedColliders.Add(new KeyValuePair<Collider, bool>(c, c.enabled));
            // Colliders are switched on so bounds and overlap can be measured. Confirm keeps them
            // on, while Cancel restores their saved states.
            c.enabled = true;
        }

        // Enables the action map named actionMapName. End disables it again.
        SetMapEnabled(true);
        // Places the preview right away instead of waiting for the next Update.
        UpdatePreviewFromOrigin();

        if (placementUI != null)
        {
            if (!placementUI.gameObject.activeSelf) placementUI.gameObject.SetActive(true);
            placementUI.Refresh();
        }
        if (worldSpaceUI != null) worldSpaceUI.SetVisible(true);
    }

    /// <summary>Legt die Vorschau an ihrer Stelle ab, wenn sie gültig ist.</summary>
    public void Confirm()
    {
        if (!HasActivePlacement) return;
        // Position and validity are recomputed just before the decision, so the previous frame's
        // result does not decide.
        UpdatePreviewFromOrigin();
        if (!IsValidPlacement)
        {
            Debug.Log("PlacementManager: Hier kann nicht platziert werden.");
            return;
        }

        GameObject preview = PreviewInstance;
        // Layers go back to their saved values, but every collider is left enabled, including any
        // that were disabled before the preview.
        RestoreLayers();
        foreach (Collider c in preview.GetComponentsInChildren<Collider>(true))
            c.enabled = true;

        // An Item is handed to Item.Place with the preview's world position and rotation. A prefab
        // copy needs nothing further.
        if (CurrentItem != null)
            CurrentItem.Place(preview.transform.position, preview.transform.rotation);
        // Prefab: die Vorschau-Kopie bleibt als platziertes Objekt stehen

        End();
    }

    /// <summary>Bricht ab: ein Item kehrt an seinen Platz zurück, eine Prefab-Vorschau wird entfernt.</summary>
    public void Cancel()
    {
        // Without a preview, End still runs, clearing any leftover item or prefab reference and
        // hiding both UIs.
        if (!HasActivePlacement)
        {
            End();
            return;
        }

        RestoreLayers();
        foreach (var entry in savedColliders)
            if (entry.Key != null) entry.Key.enabled = entry.Value;

        if (CurrentItem != null)
        {
            Transform t = CurrentItem.transform;
            // worldPositionStays is false, so the saved local position, rotation and scale apply
            // under the old parent, undoing the scale change from the detach.
            t.SetParent(itemParent, false);
            t.localPosition = itemLocalPos;
            t.localRotation = itemLocalRot;
            t.localScale = itemLocalScale;
            if (CurrentItem.gameObject.activeSelf != itemActive) CurrentItem.gameObject.SetActive(itemActive);
        }
        else
        {
            // Only a prefab copy is destroyed. Cancel never destroys an Item.
            Destroy(PreviewInstance);
        }

        End();
    }

    private void End()
    {
        PreviewInstance = null;
        CurrentItem = null;
        CurrentPrefab = null;
        IsValidPlacement = false;
        rotating = false;
        savedLayers.Clear();
        savedColliders.Clear();
        // The map is disabled and both UIs are hidden on every end, whether the session was
        // confirmed or cancelled.
        SetMapEnabled(false);

        if (placementUI != null) placementUI.gameObject.SetActive(false);
        if (worldSpaceUI != null) worldSpaceUI.SetVisible(false);
    }

    private void RestoreLayers()
    {
        foreach (var entry in savedLayers)
            if (entry.Key != null) entry.Key.layer = entry.Value;
    }

    private void SetMapEnabled(bool enable)
    {
        // Falls back to ControlManager's PlayerInput on first use. If the PlayerInput, its asset
        // or the map is missing, nothing happens.
        if (playerInput == null && ControlManager.instance != null) playerInput = ControlManager.instance.PlayerInput;
        if (playerInput == null || playerInput.actions == null) return;

        InputActionMap map = playerInput.actions.FindActionMap(actionMapName, false);
        if (map == null) return;
        if (enable) map.Enable();
        else map.Disable();
    }
    #endregion

    #region Vorschau
    /// <summary>
    /// Setzt die Vorschau auf den Punkt, den der Placement-Origin nach vorn trifft
    /// (sonst senkrecht unter ihm), stellt sie auf die Fläche und prüft die Überlappung.
    /// </summary>
    public void UpdatePreviewFromOrigin()
    {
        if (!HasActivePlacement) return;

        Transform origin = placementOrigin != null ? placementOrigin : transform;
        // Removes the Ignore Raycast bit from the mask, so both rays skip the preview even when
        // placementMask includes that layer.
        int mask = placementMask.value & ~(1 << IgnoreRaycastLayer);

        Vector3 point = origin.position;
        // The forward ray is tried first, then a ray straight down from the origin. If neither
        // hits within maxDistance, the point stays at the origin's own position.
        if (Physics.Raycast(new Ray(origin.position, origin.forward), out RaycastHit hit, maxDistance, mask))
            point = hit.point;
        else if (Physics.Raycast(new Ray(origin.position, Vector3.down), out RaycastHit floor, maxDistance, mask))
            point = floor.point;

        Transform preview = PreviewInstance.transform;
        // Yaw follows the origin's facing, with pitch and roll of the origin ignored. The user's
        // rotation is applied on top in the preview's local frame.
        preview.rotation = Quaternion.Euler(0f, origin.eulerAngles.y, 0f) * Quaternion.Euler(rotationEuler);
        preview.position = point;
        // Without this sync, TryGetBounds could still report the bounds from before the move.
        Physics.SyncTransforms(); // die Collider-Bounds folgen dem bewegten Transform erst nach dem Sync

        // Auf die Fläche stellen: Unterkante der Collider auf den Treffpunkt, dann die Höhe
        bool hasBounds = TryGetBounds(out Bounds bounds);
        // For example, a hit point at y = 1.0 with the colliders' lowest point at 0.8 gives a lift
        // of 0.2 plus heightOffset, so the collider bottom rests on the hit surface.
        float lift = (hasBounds ? point.y - bounds.min.y : 0f) + heightOffset;
        preview.position = point + Vector3.up * lift;
        // The bounds were measured before the lift, so they are shifted by the same amount instead
        // of being measured again.
        bounds.center += Vector3.up * lift; // die Collider sind mitgewandert

        // A preview with no enabled colliders is always valid, since there is nothing to test.
        IsValidPlacement = !hasBounds || !Overlaps(bounds);
    }

    private bool TryGetBounds(out Bounds bounds)
    {
        bounds = default;
        bool found = false;
        // Inactive children are not searched, and disabled colliders are skipped. Every
        // world-space box is merged into one axis-aligned box.
        foreach (Collider c in PreviewInstance.GetComponentsInChildren<Collider>())
        {
            if (!c.enabled) continue;
            if (!found) bounds = c.bounds;
            else bounds.Encapsulate(c.bounds);
            found = true;
        }
        return found;
    }

    /// <summary>Überlappt die Vorschau (abzüglich der Haut) einen fremden Collider?</summary>
    private bool Overlaps(Bounds bounds)
    {
        Vector3 e = bounds.extents;
        // For example, an extent of 0.5 with a skin of 0.01 tests 0.49, so surfaces that only
        // touch are not counted.
        Vector3 half = new Vector3(Mathf.Max(0f, e.x - skin), Mathf.Max(0f, e.y - skin), Mathf.Max(0f, e.z - skin));

        Transform own = PreviewInstance.transform;
        // The box is tested unrotated, matching the axis-aligned bounds. Colliders on the preview
        // or its children are skipped; any other enabled collider makes the placement invalid.
        foreach (Collider c in Physics.OverlapBox(bounds.center, half))
        {
            if (c == null || !c.enabled) continue;
            if (c.transform == own || c.transform.IsChildOf(own)) continue;
            return true;
        }
        return false;
    }
    #endregion

    #region Input (PlayerInput-Events der Action Map "Placement")
    public void OnStartRotate(InputAction.CallbackContext context)
    {
        // performed sets the flag and canceled clears it. Other phases leave it unchanged.
        if (context.performed) rotating = true;
        else if (context.canceled) rotating = false;
    }

    /// <summary>
    /// Each value holds until its action is canceled, which resets it to zero and stops the
    /// rotation or lift on that axis.
    /// </summary>
    public void OnPlacementRotateX(InputAction.CallbackContext context) => rotateInput.x = context.canceled ? 0f : context.ReadValue<float>();
    public void OnPlacementRotateY(InputAction.CallbackContext context) => rotateInput.y = context.canceled ? 0f : context.ReadValue<float>();
    public void OnPlacementRotateZ(InputAction.CallbackContext context) => rotateInput.z = context.canceled ? 0f : context.ReadValue<float>();
    public void OnPlacementOffset(InputAction.CallbackContext context) => offsetInput = context.canceled ? 0f : context.ReadValue<float>();

    public void OnPlacementConfirm(InputAction.CallbackContext context)
    {
        // Only the performed phase acts, so one press confirms once. Confirm still rejects an
        // invalid spot.
        if (context.performed && HasActivePlacement) Confirm();
    }

    public void OnPlacementCancel(InputAction.CallbackContext context)
    {
        // Only the performed phase acts, and only while a preview exists.
        if (context.performed && HasActivePlacement) Cancel();
    }
    #endregion
}
