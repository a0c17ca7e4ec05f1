/*
 * Keeps a single ControlManager. On Awake it claims the static instance, falls back to the scene's
 * first PlayerInput, and records the settings' sensitivity as the reset default. On Start it loads
 * the saved sensitivity and binding overrides. Rebinding, reset and load all act on one actions
 * asset: the PlayerInput's if it has one, otherwise the InputSettings'. Each completed rebind and
 * each reset saves sensitivity X, sensitivity Y and the overrides JSON in that order through the
 * FileManager, and loading reads them back in the same order.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Steuerung: Maus-Sensibilität, Tastenbelegung (Rebinding) und deren Speicherung.
/// Die Overrides werden als JSON zusammen mit der Sensibilität über den FileManager gespeichert.
/// </summary>
public class ControlManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. A later ControlManager destroys only its own component and leaves
    /// the first instance in place.
    /// </summary>
    public static ControlManager instance;

    [Header("Refs")]
    [SerializeField] private InputSettings settings;
    [SerializeField] private PlayerInput playerInput;

    [Header("Save/Load")]
    [SerializeField] private FileManager fileManager = new FileManager();

    public InputSettings Settings => settings;
    public PlayerInput PlayerInput => playerInput;

    // Werkseinstellung der Sensibilität (für ResetToDefault)
    private float defaultSensX = 1f, defaultSensY = 1f;

    /// <summary>Das benutzte Actions-Asset: das des PlayerInput, sonst das der InputSettings.</summary>
    private InputActionAsset Actions
    {
        get
        {
            // Prefers the PlayerInput's asset, so overrides land on the actions that drive input.
            // Returns null when neither source has an asset, and then every lookup and save step
            // skips the asset.
            if (playerInput != null && playerInput.actions != null) return playerInput.actions;
            return settings != null ? settings.inputActions : null;
        }
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.LogError("ControlManager darf nur einmal existieren.");
            Destroy(this);
            return;
        }
        instance = this;

        if (playerInput == null) playerInput = FindFirstObjectByType<PlayerInput>();
        if (settings != null)
        {
            // The settings' sensitivity at Awake, before Start loads the file, becomes what
            // ResetToDefault restores.
            defaultSensX = settings.CameraSensX;
            defaultSensY = settings.CameraSensY;
        }
    }

    private void Start()
    {
        // Start runs after every Awake in the scene, so playerInput and the recorded defaults are
        // already set before saved values are applied.
        LoadCustomMapping();
    }

    public void SetMouseSensitivity(float camX, float camY)
    {
        if (settings != null) settings.SetSensitivity(camX, camY);
    }

    /// <summary>
    /// Startet das interaktive Rebinding für den Eintrag; die nächste Eingabe wird das neue Binding.
    /// Danach wird gespeichert und onComplete aufgerufen.
    /// </summary>
    public void RebindAction(InputBindingEntry entry, Action onComplete)
    {
        InputAction action = FindAction(entry.mapName, entry.actionName);
        if (action == null)
        {
            Debug.LogWarning($"ControlManager: Aktion {entry.mapName}/{entry.actionName} nicht gefunden.");
            return;
        }

        // With BindingPart.None this picks the first binding that is not part of a composite. Any
        // other part picks the composite part whose name equals the enum name in lowercase.
        int index = GetBindingIndex(action, entry.bindingPart);
        if (index < 0)
        {
            Debug.LogWarning($"ControlManager: Kein Binding ({entry.bindingPart}) für {entry.actionName}.");
            return;
        }

        // Eine aktive Aktion kann nicht umgelegt werden
        bool wasEnabled = action.enabled;
        // wasEnabled keeps the prior state so the completion callback restores it. An action that
        // was disabled stays disabled.
        if (wasEnabled) action.Disable();

        // The operation runs over later frames. The next input becomes the binding; then the
        // callback disposes the operation, restores the enabled state and saves, and only after
        // that calls onComplete.
        action.PerformInteractiveRebinding(index)
            .OnComplete(operation =>
            {
                operation.Dispose();
                if (wasEnabled) action.Enable();
                SaveCustomMapping();
                onComplete?.Invoke();
            })
            .Start();
    }

    /// <summary>Alle Overrides entfernen, Sensibilität zurücksetzen und speichern.</summary>
    public void ResetToDefault()
    {
        InputActionAsset asset = Actions;
        // Overrides are removed from the live asset first, so the save that follows writes an
        // empty override set next to the default sensitivity.
        if (asset != null) asset.RemoveAllBindingOverrides();
        SetMouseSensitivity(defaultSensX, defaultSensY);
        SaveCustomMapping();
    }

    /// <summary>Anzeigetext des Haupt-Bindings (kein Composite-Teil) einer Aktion.</summary>
    public BindingInfo GetBindingInfo(string mapName, string actionName)
    {
        // "?" is what callers get when the action is missing or has no bindings.
        BindingInfo info = new BindingInfo { bindingDisplay = "?" };

        InputAction action = FindAction(mapName, actionName);
        if (action == null || action.bindings.Count == 0) return info;

        int index = GetBindingIndex(action, BindingPart.None);
        // If every binding belongs to a composite, GetBindingIndex returns -1 and index 0 is shown
        // instead.
        info.bindingDisplay = action.GetBindingDisplayString(index >= 0 ? index : 0);
        return info;
    }

    #region Save/Load
    /// <summary>
    /// async void, so callers cannot await the save. All values are read before SaveAsync, and the
    /// write order X, Y, overrides is the layout LoadCustomMapping reads.
    /// </summary>
    public async void SaveCustomMapping()
    {
        InputActionAsset asset = Actions;
        string overrides = asset != null ? asset.SaveBindingOverridesAsJson() : string.Empty;
        float sensX = settings != null ? settings.CameraSensX : defaultSensX;
        float sensY = settings != null ? settings.CameraSensY : defaultSensY;

        await fileManager.SaveAsync(writer =>
        {
            writer.Write(sensX);
            writer.Write(sensY);
            // A null string is written as empty, because BinaryWriter.Write(string) throws on
            // null.
            writer.Write(overrides ?? string.Empty);
        });
    }

    public async void LoadCustomMapping()
    {
        // Without a file, the current sensitivity and bindings stay unchanged.
        if (!fileManager.Exists)
        {
            Debug.Log("No control settings file found, using defaults.");
            return;
        }

        // The defaults stand if reading stops early. FileManager catches EndOfStreamException, so
        // a truncated file keeps only the fields read before the end.
        float sensX = defaultSensX, sensY = defaultSensY;
        string overrides = string.Empty;

        await fileManager.LoadAsync(reader =>
        {
            sensX = reader.ReadSingle();
            sensY = reader.ReadSingle();
            overrides = reader.ReadString();
        });

        SetMouseSensitivity(sensX, sensY);
        InputActionAsset asset = Actions;
        // An empty overrides string is skipped, which leaves the current bindings untouched.
        if (asset != null && !string.IsNullOrEmpty(overrides))
            asset.LoadBindingOverridesFromJson(overrides);
    }
    #endregion

    private InputAction FindAction(string mapName, string actionName)
    {
        InputActionAsset asset = Actions;
        if (asset == null || string.IsNullOrEmpty(actionName)) return null;

        // With a map name, the lookup first searches inside that map. If the map or the action in
        // it is missing, it falls back to an asset-wide search by action name.
        if (!string.IsNullOrEmpty(mapName))
        {
            InputActionMap map = asset.FindActionMap(mapName, false);
            InputAction inMap = map != null ? map.FindAction(actionName, false) : null;
            if (inMap != null) return inMap;
        }

        return asset.FindAction(actionName, false);
    }

    /// <summary>None: erstes Binding, das kein Composite-Teil ist; sonst der Composite-Teil gleichen Namens.</summary>
    private int GetBindingIndex(InputAction action, BindingPart part)
    {
        // The enum name in lowercase is compared with the name of each composite-part binding.
        string partName = part.ToString().ToLower();
        for (int i = 0; i < action.bindings.Count; i++)
        {
            var b = action.bindings[i];
            if (part == BindingPart.None && !b.isPartOfComposite) return i;
            if (part != BindingPart.None && b.isPartOfComposite && b.name == partName) return i;
        }
        // -1 means no binding matched. RebindAction then logs a warning and returns.
        return -1;
    }
}
