// Stand-in for Unity's Unity.Scenes (SubScene, SceneSystem): not Unity's code, written from the game's calls.
// An enabled SubScene gets a scene entity (Loading); the default world's next Update bakes the SubScene's
// GameObject hierarchy and marks it LoadedSuccessfully. Disabling it removes its entities again.
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace Unity.Scenes
{
    public class SubScene : MonoBehaviour
    {
        [SerializeField] private Unity.Entities.Hash128 _SceneGUID;
        public Unity.Entities.Hash128 SceneGUID { get => _SceneGUID; set => _SceneGUID = value; }

        World world;
        List<Entity> made;

        void OnEnable()
        {
            world = World.DefaultGameObjectInjectionWorld;
            if (world == null) return;
            // Unlike Unity, where the GUID comes from the SubScene's scene asset, this stub gives
            // an unset GUID a new value on enable, so GetSceneEntity can still find the scene
            // entity by it.
            if (!_SceneGUID.IsValid) _SceneGUID = Unity.Entities.Hash128.New();
            var em = world.EntityManager;
            var scene = em.CreateEntity();
            em.AddComponentData(scene, new SceneSystem.SceneState { guid = _SceneGUID, state = SceneSystem.SceneStreamingState.Loading });
            var mine = made = new List<Entity> { scene };
            world.pending.Add(() =>
            {
                if (made != mine || this == null) return;
                var baking = new Baking(em);
                baking.Run(gameObject);
                mine.AddRange(baking.made);
                em.SetComponentData(scene, new SceneSystem.SceneState { guid = _SceneGUID, state = SceneSystem.SceneStreamingState.LoadedSuccessfully });
            });
        }

        void OnDisable()
        {
            if (made != null && world != null && world.IsCreated)
                foreach (var e in made) world.EntityManager.DestroyEntity(e);
            made = null;
        }
    }

    public static class SceneSystem
    {
        public enum SceneStreamingState { Unloaded, Loading, Loaded, LoadedSuccessfully, LoadedWithSectionErrors, FailedLoadingSceneHeader }

        internal struct SceneState : IComponentData
        {
            public Unity.Entities.Hash128 guid;
            public SceneStreamingState state;
        }

        public static Entity GetSceneEntity(WorldUnmanaged world, Unity.Entities.Hash128 sceneGUID)
        {
            var em = world.EntityManager;
            foreach (var e in em.CreateEntityQuery(typeof(SceneState)).ToEntityArray(Collections.Allocator.Temp))
                if (em.GetComponentData<SceneState>(e).guid == sceneGUID) return e;
            return Entity.Null;
        }

        public static SceneStreamingState GetSceneStreamingState(WorldUnmanaged world, Entity sceneEntity) =>
            world.EntityManager.HasComponent<SceneState>(sceneEntity)
                ? world.EntityManager.GetComponentData<SceneState>(sceneEntity).state
                : SceneStreamingState.Unloaded;
    }
}
