using UnityEngine;

/// <summary>
/// Hilfen rund um den Mauszeiger.
/// </summary>
public static class MouseUtility
{
    /// <summary>Zeiger anzeigen und freigeben (z. B. für UI-Fenster).</summary>
    public static void EnsureMouseVisible()
    {
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }
}
