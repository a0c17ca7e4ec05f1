/*
 * Economy asset that only wraps one ResourceBundle.
 */
using UnityEngine;

[CreateAssetMenu(
    fileName = "ResourcePreset",
    menuName = "Economy/Resource Preset",
    order = 0
)]
public class ResourcePreset : ScriptableObject
{
    public ResourceBundle resources;
}
