/*
 * Switches GameObjects on or off based on research levels. Each UpgradeEntry combines its
 * conditions with All or Any and sets its target's active state. EvaluateAll runs every entry, on
 * enable and on each new day. A scene load toggles this object off and on for one frame so those
 * enable steps rerun. The high execution order places its callbacks after scripts with default
 * order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Globaler Manager, der Upgrade-Gruppen basierend auf Forschungen aktiviert.
/// </summary>
[DefaultExecutionOrder(10000)]
public class UpgradeGroupActivator : MonoBehaviour
{
	[Header("Globale Upgrade-Liste")]
	[Tooltip("Alle forschungsabhängigen Upgrades des Spiels.")]
	[SerializeField] private List<UpgradeEntry> upgrades = new();

	[Header("Optionen")]
	[SerializeField] private bool checkOnEnable = true;

	[System.Serializable]
	public class UpgradeCondition
	{
		public ResearchObj research;
		public int requiredLevel = 1;
	}

	public enum RequirementOperator { All, Any }

	[System.Serializable]
	public class UpgradeEntry
	{
		[Header("Upgrade Ziel")]
		public string name;
		public GameObject target;

		[Header("Bedingungen")]
		public RequirementOperator conditionMode = RequirementOperator.All;
		public List<UpgradeCondition> conditions = new();

        public bool onlyEnableOnce = false;
        public bool disableWhenNotMet = true;
        /// <summary>
        /// Once set, later evaluations leave the target as it is and no longer disable it.
        /// </summary>
        bool hasBeenEnabledOnce = false;

        [Header("Override")]
        [Tooltip("Wenn aktiv, werden Requirements im Hauptmenü ignoriert.")]
        public bool ignoreRequirementsInMainMenu = false;

        public void Evaluate(MonoBehaviour owner)
		{
			// Without a target, the activator's own GameObject is switched.
			GameObject activateObj = (target != null) ? target : owner.gameObject;

            if (ignoreRequirementsInMainMenu && GameManager.instance.IsMainMenu())
            {
                activateObj.SetActive(true);
                return;
            }

            if (conditions == null || conditions.Count == 0)
			{
				Debug.LogWarning($"[UpgradeGroupActivator] '{name}' hat keine Bedingungen!");
				return;
			}

            // All starts true and Any starts false. Conditions with no research are skipped, so an
            // All list made only of such entries counts as met.
            bool result = conditionMode == RequirementOperator.All;

            foreach (var entry in conditions)
            {
                if (entry.research == null) continue;

                // A condition needs both the required level and the research's own requirements.
                bool fulfilled = entry.research.level >= entry.requiredLevel && entry.research.RequirementsMet();

                if (conditionMode == RequirementOperator.All)
                {
                    result &= fulfilled;
                    if (!result) break;
                }
                else // Any
                {
                    result |= fulfilled;
                    if (result) break;
                }
            }

            if (onlyEnableOnce)
            {
                // Before the first enable, an unmet result can still disable the target if
                // disableWhenNotMet is set.
                if (!hasBeenEnabledOnce && result)
                {
                    activateObj.SetActive(true);
                    hasBeenEnabledOnce = true;
                }
                else if (!hasBeenEnabledOnce && !result && disableWhenNotMet)
                {
                    activateObj.SetActive(false);
                }
            }
            else
            {
                if (result)
                    activateObj.SetActive(true);
                else if (disableWhenNotMet)
                    activateObj.SetActive(false);
            }


        }
    }

    private void Awake()
    {
        // Each scene load triggers Refresh.
        GameManager.instance.SceneLoaded.AddListener(Refresh);
    }
    private void OnEnable()
	{
		if (checkOnEnable)
			EvaluateAll();

		if (TimeManager.instance != null)
			TimeManager.instance.OnNewDay += EvaluateAll;
		else
			Debug.LogWarning("[UpgradeGroupActivator] Kein TimeManager.Instance gefunden!");
	}

	private void OnDisable()
	{
		if (TimeManager.instance != null)
			TimeManager.instance.OnNewDay -= EvaluateAll;
	}

	[ContextMenu("Evaluate Now")]
	public void EvaluateAll()
	{
		if (upgrades == null || upgrades.Count == 0)
		{
			Debug.LogWarning("[UpgradeGroupActivator] Keine Upgrades definiert!");
			return;
		}

		foreach (var upgrade in upgrades)
			upgrade.Evaluate(this);
	}
    async void Refresh()
    {
        // Disabling, then re-enabling after Task.Yield, reruns OnDisable and OnEnable. This
        // unsubscribes, re-evaluates if checkOnEnable is set, and subscribes to the new-day event
        // again.
        gameObject.SetActive(false);
        await Task.Yield();
        gameObject.SetActive(true);
    }
}
