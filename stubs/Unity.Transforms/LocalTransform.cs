// Stand-in for Unity's Unity.Transforms (LocalTransform): not Unity's code, written from the game's calls.
// Baking gives it to entities asked for with TransformUsageFlags.Dynamic; nothing moves it but the game.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct LocalTransform : IComponentData
    {
        public float3 Position;
        public quaternion Rotation;
        public float Scale;
    }
}
