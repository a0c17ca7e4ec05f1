/*
 * ECS component holding a single float climb speed, like Base's field.
 */
using Unity.Entities;

public struct BaseWall : IComponentData
{
    public float climbSpeed;
}
