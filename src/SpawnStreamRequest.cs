/*
 * Streaming spawn data: prefab, remaining count, area center and radius, rate, cooldown, and hover
 * and flying offsets.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public struct SpawnStreamRequest : IComponentData
{
    public Entity Prefab;
    public int Remaining;
    public float3 Center;
    public float Radius;
    public float Rate;
    public float Cooldown;
    public float HoverOffsetY;
    public float FlyingOffsetY;
}
