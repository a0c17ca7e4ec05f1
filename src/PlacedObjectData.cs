using System;
using UnityEngine;

/// <summary>
/// Holds the saved state of a placed object: prefab id, position and rotation.
/// </summary>
[Serializable]
public class PlacedObjectData
{
    public string prefabID;        // identifier for the prefab
    public Vector3 position;
    public Quaternion rotation;

    /// <summary>
    /// Kept out of serialization. It refers to the live object only while the game runs.
    /// </summary>
    [NonSerialized] public GameObject instance; // runtime reference
}
