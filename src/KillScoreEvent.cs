/*
 * ECS component carrying one integer score value for a kill.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public struct KillScoreEvent : IComponentData
{
    public int value;
}
