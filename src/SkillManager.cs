using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Verwaltet Spielfähigkeiten, inkl. Training, Fortschritt und Speicherung.
/// </summary>
public class SkillManager : MonoBehaviour
{
	public static SkillManager instance;

	[Header("Skill Einstellungen")]
	[Tooltip("Liste aller verfügbaren Skills im Spiel")]
	[SerializeField] private List<SkillObj> allSkills = new();

	[Header("Speicherpfad")]
	[Tooltip("Dateispeicherort für Skill-Zustände")]
	[SerializeField] private FileManager skillFile;

	private SkillObj currentSkill = null;
	private DateTime trainingStartTime;

	/// <summary>
	/// Gibt den aktuell trainierten Skill zurück (oder null).
	/// </summary>
	public SkillObj CurrentSkill => currentSkill;

	/// <summary>
	/// Gibt den Startzeitpunkt des laufenden Trainings zurück.
	/// </summary>
	public DateTime TrainingStartTime => trainingStartTime;

	/// <summary>
	/// Gibt an, ob aktuell ein Skill trainiert wird.
	/// </summary>
	public bool IsTraining => currentSkill != null;

	private void Awake()
	{
		if (instance == null) instance = this;
		else
		{
			Debug.LogError("Nur ein SkillManager darf existieren.");
			Destroy(this);
		}
	}

	/// <summary>
	/// Startet das Training eines bestimmten Skills.
	/// </summary>
	public bool StartTraining(SkillObj skill)
	{
		if (currentSkill != null)
		{
			Debug.LogWarning("Training läuft bereits: " + currentSkill.name);
			return false;
		}

		currentSkill = skill;
		// This uses wall-clock time, not game days, so training keeps counting while the game is
		// not running and follows changes to the system clock.
		trainingStartTime = DateTime.Now;
		Debug.Log("Training gestartet: " + skill.name);
		return true;
	}

	/// <summary>
	/// Bricht laufendes Training ab, ohne EXP zu geben.
	/// </summary>
	public void CancelTraining()
	{
		if (currentSkill == null)
			return;

		Debug.Log("Training abgebrochen: " + currentSkill.name);
		currentSkill = null;
	}

	/// <summary>
	/// Schließt das Training ab und weist EXP an den Skill zu.
	/// </summary>
	public void CompleteTraining()
	{
		if (currentSkill == null)
			return;

		TimeSpan duration = DateTime.Now - trainingStartTime;
		// The whole elapsed span is passed in a single call.
		currentSkill.Complete(duration);
		Debug.Log($"Training abgeschlossen: {currentSkill.name} (+{duration.TotalSeconds:F1} Sek.)");

		currentSkill = null;
	}

	/// <summary>
	/// Speichert alle Skilldaten und den Trainingszustand.
	/// </summary>
	public async void Save()
	{
		await skillFile.SaveAsync(writer =>
		{
			// Layout: an int count, one exp per skill in list order, the active index or -1, then
			// the start ticks or 0. Load reads the fields in this order and width.
			writer.Write(allSkills.Count);
			foreach (var skill in allSkills)
				writer.Write(skill.exp);

			writer.Write(currentSkill != null ? allSkills.IndexOf(currentSkill) : -1);
			// Only Ticks are stored, so a time zone or daylight saving change between save and
			// load shifts the computed duration.
			writer.Write(currentSkill != null ? trainingStartTime.Ticks : 0);
		});

		Debug.Log("Skill-Daten gespeichert.");
	}

	/// <summary>
	/// Lädt Skilldaten und letzten Trainingszustand.
	/// </summary>
	public async void Load()
	{
		if (!skillFile.Exists)
		{
			Debug.Log("Kein Skill-Savefile gefunden.");
			return;
		}

		await skillFile.LoadAsync(reader =>
		{
			int count = reader.ReadInt32();
			// Exp is matched by list position, so reordering allSkills gives saved exp to the
			// wrong skills.
			for (int i = 0; i < Mathf.Min(count, allSkills.Count); i++)
				allSkills[i].exp = reader.ReadSingle();
			for (int i = allSkills.Count; i < count; i++)
				reader.ReadSingle(); // Skills, die es nicht mehr gibt

			int skillIndex = reader.ReadInt32();
			long ticks = reader.ReadInt64();

			if (skillIndex >= 0 && skillIndex < allSkills.Count)
			{
				// A training that was running at save time is completed right away on load with
				// all elapsed time, so it does not resume.
				currentSkill = allSkills[skillIndex];
				trainingStartTime = new DateTime(ticks);

				TimeSpan duration = DateTime.Now - trainingStartTime;
				currentSkill.Complete(duration);
				Debug.Log($"Offline-Training angewendet: {currentSkill.name} (+{duration.TotalSeconds:F1} Sek.)");
				currentSkill = null;
			}
			else
			{
				currentSkill = null;
			}
		});

		Debug.Log("Skill-Daten geladen.");
	}


	/// <summary>
	/// Prüft, ob ein bestimmter Skill aktuell trainiert wird.
	/// </summary>
	public bool IsTrainingSkill(SkillObj skill) => currentSkill == skill;

	/// <summary>
	/// Gibt die bisher verstrichene Zeit (in Sekunden) für den laufenden Skill zurück.
	/// </summary>
	public float GetElapsedSeconds() =>
		currentSkill != null ? (float)(DateTime.Now - trainingStartTime).TotalSeconds : 0f;

	/// <summary>
	/// Gibt alle aktuellen Skill-Daten zurück (für Debug).
	/// </summary>
	public string Summarize()
	{
		string s = "== Skill Status ==\n";
		foreach (var skill in allSkills)
		{
			s += $"- {skill.name}: Level {skill.level} ({skill.Progress():F1}%)\n";
		}

		if (currentSkill != null)
		{
			float elapsed = GetElapsedSeconds();
			s += $"Aktives Training: {currentSkill.name} (+{elapsed:F1}s)\n";
		}
		else
		{
			s += "Kein Skill wird aktuell trainiert.\n";
		}

		return s;
	}
}
