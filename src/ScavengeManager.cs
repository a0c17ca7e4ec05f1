/*
 * Runs scavenging missions. StartScavenge takes people out of the economy and records the mission
 * along with the current scavenge score. On each new day, CheckMissions may lose one member per
 * mission and drops missions with nobody left. ResolveMission rolls loot from the loot table, pays
 * the loot and the survivors back into the economy, and charges the scavenge score.
 * ScavengeMission holds one mission's counters and its day-based progress.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

[System.Serializable]
public class ScavengeMission
{
	public int people;
	public int startDay;
	public int duration;
	public int peopleLost = 0;
	public int PeopleSurvived => Mathf.Max(0, people - peopleLost);
	/// <summary>
	/// Score at departure; loot chances and amounts use this value, not the score at return.
	/// </summary>
	public int startingScavengeScore;

    public int Progress()
	{
		if (duration <= 0) return 100;
        float elapsed = TimeManager.instance.currentDay - startDay;
        // Example: started on day 3 with duration 4, current day 5 gives 50.
        float raw = elapsed / duration * 100f;
        return Mathf.Clamp((int)raw, 0, 100);

    }
}


public class ScavengeManager : MonoBehaviour
{
    [Header("Aktive Missionen")]
	public List<ScavengeMission> activeMissions = new();
    public List<ScavengeMissionResult> results = new();

    public static ScavengeManager Instance { get; private set; }
	[Header("Verlustwahrscheinlichkeit")]
    [Range(0, 1)] public float lossChanceAtOne = 0.4f;
    [Range(0, 1)] public float lossChanceAtMax = 0.05f;
    public int peopleForMinLoss = 10;
    [Range(0, 1)] public float dailyLossIncrease = 0.05f;

    [Header("Seltenheitswert")]
    public float rarityFactor = 0.25f;

    [Header("Loot-Tabelle")]
    public List<ScavengeLootDefinition> lootDefinitions = new();
    /// <summary>
    /// Built from lootDefinitions in Start; a resource listed twice keeps its last definition.
    /// </summary>
    private Dictionary<ResourceType, ScavengeLootDefinition> lootTable = new();

	private void Awake()
	{
		// A second manager destroys its whole GameObject.
		if (Instance != null) { Destroy(gameObject); return; }
		Instance = this;
	}

	private void Start()
	{
		lootTable.Clear();
		foreach (var def in lootDefinitions)
			lootTable[def.resource] = def;
	}

	private void OnEnable()
	{
		// Subscribes only if TimeManager exists when this is enabled; otherwise no daily checks
		// run until the next enable.
		if (TimeManager.instance != null)
			TimeManager.instance.OnNewDay += CheckMissions;
	}

	private void OnDisable()
	{
		if (TimeManager.instance != null)
			TimeManager.instance.OnNewDay -= CheckMissions;
	}

	public bool StartScavenge(int peopleSent, int durationDays = 1)
	{
		if (peopleSent <= 0 || EconomyManager.Instance.current.people < peopleSent)
		{
			Debug.LogWarning("Nicht genug Personal für Scavenge.");
			return false;
		}

		var score = World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<ScoreSystem>();
		int currentScavengeScore = score.scavengeScore;

		// People leave the economy here; ResolveMission adds the survivors back.
		EconomyManager.Instance.current.people -= peopleSent;

		var mission = new ScavengeMission
		{
			people = peopleSent,
			startDay = TimeManager.instance.currentDay,
			duration = durationDays,
			startingScavengeScore = currentScavengeScore
		};

		activeMissions.Add(mission);
		return true;
	}

    private void CheckMissions()
    {
        List<ScavengeMission> toRemove = new();

        if (activeMissions.Count == 0) return;

        foreach (var mission in activeMissions)
        {
            float lossChance = GetLossChance(mission.people, mission.duration);

            // At most one person per mission is lost per day.
            if (Random.value < lossChance)
            {
                mission.peopleLost += 1;
                Debug.Log("Scavenge-Verlust: 1 Person.");
            }

            if (mission.peopleLost >= mission.people)
            {
                // Missions are collected first and removed after the loop, because removing from
                // activeMissions while enumerating it would throw.
                toRemove.Add(mission);
            }
           
		}
        foreach (var mission in toRemove)
        {
			activeMissions.Remove(mission);
        }
	}

	/// <summary>
	/// Liefert die Verlustwahrscheinlichkeit an einem Tag der Mission.
	/// - Grundwert sinkt linear von lossChanceAtOne auf lossChanceAtMax mit der Anzahl eingesetzter Personen;
	///   ab peopleForMinLoss Personen gilt lossChanceAtMax.
	/// - Zusätzlich steigt die Chance je weiterem Tag der Missionsdauer um dailyLossIncrease.
	/// </summary>
	private float GetLossChance(int people, int duration)
	{
		 // Example: the defaults with 5 people give lerp(0.4, 0.05, 0.5) = 0.225, and a 3-day
		 // duration adds 2 x 0.05 for 0.325. The bonus depends on the planned duration, not on
		 // days elapsed.
		 float baseChance = people >= peopleForMinLoss ? lossChanceAtMax : Mathf.Lerp(lossChanceAtOne, lossChanceAtMax, Mathf.Clamp01(people / (float)peopleForMinLoss));
		float durationBonus = Mathf.Max(0, duration - 1) * dailyLossIncrease;

		return Mathf.Clamp01(baseChance + durationBonus);
	}

	public ScavengeMissionResult ResolveMission(ScavengeMission mission)
	{
		System.Random rng = new();
        var score = World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<ScoreSystem>();
        var economy = EconomyManager.Instance;
        int survivors = mission.PeopleSurvived;
        int rarityScore = Mathf.FloorToInt(mission.startingScavengeScore * rarityFactor);
        int scavengeScoreCost = 0;

        ResourceBundle loot = new();

		foreach (var entry in lootTable.Values)
		{
			// Score is scaled by the entry's factor, with the divisor kept at 1 or more so that
			// small or zero factors cannot blow up the value.
			float normalized = mission.startingScavengeScore / Mathf.Max(1f, entry.dropChanceScoreFactor);
			float scoreChance = entry.dropChanceCurve.Evaluate(normalized);

			// Each entry rolls independently; a curve value of 1 or more always drops.
			if (rng.NextDouble() > scoreChance)
			{
                continue;		
            }

            float personFactor = entry.personCurve.Evaluate(survivors);
			float scoreFactor = entry.scoreCurve.Evaluate(mission.startingScavengeScore);

			// Amount is base times the survivor and score curve factors, rounded. Each unit adds
			// scoreCostPerUnit to the score charge.
			int dropAmount = Mathf.RoundToInt(entry.baseAmount * personFactor * scoreFactor);
            scavengeScoreCost += dropAmount * entry.scoreCostPerUnit;

            switch (entry.resource)
			{
				case ResourceType.Metal: loot.metal += dropAmount; break;
				case ResourceType.RareMetal: loot.rareMetal += dropAmount; break;
				case ResourceType.Fuel: loot.fuel += dropAmount; break;
				case ResourceType.AmmoSmall: loot.ammoSmall += dropAmount; break;
				case ResourceType.AmmoMedium: loot.ammoMedium += dropAmount; break;
				case ResourceType.AmmoBig: loot.ammoBig += dropAmount; break;
				case ResourceType.Explosives: loot.explosives += dropAmount; break;
				case ResourceType.Construction: loot.construction += dropAmount; break;
				case ResourceType.Food: loot.food += dropAmount; break;
				case ResourceType.Energy: loot.energy += dropAmount; break;
				case ResourceType.People: loot.people += dropAmount; break;
			}
		}

        // The score cannot go below zero.
        score.scavengeScore = Mathf.Max(0, score.scavengeScore - scavengeScoreCost);
        economy.current += loot;
        // Survivors return to the people pool after the loot has been added.
        economy.current.people += mission.PeopleSurvived;

        activeMissions.Remove(mission);

        return new ScavengeMissionResult
		{
			lootValue = loot.Total(),
			rarityScore = rarityScore,
			peopleStarted = mission.people,
			peopleLost = mission.peopleLost,
			peopleSurvived = survivors,
			loot = loot
		};
	}
}
