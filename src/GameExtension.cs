using UnityEngine;

/// <summary>
/// Erweiterungen für GameObject (Sichtbarkeit, Inspektor) und Ergebnis-Dialoge von Interaktionen.
/// </summary>
public static class GameExtension
{
    /// <summary>
    /// True, wenn das Objekt aktiv ist, im Sichtkegel der Spielkamera liegt
    /// und kein anderer (Nicht-Trigger-)Collider die Sichtlinie zur Kamera verdeckt.
    /// </summary>
    public static bool IsVisible(this GameObject obj)
    {
        if (obj == null || !obj.activeInHierarchy) return false;

        Camera cam = GameManager.instance != null ? GameManager.instance.Cam : null;
        if (cam == null) cam = Camera.main;
        if (cam == null) return false;

        // 1) Sichtkegel (vor der Kamera, innerhalb FOV/Aspect)
        Transform camTransform = cam.transform;
        Vector3 dir = obj.transform.position - camTransform.position;
        float z = Vector3.Dot(dir, camTransform.forward);
        if (z <= 0f) return false;
        float halfH = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
        if (Mathf.Abs(Vector3.Dot(dir, camTransform.up)) > halfH || Mathf.Abs(Vector3.Dot(dir, camTransform.right)) > halfH * cam.aspect)
            return false;

        // 2) Sichtlinie: der erste Treffer muss das Objekt selbst sein (oder dessen Bridge)
        if (Physics.Raycast(new Ray(camTransform.position, dir), out RaycastHit hit, dir.magnitude, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            Transform t = hit.collider.transform;
            if (t == obj.transform || t.IsChildOf(obj.transform)) return true;
            if (hit.collider.TryGetComponent<InteractableBridge>(out var bridge) && bridge.Target != null)
                return bridge.Target.gameObject == obj;
            return false;
        }
        return true;
    }

    /// <summary>Öffnet das Objekt im Inspector (Vollbild) und die zugehörige Inspector-UI.</summary>
    public static void Inspect(this GameObject obj)
    {
        if (obj == null) return;
        if (Inspector.instance == null || UI_Inspector.instance == null)
        {
            Debug.LogWarning("Inspect: Kein Inspector / UI_Inspector in der Szene.");
            return;
        }
        if (Inspector.instance.busy) return;

        Inspector.instance.Inspect(obj);
        UI_Inspector.instance.Inspect(false);
    }

    /// <summary>
    /// Meldet das Ergebnis einer Aktion über das DialogSystem:
    /// Erfolg → completion-Text der Interaction, sonst deren error-Text.
    /// </summary>
    public static bool SendDialog(this bool success, Interaction interaction)
    {
        var dialogs = DialogSystem.instance;
        if (interaction == null || dialogs == null) return success;

        string text = success ? interaction.info_text.completion : interaction.info_text.error;
        if (!string.IsNullOrEmpty(text))
            dialogs.SendDialog(text, success ? Dialog_Type.text : Dialog_Type.error);
        return success;
    }
}
