/*
 * Keeps scene-wide state and polls the ECS world to mirror enemy and base figures into plain
 * fields that other MonoBehaviours can read. Awake makes this the shared instance and caches the
 * persistent data path. Start caches the entity manager, two queries and the enemy sorting system,
 * and FixedUpdate reads them at a throttled rate. It also tracks whether the main menu or equip UI
 * is open and fires the new-game event once per request.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
public class GameManager : MonoBehaviour
{
    #region WorldData
    [Space(30)]
    [Header("World")]
    public int currentEnemiesSpawned;
    public int currentEnemies, baseHealth;
    #endregion
    #region PlayerData
    [Space(30)]
    [Header("Player")]
    [SerializeField] private Camera cam;
    public PlayerInventory defaultInventory;

    public bool UsingUI => UIManager.InUse() || mainMenu || PlacementManager.Instance.IsRotating() || equipUI;


    #endregion

    [SerializeField]
    private GameObject
        TimeManager,
        InteractionSystem,
        Inspector,
        Economy;

    [SerializeField] private UIManager UIManager;

    [SerializeField] private Volume globalVolume;
    internal Volume GetGlobalVolume() { return globalVolume; }

    private float timer = 0f;

    private EntityManager entityManager;
    private EnemySortingSystem sortingSystem;
    private EntityQuery spawnerQuery;
    private EntityQuery baseQuery;

    #region Singleton
    public static GameManager instance;
    #endregion

    public float gravity;

    #region EditorSettings
    [Space(30)]
    [Header("Performance")]
    public int refreshrate = 30;
    public int refreshrate_animation = 60;
    public int refreshrate_camera = 30;

    [Header("Performance DOTS")]
    public int refreshrate_dotsMover = 60;
    #endregion

    #region Save/Load
    [Space(30)]
    public string persistentPath;
    #endregion

    private bool mainMenu = false;
    public bool newGame;
    #region Events
    public UnityEvent NewGame;
    public UnityEvent SceneLoading;
    public UnityEvent SceneLoaded;
    #endregion
    public void SetMainMenu(bool set) { mainMenu = set; }
    public bool IsMainMenu() { return mainMenu; }
    public Camera Cam
    {
        get { return cam; }
        // Setting the camera also hands it to the video manager.
        set
        {
            cam = value;
            VideoManager.instance.UpdateCamera(cam);
        }
    }
    private void Awake()
    {
        // Assigned unconditionally, so if several exist the last to wake becomes the instance.
        instance = this;
        persistentPath = Application.persistentDataPath;
    }

    private void Start()
    {
        entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
        spawnerQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<EnemySpawner>());
        baseQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<Base>());
        sortingSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<EnemySortingSystem>();
    }

    public bool equipUI = false;

    private async void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep; with a 0.02 s step and
        // refreshrate 30 (interval about 0.033 s), the work below runs every second fixed step.
        timer += Time.deltaTime;

        // Mathf.Max keeps a zero or negative refreshrate from dividing by zero, polling once per
        // second instead.
        float interval = 1f / Mathf.Max(1, refreshrate);
        if (timer < interval)
        {
            await Task.Yield();
            return;
        }
        // Resetting to zero drops any overshoot past the interval.
        timer = 0f;

        // --- Enemies spawned ---
        int totalSpawned = 0;
        if (!spawnerQuery.IsEmptyIgnoreFilter)
        {
            var spawners = spawnerQuery.ToComponentDataArray<EnemySpawner>(Allocator.Temp);
            for (var i = 0; i < spawners.Length; i++)
                totalSpawned += spawners[i].spawned;
            spawners.Dispose();
        }
        currentEnemiesSpawned = totalSpawned;

        // --- Active enemies ---
        currentEnemies = (sortingSystem != null && sortingSystem.SortedEnemies.IsCreated)
            ? sortingSystem.SortedEnemies.Length
            : 0;

        // --- Base health ---
        if (!baseQuery.IsEmptyIgnoreFilter)
        {
            // GetSingletonEntity expects exactly one Base; if none exists, baseHealth keeps its
            // last value.
            var baseEntity = baseQuery.GetSingletonEntity();
            var baseData = entityManager.GetComponentData<Base>(baseEntity);
            baseHealth = baseData.health;
        }
    }
    public bool newGameLoaded = false;
    public void StartNewGame()
    {
        // The flag is cleared after listeners run, so each request fires the event once.
        if (!newGame) return;
        NewGame.Invoke();
        newGame = false;
    }
}
