/*
 * Debug overlay that refreshes six labels a few times per second with enemy counts and spawn
 * budget from the EnemyDirector, base health from GameManager and three scores from the ECS
 * ScoreSystem. Update throttles with a timer, and UpdateUI reads every source afresh. Each missing
 * source or label is tolerated with defaults or n/a.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.UIElements;

public class UIEnemyStats_Debug : MonoBehaviour
{
    [SerializeField] private float refreshRate = 0.25f;
    [SerializeField] private EnemyDirector director;

    private UIDocument uiDocument;

    // UI labels
    private Label spawnedLabel;
    private Label currentLabel;
    private Label healthLabel;
    private Label globalScoreLabel;
    private Label killScoreLabel;
    private Label scavengeScoreLabel;

    private float timer;

    private void Awake()
    {
        uiDocument = GetComponent<UIDocument>();
        // Falls back to any EnemyDirector in the scene; if none exists, UpdateUI shows zeros.
        if (!director) director = FindAnyObjectByType<EnemyDirector>();
    }

    private void OnEnable()
    {
        if (uiDocument == null) return;
        var root = uiDocument.rootVisualElement;

        // cache labels once (faster than querying every update)
        spawnedLabel = root.Q<Label>("EnemySpawned");
        currentLabel = root.Q<Label>("EnemyCurrent");
        healthLabel = root.Q<Label>("HealthCurrent");
        globalScoreLabel = root.Q<Label>("GlobalScore");
        killScoreLabel = root.Q<Label>("KillScore");
        scavengeScoreLabel = root.Q<Label>("ScavengeScore");
        timer = 0f;
    }

    private void Update()
    {
        // Unscaled time keeps the overlay refreshing while timeScale pauses the game. With 0.25 it
        // updates four times per second, and resetting to zero drops any overshoot.
        timer += Time.unscaledDeltaTime;
        if (timer < refreshRate) return;
        timer = 0f;
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (uiDocument == null) return;

        int current = 0;
        int pending = 0;
        int underway = 0;
        int budgetTotal = 0;
        int budgetLeft = 0;

        // read director state only when available
        if (director != null)
        {
            // Active and pending counts are clamped at zero, while underway and budget values are
            // shown as returned.
            current = Mathf.Max(0, director.GetActiveEnemyCount());
            pending = Mathf.Max(0, director.GetPendingSpawnCount());
            underway = director.GetEnemiesUnderwayTotal();
            budgetTotal = director.GetDayTotalBudget();
            budgetLeft = director.GetDayRemainingBudget();
        }

        // ENEMY UNDERWAY + BUDGET
        if (spawnedLabel != null)
            spawnedLabel.text =
                $"Underway: {underway}  (pending {pending})" +
                $"   |   Budget: {budgetLeft}/{budgetTotal}";

        // ENEMY CURRENT (nur alive)
        if (currentLabel != null)
            currentLabel.text = $"Current Enemies: {current}";

        // Shows 0 when no GameManager instance exists.
        if (healthLabel != null) healthLabel.text = $"Current Base Health: {(GameManager.instance ? GameManager.instance.baseHealth : 0)}";

        // Looked up on every refresh; the default world can be null, so the null-conditional
        // leaves scoreSystem null instead of throwing.
        var scoreSystem = World.DefaultGameObjectInjectionWorld
            ?.GetExistingSystemManaged<ScoreSystem>();

        if (globalScoreLabel != null) globalScoreLabel.text = scoreSystem != null ? $"Globalscore: {scoreSystem.globalScore}" : "Globalscore: n/a";
        if (killScoreLabel != null) killScoreLabel.text = scoreSystem != null ? $"Killscore: {scoreSystem.killScore}" : "Killscore: n/a";
        if (scavengeScoreLabel != null) scavengeScoreLabel.text = scoreSystem != null ? $"Scavengescore: {scoreSystem.scavengeScore}" : "Scavengescore: n/a";
    }
}
