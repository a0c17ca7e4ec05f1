// Stand-in for Unity's Unity.Entities (World, WorldUnmanaged, SystemBase): not Unity's code, written from the game's calls.
// ResetDefault / Update are called by the stand-in's frame loop (UnityEngine.Engine).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Unity.Entities
{
    public class World : IDisposable
    {
        public static World DefaultGameObjectInjectionWorld { get; set; }

        public string Name { get; }
        public bool IsCreated { get; private set; } = true;
        public EntityManager EntityManager { get; }
        public WorldUnmanaged Unmanaged => new WorldUnmanaged(this);

        readonly List<SystemBase> systems = new List<SystemBase>();
        /// <summary>Work run at the start of the next Update (the bake step of enabled SubScenes).</summary>
        internal readonly List<Action> pending = new List<Action>();

        public World(string name) { Name = name; EntityManager = new EntityManager(this); }

        public T GetExistingSystemManaged<T>() where T : SystemBase => systems.OfType<T>().FirstOrDefault();

        /// <summary>Disposes the old default world and makes a new one with one instance of every SystemBase class loaded.</summary>
        public static void ResetDefault()
        {
            DefaultGameObjectInjectionWorld?.Dispose();
            var world = new World("Default World");
            DefaultGameObjectInjectionWorld = world;
            var types = LoadedTypes().Where(t => t.IsSubclassOf(typeof(SystemBase)) && !t.IsAbstract && !t.ContainsGenericParameters);
            // Systems run in ordinal order of their full type name; Unity orders them by system
            // groups and UpdateBefore/UpdateAfter attributes, which this stub does not read.
            foreach (var t in types.OrderBy(t => t.FullName, StringComparer.Ordinal)) world.systems.Add((SystemBase)Activator.CreateInstance(t, true));
            foreach (var s in world.systems) { s.World = world; UnityEngine.Engine.Safe(s.Create); }
        }

        /// <summary>Types of the stand-in and of the loaded assemblies that use it.</summary>
        internal static IEnumerable<Type> LoadedTypes()
        {
            var own = typeof(World).Assembly;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                if (a == own || a.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name))
                {
                    Type[] types;
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types) yield return t;
                }
        }

        public void Update()
        {
            foreach (var a in pending.ToList()) { pending.Remove(a); UnityEngine.Engine.Safe(a); }
            foreach (var s in systems.ToList()) UnityEngine.Engine.Safe(s.Update);
        }

        public void Dispose()
        {
            if (!IsCreated) return;
            foreach (var s in systems) UnityEngine.Engine.Safe(s.Destroy);
            systems.Clear();
            pending.Clear();
            EntityManager.Clear();
            IsCreated = false;
            if (DefaultGameObjectInjectionWorld == this) DefaultGameObjectInjectionWorld = null;
        }
    }

    public struct WorldUnmanaged
    {
        internal readonly World World;
        internal WorldUnmanaged(World world) { World = world; }
        public EntityManager EntityManager => World.EntityManager;
    }

    public abstract class SystemBase
    {
        public World World { get; internal set; }
        public EntityManager EntityManager => World.EntityManager;

        protected virtual void OnCreate() { }
        protected abstract void OnUpdate();
        protected virtual void OnDestroy() { }

        protected EntityQuery GetEntityQuery(params ComponentType[] types) => EntityManager.CreateEntityQuery(types);

        internal void Create() => OnCreate();
        /// <summary>
        /// OnUpdate runs on every call here; Unity skips it when a query given to RequireForUpdate
        /// matches nothing.
        /// </summary>
        public void Update() => OnUpdate();
        internal void Destroy() => OnDestroy();
    }
}
