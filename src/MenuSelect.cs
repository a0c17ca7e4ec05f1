/*
 * Enum naming four menu screens, with MainMenu first as the zero default.
 */
using TMPro;
using Unity.Entities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public enum MenuSelect
{
    MainMenu,
    Options,
    Research,
    Debug
}
