// Stand-in for Unity's Unity.Entities baking (Baker<T>, the bake step of a SubScene): not Unity's code, written from the game's calls.
// Every authoring MonoBehaviour in the baked hierarchy that has a Baker<ThatType> gets baked; GetEntity gives one entity
// per GameObject, and a GameObject referenced from outside the hierarchy (a prefab) is baked too, its entities tagged Prefab.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities
{
    public abstract class IBaker
    {
        internal Baking baking;
        internal GameObject gameObject;
        internal abstract void BakeObject(Component authoring);

        public Entity GetEntity(TransformUsageFlags flags) => baking.EntityOf(gameObject, flags);
        public Entity GetEntity(GameObject go, TransformUsageFlags flags) => baking.EntityOf(go, flags);
        public Entity GetEntity(Component c, TransformUsageFlags flags) => c == null ? Entity.Null : baking.EntityOf(c.gameObject, flags);

        public void AddComponent<T>(Entity e) where T : struct, IComponentData => baking.em.AddComponent<T>(e);
        public void AddComponent<T>(Entity e, in T data) where T : struct, IComponentData => baking.em.AddComponentData(e, data);
        public DynamicBuffer<T> AddBuffer<T>(Entity e) where T : struct, IBufferElementData => baking.em.AddBuffer<T>(e);
        // Every bake here is a full one: there is no incremental baking whose dependencies would need tracking.
        public T DependsOn<T>(T dependency) where T : UnityEngine.Object => dependency;
    }

    public abstract class Baker<TAuthoring> : IBaker where TAuthoring : Component
    {
        public abstract void Bake(TAuthoring authoring);
        internal override void BakeObject(Component authoring) => Bake((TAuthoring)authoring);
    }

    public static class BakingUtility
    {
        /// <summary>Bakes the authoring components under root into world (default: the default world); returns root's entity.</summary>
        public static Entity Bake(GameObject root, World world = null) =>
            new Baking((world ?? World.DefaultGameObjectInjectionWorld).EntityManager).Run(root);
    }

    internal sealed class Baking
    {
        internal readonly EntityManager em;
        internal readonly List<Entity> made = new List<Entity>();
        readonly Dictionary<GameObject, Entity> entities = new Dictionary<GameObject, Entity>();
        readonly Dictionary<GameObject, bool> members = new Dictionary<GameObject, bool>(); // value: part of a prefab
        readonly Queue<GameObject> todo = new Queue<GameObject>();

        internal Baking(EntityManager em) { this.em = em; }

        internal Entity Run(GameObject root)
        {
            var bakers = new Dictionary<Type, List<Type>>();
            foreach (var t in World.LoadedTypes().Where(t => !t.IsAbstract))
                for (var b = t.BaseType; b != null; b = b.BaseType)
                    if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(Baker<>))
                    {
                        var a = b.GetGenericArguments()[0];
                        if (!bakers.TryGetValue(a, out var list)) bakers[a] = list = new List<Type>();
                        list.Add(t);
                        break;
                    }
            Add(root, false);
            while (todo.Count > 0)
                foreach (var c in todo.Dequeue().GetComponentsInChildren<MonoBehaviour>(true))
                    if (bakers.TryGetValue(c.GetType(), out var list))
                        foreach (var bt in list)
                        {
                            var baker = (IBaker)Activator.CreateInstance(bt, true);
                            baker.baking = this;
                            baker.gameObject = c.gameObject;
                            baker.BakeObject(c);
                        }
            return EntityOf(root, TransformUsageFlags.None);
        }

        void Add(GameObject root, bool prefab)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (!members.ContainsKey(t.gameObject)) members[t.gameObject] = prefab;
            todo.Enqueue(root);
        }

        internal Entity EntityOf(GameObject go, TransformUsageFlags flags)
        {
            if (go == null) return Entity.Null;
            if (!members.ContainsKey(go)) Add(go, true);
            if (!entities.TryGetValue(go, out var e))
            {
                entities[go] = e = em.CreateEntity();
                made.Add(e);
                if (members[go]) em.AddComponent<Prefab>(e);
            }
            if (flags != TransformUsageFlags.None && !em.HasComponent<LocalTransform>(e))
                em.AddComponentData(e, new LocalTransform { Position = go.transform.position, Rotation = go.transform.rotation, Scale = go.transform.lossyScale.x });
            return e;
        }
    }
}
