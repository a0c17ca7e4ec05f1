/*
 * ECS component holding a base's integer health and climb speed.
 */
using Unity.Entities;

public struct Base : IComponentData
{
    public int health;
    public float climbSpeed;
}
