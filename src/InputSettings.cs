using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

/// <summary>
/// Einträge wie "Walk", "Fire" bzw. Move-Varianten (teilweise)
/// </summary>
[System.Serializable]
public class InputBindingEntry
{
    /// <summary>
    /// Must match an action name in the InputActionAsset. One action may have several entries that
    /// differ by bindingPart, as "Lean" does, so find an entry by action and bindingPart together.
    /// The list initializer only seeds new assets; saved assets keep their serialized list.
    /// </summary>
    public string        actionName;     // z.B. "Walk"
    public string        displayName;    // UI: "Walk"
    public string        mapName;        // z.B. "Player"

    // Entscheidet, welchen Teil des Bindings wir abfragen
    public BindingPart bindingPart = BindingPart.None;
}

/// <summary>
/// Zentrale Objekt für Control-Einstellungen: Maus-Sensibilität, Key-Bindings.
/// Bildet die Aktionen des InputActionAsset auf InputBindingEntry im UI ab.
/// </summary>
[CreateAssetMenuAttribute(fileName = "InputSettings", menuName = "Settings/InputSettings")]
public class InputSettings : ScriptableObject
{
    public InputActionAsset inputActions; // das bestehende Input-Actions-Asset
    
    [SerializeField] private float cameraMouseSensitivityX = 1f; // Horizontal
    [SerializeField] private float cameraMouseSensitivityY = 1f; // Vertikal

    /// <summary>
    /// Liste für eine UI, welche die Bindings als einzelne Einträge darstellt und anpassbar macht, z. B via Binding-UI.
    /// </summary>
    public List<InputBindingEntry> buttonBindings = new List<InputBindingEntry>
    {
        new InputBindingEntry { actionName = "Pause",           displayName = "Pause" },
        new InputBindingEntry { actionName = "Inventory",       displayName = "Open Inventory" },
        new InputBindingEntry { actionName = "Jump",            displayName = "Jump" },
        new InputBindingEntry { actionName = "Crouch",          displayName = "Crouch" },
        new InputBindingEntry { actionName = "Walk",            displayName = "Walk" },
        new InputBindingEntry { actionName = "Sprint",          displayName = "Sprint" },
        new InputBindingEntry { actionName = "Crawl",           displayName = "Crawl" },
        new InputBindingEntry { actionName = "Interaction",     displayName = "Interaction" },
        new InputBindingEntry { actionName = "QuickInteract",   displayName = "Quick Interact" },
        new InputBindingEntry { actionName = "Lean",            displayName = "Lean Left",  bindingPart = BindingPart.Negative },
        new InputBindingEntry { actionName = "Lean",            displayName = "Lean Right", bindingPart = BindingPart.Positive },
        new InputBindingEntry { actionName = "Fire",            displayName = "Fire" },
        new InputBindingEntry { actionName = "Reload",          displayName = "Reload" },
        new InputBindingEntry { actionName = "EquipPrimaryA",   displayName = "Equip the Object in Primary Slot A" },
        new InputBindingEntry { actionName = "EquipPrimaryB",   displayName = "Equip the Object in Primary Slot B" },
        new InputBindingEntry { actionName = "EquipSecondaryA", displayName = "Equip the Object in Secondary Slot A" },
        new InputBindingEntry { actionName = "EquipSecondaryB", displayName = "Equip the Object in Secondary Slot B" }
    };

    public float CameraSensX => cameraMouseSensitivityX;
    public float CameraSensY => cameraMouseSensitivityY;

    /// <summary>
    /// Values are stored exactly as given, with no clamping, so zero or negative values pass
    /// through. Changes made in the editor's play mode persist on the asset.
    /// </summary>
    public void SetSensitivity(float camX, float camY)
    {
        cameraMouseSensitivityX = camX;
        cameraMouseSensitivityY = camY;
    }
    
    /// <summary>
    /// Sucht die InputAction mit dem angegebenen Namen und legt das neue Binding
    /// als Override darüber. Unbekannte Aktionen werden ignoriert.
    /// </summary>
    public void Rebind(string actionName, InputBinding newBinding)
    {
        // With throwIfNotFound false, an unknown name returns null instead of throwing.
        // inputActions itself must be assigned before this is called.
        var action = inputActions.FindAction(actionName, false);
        if (action != null)
        {
            // The override lives on the in-memory action; nothing here saves it.
            action.ApplyBindingOverride(newBinding);
        
        }
    }
}
