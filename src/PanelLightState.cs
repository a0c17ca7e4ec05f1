using Unity.Entities;
using UnityEngine;

/// <summary>
/// 
/// PanelLightState
/// 
/// This component describes what lighting state the panel is in.
/// 
/// </summary>

[System.Flags]
public enum PanelLightState : byte
{
    /// <summary>
    /// Flags stored in a byte. Several states can be set at once, up to 15.
    /// </summary>
    None = 0,
    Ready = 1 << 0,  // green
    Offline = 1 << 1,    // red     
    InUse = 1 << 2,  // orange
    Powered = 1 << 3 // yellow		
}
