/*
 * ECS component holding a single integer named perFrame.
 */
using Unity.Entities;
using UnityEngine;

public struct SpawnSaturation : IComponentData
{
    public int perFrame;
}
