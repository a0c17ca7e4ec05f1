/*
 * Interaction data for the editor: a serializable set of message strings, one per interaction
 * phase, plus bit-flag settings for progress display and inspection, and a state enum. The Tooltip
 * attributes only describe; the integer values carry the meaning. Flag values combine by bitwise
 * OR, so progressbar, useText and showPercen together give 1 + 8 + 16 = 25, and a single setting
 * is tested by masking its bit.
 */
using Unity.Entities;
using UnityEngine;

[System.Serializable]
public struct InteractionInfo
{
    [Tooltip("General information about the interaction.")]
    public string general;

    [Tooltip("Tooltip text for displaying additional information.")]
    public string tooltip;

    [Tooltip("Information displayed on the progress bar.")]
    public string progressBar;

    [Tooltip("Completion message displayed after progress is finished.")]
    public string completion;

    [Tooltip("Message displayed when the interaction is canceling.")]
    public string canceling;

    [Tooltip("Message displayed when the interaction is canceled.")]
    public string cancel;

    [Tooltip("Message displayen when the interaction failed")]
    public string error;
}

/// <summary>
/// Each setting is one bit, so any mix fits in one int; progressbar with showComplete is 1 | 32 =
/// 33.
/// </summary>
[System.Flags]
public enum Progress_Setting
{
    [Tooltip("Show ProgressBar")]
    progressbar = 1 << 0,   // 1

    [Tooltip("Save progression on cancel")]
    progression = 1 << 1,   // 2

    [Tooltip("Use ColorGrading for progress display")]
    useGrading = 1 << 2,    // 4

    [Tooltip("Display info_text[2] on the ProgressBar")]
    useText = 1 << 3,       // 8

    [Tooltip("Show percentage on the ProgressBar")]
    showPercen = 1 << 4,    // 16

    [Tooltip("Show info_text[3] on completion or info_text[4] on canceling")]
    showComplete = 1 << 5,  // 32

    [Tooltip("Prevents cancellation of the interaction")]
    nocancel = 1 << 6       // 64
}

/// <summary>
/// Three independent inspection bits; all three set gives 1 | 2 | 4 = 7.
/// </summary>
[System.Flags]
public enum Inspector_Properties
{
    [Tooltip("Enable light during inspection")]
    light = 1 << 0,  // 1

    [Tooltip("Enable background during inspection")]
    background = 1 << 1,  // 2

    [Tooltip("Automatically fill inspector details")]
    autofill = 1 << 2   // 4
}

/// <summary>
/// States use separate bits like the flag enums, with none as zero, so locked and hidden together
/// would be 1 | 4 = 5.
/// </summary>
public enum Inter_State
{
    [Tooltip("No special state applied.")]
    none = 0,

    [Tooltip("The interaction is locked and cannot be accessed.")]
    locked = 1 << 0,  // 1

    [Tooltip("The interaction is disabled and not usable.")]
    disabled = 1 << 1,  // 2

    [Tooltip("The interaction is hidden from the user.")]
    hidden = 1 << 2   // 4
}
