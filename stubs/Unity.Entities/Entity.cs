// Stand-in for Unity's Unity.Entities (Entity, component kinds, ComponentType, Hash128): not Unity's code, written from the game's calls.
using System;

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;
        public static Entity Null => default;
        public bool Equals(Entity o) => Index == o.Index && Version == o.Version;
        public override bool Equals(object o) => o is Entity e && Equals(e);
        public override int GetHashCode() => Index * 397 ^ Version;
        public static bool operator ==(Entity a, Entity b) => a.Equals(b);
        public static bool operator !=(Entity a, Entity b) => !a.Equals(b);
        public override string ToString() => $"Entity({Index}:{Version})";
    }

    public interface IComponentData { }
    public interface IBufferElementData { }

    /// <summary>Marks a baked prefab entity: queries skip it unless they name it; Instantiate drops it.</summary>
    public struct Prefab : IComponentData { }

    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class InternalBufferCapacityAttribute : Attribute
    {
        public readonly int Capacity;
        public InternalBufferCapacityAttribute(int capacity) { Capacity = capacity; }
    }

    /// <summary>Only declared by the game (TrailBlob).</summary>
    public struct BlobString { }

    public struct ComponentType
    {
        public enum AccessMode { ReadWrite, ReadOnly }
        public Type Type;
        public AccessMode AccessModeType;
        public static ComponentType ReadOnly<T>() => new ComponentType { Type = typeof(T), AccessModeType = AccessMode.ReadOnly };
        public static implicit operator ComponentType(Type t) => new ComponentType { Type = t };
    }

    /// <summary>
    /// Only None and Dynamic are declared here; Unity's TransformUsageFlags has further flags such
    /// as Renderable and WorldSpace, which bakers cannot pass in this stub.
    /// </summary>
    [Flags]
    public enum TransformUsageFlags { None = 0, Dynamic = 2 }

    public struct Hash128 : IEquatable<Hash128>
    {
        public uint x, y, z, w;
        public Hash128(uint x, uint y, uint z, uint w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public bool IsValid => (x | y | z | w) != 0;
        internal static Hash128 New()
        {
            var b = Guid.NewGuid().ToByteArray();
            return new Hash128(BitConverter.ToUInt32(b, 0), BitConverter.ToUInt32(b, 4), BitConverter.ToUInt32(b, 8), BitConverter.ToUInt32(b, 12));
        }
        public bool Equals(Hash128 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
        public override string ToString() => $"{x:x8}{y:x8}{z:x8}{w:x8}";
    }
}
