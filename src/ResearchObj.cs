/*
 * Research-tree asset holding display data, a cost, a percentage booster, level limits, duration,
 * worker count and a list of level prerequisites. RequirementsMet checks those prerequisites
 * against the current level of each referenced research asset, while IsMaxed and GetBoost derive
 * state only from this asset's own fields.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "New Research", menuName = "ScriptObj/Research/ResearchObj")]
public class ResearchObj : ScriptableObject
{
    [Header("Allgemein")]
    public string displayName;
    [TextArea(3, 10)]
    public string description;
    public enum Category
    {
        Theoretical,
        Biochemy,
        Engineering,
        Technology,
        Military,
        Medical,
        Equipment
    }
    public Category category;

    [Header("UI-Strukturierung")]
    [Tooltip("Für visuelle Platzierung im Forschungsbaum – hat keine Abhängigkeitsfunktion")]
    public ResearchObj parent;
    [Tooltip("SubTree bedeutet: vertikal unter Parent statt rechts daneben")]
    public bool subTree;
    
    [Header("Forschungsdaten")]
    [Tooltip("Bonusfaktor per level in prozent")]
    public float booster;
    [Tooltip("Kosten der Forschung")]
    public ResourceBundle cost;
    
    [Header("Forschungsabhängigkeiten")]
    [Tooltip("Alle Forschungen, die abgeschlossen sein müssen, bevor diese Forschung aktiviert wird")]
    public List<ResearchRequirement> require = new();

    [Tooltip("Aktuelles Forschungslevel")]
    public int level = 0;
    [Tooltip("Maximales Forschungslevel")]
    public int levelMax = 1;
    [Tooltip("Tage, die Forschung benötigt")]
    public int days = 1;
    [Tooltip("Anzahl Arbeiter für volle Geschwindigkeit")]
    public int labours = 1;

    /// <summary>
    /// An empty list passes; otherwise each entry that has a research must satisfy research.level
    /// &gt;= levelRequire, and the first failing entry returns false at once, e.g. level 1 against
    /// levelRequire 2.
    /// </summary>
    public bool RequirementsMet()
    {
        if (require.Count > 0)
        {
            foreach (ResearchRequirement single in require)
            {
                if (single.research == null)
                {
                    // Requirement without a set research is skipped
                    Debug.LogWarning("there is research requirement with no set research: " + this.name);
                    continue;
                } 
                // this automatically ensures not just that it is unlocked but it must have been leveled up by the requirement to at least the requirements level
                if (single.research.level < single.levelRequire) return false;
            }
        }
        return true;
    }

    /// <summary>
    /// With levelMax 3, levels 3 and above count as maxed; a levelMax of 0 marks the research as
    /// maxed from level 0.
    /// </summary>
    public bool IsMaxed()
    {
        return level >= levelMax;
    }
    
    /// <summary>
    /// Turns the percentage into a multiplier: booster 15 gives 15 / 100 + 1 = 1.15, booster 0
    /// gives 1.
    /// </summary>
    public float GetBoost()
    {
        return (booster / 100) + 1;
    }
    public string GetBoostValue()
    {
        return $"{booster} %";
    }
}
