using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Defines the visual and emotional style of a dialog message.
/// Used to select color, tone, and UI indicators for the player.
/// </summary>
public enum Dialog_Type
{
    /// <summary>
    /// The explicit values keep the stored numbers stable if the members are reordered.
    /// </summary>
    [Tooltip("Displays a basic text message.")]
    text = 0,

    [Tooltip("Displays an informational message.")]
    info = 1,

    [Tooltip("Displays a warning message.")]
    warning = 2,

    [Tooltip("Displays an error message.")]
    error = 3
}
