// Stand-in for Unity's Unity.Entities.EntityCommandBuffer: not Unity's code, written from the game's calls.
// Commands are recorded in order and run by Playback; entities it creates are placeholders until then.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    public class EntityCommandBuffer : IDisposable
    {
        readonly List<Action<EntityManager, Dictionary<int, Entity>>> commands = new List<Action<EntityManager, Dictionary<int, Entity>>>();
        int created;

        public EntityCommandBuffer(Allocator allocator) { }

        static Entity Real(Entity e, Dictionary<int, Entity> made) => e.Index < 0 ? made[e.Index] : e;

        public Entity CreateEntity()
        {
            var e = new Entity { Index = -++created, Version = 1 };
            commands.Add((em, made) => made[e.Index] = em.CreateEntity());
            return e;
        }

        public void AddComponent<T>(Entity e, T data) where T : struct, IComponentData =>
            commands.Add((em, made) => em.AddComponentData(Real(e, made), data));

        public void Playback(EntityManager em)
        {
            var made = new Dictionary<int, Entity>();
            foreach (var c in commands) c(em, made);
        }

        public void Dispose() => commands.Clear();

        /// <summary>Records into the same buffer; the sort key is ignored (everything runs on one thread, in order).</summary>
        public struct ParallelWriter
        {
            readonly EntityCommandBuffer ecb;
            internal ParallelWriter(EntityCommandBuffer ecb) { this.ecb = ecb; }
            public Entity CreateEntity(int sortKey) => ecb.CreateEntity();
            public void AddComponent<T>(int sortKey, Entity e, T data) where T : struct, IComponentData => ecb.AddComponent(e, data);
        }
    }
}
