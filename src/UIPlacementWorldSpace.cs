/*
 * Keeps a world-space UI Toolkit panel over the object being placed, sized to its footprint and
 * labelled with the pitch, yaw and roll keys. While the panel is visible, Update resolves the
 * current source each frame. A new source re-reads the bindings and forces a resize; otherwise the
 * panel is resized only when the measured size moves by a millimetre or more. The size comes from
 * the Size of a snapshot_data component and is scaled by pixelsPerMeter plus padding. The stored
 * height lifts the panel to half the object's height above the pivot. EnsureInit must run before
 * root is touched, which is why OnEnable and SetVisible call it first.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.InputSystem;

[RequireComponent(typeof(UIDocument))]
public class UIPlacementWorldSpace : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private PlacementManager placementManager;
    [SerializeField] private PlayerInput playerInput;

    [Header("Pivot (World Position Source)")]
    [SerializeField] private Transform positionPivot;

    // If enabled, rotation is inherited from pivot (plus optional offset).
    // If disabled, WorldSpace UI stays fixed in world rotation.
    [SerializeField] private bool followPivotRotation = true;

    // (pitch, yaw, roll)
    [Header("Pivot Rotation Offset (Euler, in Degrees)")]
    [SerializeField] private Vector3 rotationOffsetEuler = Vector3.zero;

    [Header("Input Layer (Action Map)")]
    [SerializeField] private string actionMapName = "Placement";

    [Header("Action Names (Input System)")]
    [SerializeField] private string pitchAction = "PlacementRotateX";
    [SerializeField] private string yawAction = "PlacementRotateY";
    [SerializeField] private string rollAction = "PlacementRotateZ";

    [Header("UXML Label Names")]
    [SerializeField] private string pitchNegLabelName = "PitchNeg";
    [SerializeField] private string pitchPosLabelName = "PitchPos";
    [SerializeField] private string yawNegLabelName = "YawNeg";
    [SerializeField] private string yawPosLabelName = "YawPos";
    [SerializeField] private string rollNegLabelName = "RollNeg";
    [SerializeField] private string rollPosLabelName = "RollPos";

    /// <summary>
    /// Any Behaviour assigned here is enabled only while the panel is visible.
    /// </summary>
    [Header("Optional: WorldSpace Event Handler (falls vorhanden)")]
    [SerializeField] private Behaviour worldSpaceEventHandler;

    [Header("Sizing (XZ only)")]
    [SerializeField] private int pixelsPerMeter = 300;
    /// <summary>
    /// Minimum pixel size for each side, and also the whole panel size when there is no source.
    /// </summary>
    [SerializeField] private Vector2 minSizePx = new Vector2(64f, 64f);
    /// <summary>
    /// Applied as a factor of (1 + padding) to both pixel sides after the pixelsPerMeter scaling.
    /// </summary>
    [Range(0f, 1f)]
    [Tooltip("Prozentualer Padding-Aufschlag auf Breite/Höhe. 0.15 = +15%")]
    [SerializeField] private float padding = 0.15f;

    private UIDocument ui;
    private VisualElement root;

    private Label pitchNeg, pitchPos;
    private Label yawNeg, yawPos;
    private Label rollNeg, rollPos;

    /// <summary>
    /// Source seen on the previous Update; a different object, including a change to or from null,
    /// triggers a binding refresh and a forced resize.
    /// </summary>
    private GameObject lastSource;
    /// <summary>
    /// Last applied footprint in meters, compared against new measurements with a 0.001 tolerance;
    /// it is reset to zero when there is no source.
    /// </summary>
    private Vector2 lastFootprintMeters;
    /// <summary>
    /// Also drives the vertical offset in SyncPose, so with no source the panel sits at the pivot
    /// itself.
    /// </summary>
    private float lastHeightMeters;

    private bool initialized;
    /// <summary>
    /// Gates Update, so a hidden panel neither follows the pivot nor resizes.
    /// </summary>
    private bool visible;

    private void Awake()
    {
        ui = GetComponent<UIDocument>();

        if (placementManager == null)
            placementManager = PlacementManager.Instance;

        if (playerInput == null)
            playerInput = FindFirstObjectByType<PlayerInput>();
    }

    private void OnEnable()
    {
        EnsureInit();
        // Every enable starts the panel hidden, so a caller must call SetVisible(true) to show it.
        SetVisible(false);
    }

    private void EnsureInit()
    {
        if (initialized && root == ui.rootVisualElement) return; // ein neu gebauter Baum braucht neue Labels

        root = ui.rootVisualElement;

        pitchNeg = root.Q<Label>(pitchNegLabelName);
        pitchPos = root.Q<Label>(pitchPosLabelName);

        yawNeg = root.Q<Label>(yawNegLabelName);
        yawPos = root.Q<Label>(yawPosLabelName);

        rollNeg = root.Q<Label>(rollNegLabelName);
        rollPos = root.Q<Label>(rollPosLabelName);

        // Only the root itself ignores pointer picking; child elements keep their own picking
        // modes.
        root.pickingMode = PickingMode.Ignore;

        RefreshBindings();
        ForceResize(force: true);

        initialized = true;
    }

    public void SetPivot(Transform pivot)
    {
        // Passing null returns to the fallback of the preview instance's transform.
        positionPivot = pivot;
    }

    public void SetVisible(bool state)
    {
        EnsureInit();
        visible = state;

        root.style.display = state ? DisplayStyle.Flex : DisplayStyle.None;

        if (worldSpaceEventHandler != null)
            worldSpaceEventHandler.enabled = state;

        if (state)
        {
            RefreshBindings();
            ForceResize(force: true);
            // Places the panel at once rather than waiting for the next Update.
            SyncPose();
        }
    }

    private void Update()
    {
        if (!visible) return;

        var src = GetCurrentSource();
        if (src != lastSource)
        {
            lastSource = src;
            RefreshBindings();
            ForceResize(force: true);
        }
        else
        {
            ForceResize(force: false);
        }

        SyncPose();
    }

    private void SyncPose()
    {
        var pivot = GetPivot();
        if (pivot == null) return;

        // Ebene auf halber Höhe des Footprints
        Vector3 pos = pivot.position + Vector3.up * (lastHeightMeters * 0.5f);

        Quaternion rotOffset = Quaternion.Euler(rotationOffsetEuler);

        // Rotation: entweder mitnehmen (+ Offset) oder fix lassen (+ Offset)
        if (followPivotRotation)
        {
            // The offset is multiplied on the right, so it rotates in the pivot's local frame.
            transform.SetPositionAndRotation(pos, pivot.rotation * rotOffset);
        }
        else
        {
            transform.position = pos;
            // With a zero offset the panel keeps the identity world rotation whatever the pivot
            // does.
            transform.rotation = rotOffset;
        }
    }

    private Transform GetPivot()
    {
        if (positionPivot != null)
            return positionPivot;

        if (placementManager != null && placementManager.PreviewInstance != null)
            return placementManager.PreviewInstance.transform;

        return null;
    }

    /// <summary>
    /// Priority order: the current item's GameObject, then the current prefab, then the preview
    /// instance.
    /// </summary>
    private GameObject GetCurrentSource()
    {
        if (placementManager == null) return null;

        if (placementManager.CurrentItem != null)
            return placementManager.CurrentItem.gameObject;

        if (placementManager.CurrentPrefab != null)
            return placementManager.CurrentPrefab;

        return placementManager.PreviewInstance;
    }

    public void RefreshBindings()
    {
        // Without a PlayerInput or an actions asset, all six labels read "?".
        if (playerInput == null || playerInput.actions == null)
        {
            SetAxisLabels(pitchNeg, pitchPos, "?", "?");
            SetAxisLabels(yawNeg, yawPos, "?", "?");
            SetAxisLabels(rollNeg, rollPos, "?", "?");
            return;
        }

        SetAxisFromAction(pitchAction, pitchNeg, pitchPos);
        SetAxisFromAction(yawAction, yawNeg, yawPos);
        SetAxisFromAction(rollAction, rollNeg, rollPos);
    }

    /// <summary>
    /// If neither composite part is found, both labels show the display string of binding 0, or "?"
    /// when the action has no bindings. If only one part is found, the other label is left empty.
    /// </summary>
    private void SetAxisFromAction(string actionName, Label neg, Label pos)
    {
        var action = FindActionInMap(actionName);
        if (action == null)
        {
            SetAxisLabels(neg, pos, "?", "?");
            return;
        }

        string negStr = GetCompositePartDisplay(action, "negative");
        string posStr = GetCompositePartDisplay(action, "positive");

        if (string.IsNullOrEmpty(negStr) && string.IsNullOrEmpty(posStr))
        {
            string all = action.bindings.Count > 0 ? action.GetBindingDisplayString(0) : "?";
            SetAxisLabels(neg, pos, all, all);
            return;
        }

        SetAxisLabels(neg, pos, negStr, posStr);
    }

    /// <summary>
    /// Searches only actionMapName, with no fallback to the whole asset, so a missing map gives "?"
    /// labels.
    /// </summary>
    private InputAction FindActionInMap(string actionName)
    {
        var asset = playerInput.actions;
        var map = asset.FindActionMap(actionMapName, throwIfNotFound: false);
        if (map == null) return null;

        return map.FindAction(actionName, throwIfNotFound: false);
    }

    private string GetCompositePartDisplay(InputAction action, string partName)
    {
        for (int i = 0; i < action.bindings.Count; i++)
        {
            var b = action.bindings[i];
            if (!b.isPartOfComposite) continue;

            if (!string.Equals(b.name, partName, System.StringComparison.OrdinalIgnoreCase))
                continue;

            return action.GetBindingDisplayString(i);
        }

        // The empty string, rather than "?", lets SetAxisFromAction detect that a part is absent.
        return "";
    }

    private void SetAxisLabels(Label neg, Label pos, string n, string p)
    {
        if (neg != null) neg.text = n;
        if (pos != null) pos.text = p;
    }

    /// <summary>
    /// When no snapshot_data is found, or its size is near zero, the method returns early and the
    /// previous size stays. Example: a Size.z of 0.5 m at 300 px/m with 0.15 padding gives max(64,
    /// 0.5·300·1.15) = 172.5 px of width.
    /// </summary>
    private void ForceResize(bool force)
    {
        var source = GetCurrentSource();
        if (source == null)
        {
            ApplyPxSize(minSizePx.x, minSizePx.y);
            lastFootprintMeters = Vector2.zero;
            lastHeightMeters = 0f;
            return;
        }

        if (!TryGetSnapshotData(source, out Vector3 sizeMeters))
            return;

        // Footprint nur aus X/Z in Meter
        float footprintX = Mathf.Max(0.01f, Mathf.Abs(sizeMeters.z));
        float footprintZ = Mathf.Max(0.01f, Mathf.Abs(sizeMeters.x));

        // The object height sets only the vertical offset, never the pixel size.
        float height = Mathf.Max(0.01f, Mathf.Abs(sizeMeters.y));

        Vector2 footMeters = new Vector2(footprintX, footprintZ);

        bool xzSame =
            Mathf.Abs(footMeters.x - lastFootprintMeters.x) < 0.001f &&
            Mathf.Abs(footMeters.y - lastFootprintMeters.y) < 0.001f;

        bool ySame = Mathf.Abs(height - lastHeightMeters) < 0.001f;

        if (!force && xzSame && ySame)
            return;

        lastFootprintMeters = footMeters;
        lastHeightMeters = height;

        float mult = 1f + padding;

        float widthPx = Mathf.Max(minSizePx.x, footprintX * pixelsPerMeter * mult);
        float heightPx = Mathf.Max(minSizePx.y, footprintZ * pixelsPerMeter * mult);

        ApplyPxSize(widthPx, heightPx);
    }

    private void ApplyPxSize(float widthPx, float heightPx)
    {
        // Plain floats convert to pixel lengths on the root element.
        root.style.width = widthPx;
        root.style.height = heightPx;
    }

    /// <summary>
    /// Searches inactive children as well. A squared magnitude of 0.0001 or less counts as no data;
    /// for example (0.005, 0.005, 0.005) gives 7.5e-5.
    /// </summary>
    private bool TryGetSnapshotData(GameObject source, out Vector3 sizeMeters)
    {
        sizeMeters = default;

        var snap = source.GetComponentInChildren<snapshot_data>(true);
        if (snap == null) return false;

        sizeMeters = snap.Size;
        return sizeMeters.sqrMagnitude > 0.0001f;
    }
}
