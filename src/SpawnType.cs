using Unity.Entities;
using UnityEngine;

/// <summary>
/// Enum for the three different types of unit Spawner 
/// </summary>
public enum SpawnType { Enemy, Unit, Neutral }
