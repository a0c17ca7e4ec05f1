/*
 * Seven named binding parts, with None as the zero default.
 */
using UnityEngine;

public enum BindingPart
{
    None,
    Negative,
    Positive,
    Up,
    Down,
    Left,
    Right
}
