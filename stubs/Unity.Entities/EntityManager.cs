// Stand-in for Unity's Unity.Entities (EntityManager, EntityQuery, DynamicBuffer): not Unity's code, written from the game's calls.
// Components live per entity in a dictionary keyed by type (structs boxed, buffers as List<T>).
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    public sealed class EntityManager
    {
        readonly SortedDictionary<int, Dictionary<Type, object>> entities = new SortedDictionary<int, Dictionary<Type, object>>();
        int next = 1;
        public World World { get; }
        internal EntityManager(World world) { World = world; }

        Dictionary<Type, object> Of(Entity e) =>
            Exists(e) ? entities[e.Index] : throw new ArgumentException($"{e} does not exist");

        /// <summary>
        /// Every entity here has Version 1, and indices come from a counter that never goes back,
        /// so a destroyed entity stays gone; Unity reuses indices and raises the version instead.
        /// </summary>
        public bool Exists(Entity e) => e.Version == 1 && entities.ContainsKey(e.Index);

        public Entity CreateEntity(params ComponentType[] types)
        {
            var e = new Entity { Index = next++, Version = 1 };
            entities[e.Index] = new Dictionary<Type, object>();
            foreach (var t in types) AddComponent(e, t);
            return e;
        }

        public bool AddComponent(Entity e, ComponentType t)
        {
            var c = Of(e);
            if (c.ContainsKey(t.Type)) return false;
            c[t.Type] = typeof(IBufferElementData).IsAssignableFrom(t.Type)
                ? Activator.CreateInstance(typeof(List<>).MakeGenericType(t.Type))
                : Activator.CreateInstance(t.Type);
            return true;
        }

        public bool AddComponent<T>(Entity e) => AddComponent(e, typeof(T));

        public bool AddComponentData<T>(Entity e, T data) where T : struct, IComponentData
        {
            var c = Of(e);
            bool added = !c.ContainsKey(typeof(T));
            c[typeof(T)] = data;
            return added;
        }

        public void SetComponentData<T>(Entity e, T data) where T : struct, IComponentData
        {
            var c = Of(e);
            if (!c.ContainsKey(typeof(T))) throw new ArgumentException($"{e} has no {typeof(T).Name}");
            c[typeof(T)] = data;
        }

        public T GetComponentData<T>(Entity e) where T : struct, IComponentData =>
            Of(e).TryGetValue(typeof(T), out var v) ? (T)v : throw new ArgumentException($"{e} has no {typeof(T).Name}");

        public bool HasComponent<T>(Entity e) => Exists(e) && entities[e.Index].ContainsKey(typeof(T));
        public bool HasBuffer<T>(Entity e) where T : struct, IBufferElementData => HasComponent<T>(e);

        public DynamicBuffer<T> AddBuffer<T>(Entity e) where T : struct, IBufferElementData
        {
            var list = new List<T>();
            Of(e)[typeof(T)] = list;
            return new DynamicBuffer<T>(list);
        }

        public DynamicBuffer<T> GetBuffer<T>(Entity e) where T : struct, IBufferElementData =>
            Of(e).TryGetValue(typeof(T), out var v) ? new DynamicBuffer<T>((List<T>)v) : throw new ArgumentException($"{e} has no buffer {typeof(T).Name}");

        public void DestroyEntity(Entity e) { if (Exists(e)) entities.Remove(e.Index); }
        public void DestroyEntity(EntityQuery q) { foreach (var e in q.Matches()) entities.Remove(e.Index); }

        /// <summary>
        /// Queries here leave out only Prefab entities and work out their matches again on each
        /// call; Unity also leaves out Disabled entities unless the query names Disabled.
        /// </summary>
        public EntityQuery CreateEntityQuery(params ComponentType[] types) => new EntityQuery(this, types);

        /// <summary>Entities having all the types; baked prefabs only if the query names Prefab (as in Unity).</summary>
        internal List<Entity> Match(Type[] all) =>
            entities.Where(kv => all.All(kv.Value.ContainsKey) && (!kv.Value.ContainsKey(typeof(Prefab)) || all.Contains(typeof(Prefab))))
                .Select(kv => new Entity { Index = kv.Key, Version = 1 }).ToList();

        internal void Clear() => entities.Clear();
    }

    public struct EntityQuery : IDisposable
    {
        readonly EntityManager em;
        readonly Type[] all;
        internal EntityQuery(EntityManager em, ComponentType[] types) { this.em = em; all = types.Select(t => t.Type).ToArray(); }

        internal List<Entity> Matches() => em == null ? new List<Entity>() : em.Match(all);

        public int CalculateEntityCount() => Matches().Count;
        public bool IsEmpty => CalculateEntityCount() == 0;
        public bool IsEmptyIgnoreFilter => IsEmpty;

        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(Matches().ToArray(), allocator);

        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : struct, IComponentData
        {
            var m = em;
            return new NativeArray<T>(Matches().Select(e => m.GetComponentData<T>(e)).ToArray(), allocator);
        }

        public Entity GetSingletonEntity()
        {
            var m = Matches();
            if (m.Count != 1) throw new InvalidOperationException($"GetSingletonEntity: {m.Count} entities match the query, not 1");
            return m[0];
        }

        public bool TryGetSingleton<T>(out T value) where T : struct, IComponentData
        {
            var m = Matches();
            value = m.Count == 1 ? em.GetComponentData<T>(m[0]) : default;
            return m.Count == 1;
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Wraps the entity's stored List, so a buffer stays usable after entities are added or
    /// changed; Unity invalidates a DynamicBuffer after such structural changes.
    /// </summary>
    public struct DynamicBuffer<T> where T : struct
    {
        readonly List<T> items;
        internal DynamicBuffer(List<T> items) { this.items = items; }

        public bool IsCreated => items != null;
        public int Length => items.Count;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public int Add(T item) { items.Add(item); return items.Count - 1; }
        public void Clear() => items.Clear();
    }
}
