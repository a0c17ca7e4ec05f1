using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Skill", menuName = "ScriptObj/Player/Skill")]
public class SkillObj : ScriptableObject
{
    public bool training;
    public enum Category {athletic, gunnery, technic, intelligence}
    public Category category;
    [Space(16), TextArea(10, 20)]
    public string describe;
    
    // Abhängigkeiten zur allgemeinen Steuerung
    public SkillObj parent = null;
    public int parent_level = 0;
    
    [Space(16)]
    public float percent = 0.25f; // for each level the skill increases by percent. a level multiplies the value of the skill times the percentage. a multiplier of 1 + level*percent. Example(level 2, percent 0.25): 1+(2*0.25)
    

    public int level_max = 100;
    public float exp_max = 1_000_000;    // how many seconds is 1.0f for training
    [Space(16)]
    public float exp = 0;                // can be cut before calculating
    public int level_old = 0;
    /// <summary>
    /// Because level is floored, boost changes only in whole-level steps.
    /// </summary>
    public float boost
    {
        get {
            return 1 + (level * percent);
        }
    }

    /// <returns>
    /// The Calculation has to be pre calculated with current training. In menu does not matter, because no training
    /// </returns>
    public int level
    {
        get
        {
            return (int) System.Math.Floor(level_raw);
        }
    }

    public float level_raw
    {
        get
        {
            // exp_max seconds of exp span level_max levels. With the defaults that is 10,000 exp
            // per level, so exp 25,000 gives 2.5. An exp_max of 0 yields Infinity or NaN.
            return (exp / exp_max) * level_max;
        }
    }

    /// <summary>
    /// Updates level_old as a side effect, so each change is reported once. A second call returns
    /// false.
    /// </summary>
    public bool LevelChange()
    {
        if (level_old != level)
        {
            level_old = level;
            return true;

        }
        else
            return false;
    }

    /// <summary>
    /// Predicts using the added span but leaves level_old untouched, unlike the parameterless
    /// overload.
    /// </summary>
    public bool LevelChange(System.TimeSpan span)
    {
        int next = (int)System.Math.Floor((exp + span.TotalSeconds) / exp_max * level_max);
        if (level_old != next)
            return true;
        else
            return false;
    }

    public float Progress(System.TimeSpan span)
    {
        float view_time = (float)(exp + span.TotalSeconds);
        float factor = view_time / exp_max * level_max;

        // The fractional part of the level as a percentage, rounded to one decimal: 2.537 gives
        // 53.7. Landing exactly on a level gives 0, not 100.
        float levelPercent = (float)(factor - System.Math.Floor(factor)) * 100;
        return (float)System.Math.Round(levelPercent, 1);
    }

    public float Progress(int seconds)
    {
        float view_time = exp + seconds;
        float factor = view_time / exp_max * level_max;
        
        float levelPercent = (float) (factor - System.Math.Floor(factor)) * 100;
        return (float) System.Math.Round(levelPercent, 1);
    }

    public float Progress()
    {
       float levelPercent = (float) (level_raw - System.Math.Floor(level_raw)) * 100;
       return (float) System.Math.Round(levelPercent, 1);
    }
    /// <summary>
    /// exp grows without a cap, so it can pass exp_max and push level beyond level_max.
    /// </summary>
    public void Complete(System.TimeSpan span)
    {
        training = false;
        exp += (float) span.TotalSeconds;
    }

    public void Complete(int time)
    {
        training = false;
        exp += time;
    }

    public SkillObj Parent(List<SkillObj> skills)
    {
        // Matches by asset name, not by reference, and the first skill with that name wins. parent
        // must be set before this is called.
        foreach (SkillObj skill in skills)
            if (parent.name == skill.name)
                return skill;
        Debug.LogWarning("Parent not found | " + this.name);
        return null;
    }

    public bool HasParent()
    {
        if (parent != null)
            return true;
        else return false;
    }

    public void Refresh(System.DateTime time)
    {
    }
}
