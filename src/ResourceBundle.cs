/*
 * Value type holding eleven integer resource counts with field-wise arithmetic, an affordability
 * check, a total and in-place ammo conversion between calibers. Operators build new bundles and
 * leave their operands unchanged. ConvertAmmo mutates the bundle it is called on, so calling it on
 * a copy changes only the copy. Nothing clamps counts, so subtraction can leave negatives.
 * ScavengeMissionResult pairs a loot bundle with people counts and summary scores.
 */
using System;
using UnityEngine;

#region Structs
[Serializable]
public struct ResourceBundle
{
    public int metal;        // Industrietechnik  
    public int rareMetal;    // Elektronische Teile
    public int fuel;         // Benzin / Treibstoff
    public int ammoSmall;    // Kleinkaliber
    public int ammoMedium;   // Mittelkaliber
    public int ammoBig;      // Großkaliber
    public int explosives;   // Sprengstoff
    public int construction; // Baufortschritt (StructureConstruction)
    public int food;
    public int energy;
    public int people;

    public static ResourceBundle operator +(ResourceBundle a, ResourceBundle b)
    {
        return new ResourceBundle
        {
            metal = a.metal + b.metal,
            rareMetal = a.rareMetal + b.rareMetal,
            fuel = a.fuel + b.fuel,
            ammoSmall = a.ammoSmall + b.ammoSmall,
            ammoMedium = a.ammoMedium + b.ammoMedium,
            ammoBig = a.ammoBig + b.ammoBig,
            explosives = a.explosives + b.explosives,
            construction = a.construction + b.construction,
            food = a.food + b.food,
            energy = a.energy + b.energy,
            people = a.people + b.people,
        };
    }

    /// <summary>
    /// Fields may go negative; HasEnough is the check to use before subtracting a cost.
    /// </summary>
    public static ResourceBundle operator -(ResourceBundle a, ResourceBundle b)
    {
        return new ResourceBundle
        {
            metal = a.metal - b.metal,
            rareMetal = a.rareMetal - b.rareMetal,
            fuel = a.fuel - b.fuel,
            ammoSmall = a.ammoSmall - b.ammoSmall,
            ammoMedium = a.ammoMedium - b.ammoMedium,
            ammoBig = a.ammoBig - b.ammoBig,
            explosives = a.explosives - b.explosives,
            construction = a.construction - b.construction,
            food = a.food - b.food,
            energy = a.energy - b.energy,
            people = a.people - b.people,
        };
    }

    public static ResourceBundle operator *(ResourceBundle a, ResourceBundle b)
    {
        return new ResourceBundle
        {
            metal = a.metal * b.metal,
            rareMetal = a.rareMetal * b.rareMetal,
            fuel = a.fuel * b.fuel,
            ammoSmall = a.ammoSmall * b.ammoSmall,
            ammoMedium = a.ammoMedium * b.ammoMedium,
            ammoBig = a.ammoBig * b.ammoBig,
            explosives = a.explosives * b.explosives,
            construction = a.construction * b.construction,
            food = a.food * b.food,
            energy = a.energy * b.energy,
            people = a.people * b.people
        };
    }

    /// <summary>
    /// Each product truncates toward zero, e.g. metal 5 × 0.5 gives 2 and −5 × 0.5 gives −2.
    /// </summary>
    public static ResourceBundle operator *(ResourceBundle a, float b)
    {
        return new ResourceBundle
        {
            metal = (int)(a.metal * b),
            rareMetal = (int)(a.rareMetal * b),
            fuel = (int)(a.fuel * b),
            ammoSmall = (int)(a.ammoSmall * b),
            ammoMedium = (int)(a.ammoMedium * b),
            ammoBig = (int)(a.ammoBig * b),
            explosives = (int)(a.explosives * b),
            construction = (int)(a.construction * b),
            food = (int)(a.food * b),
            energy = (int)(a.energy * b),
            people = (int)(a.people * b)
        };
    }

    /// <summary>
    /// Integer division per field: any zero field in b throws DivideByZeroException, so every
    /// divisor field must be non-zero.
    /// </summary>
    public static ResourceBundle operator /(ResourceBundle a, ResourceBundle b)
    {
        return new ResourceBundle
        {
            metal = a.metal / b.metal,
            rareMetal = a.rareMetal / b.rareMetal,
            fuel = a.fuel / b.fuel,
            ammoSmall = a.ammoSmall / b.ammoSmall,
            ammoMedium = a.ammoMedium / b.ammoMedium,
            ammoBig = a.ammoBig / b.ammoBig,
            explosives = a.explosives / b.explosives,
            construction = a.construction / b.construction,
            food = a.food / b.food,
            energy = a.energy / b.energy,
            people = a.people / b.people,
        };
    }

    /// <summary>Prüft, ob alle Ressourcen im aktuellen Bundle groß genug sind</summary>
    public readonly bool HasEnough(ResourceBundle cost)
    {
        // True only when every field meets its cost; an all-zero cost passes whenever no field is
        // negative.
        return metal >= cost.metal &&
               rareMetal >= cost.rareMetal &&
               fuel >= cost.fuel &&
               ammoSmall >= cost.ammoSmall &&
               ammoMedium >= cost.ammoMedium &&
               ammoBig >= cost.ammoBig &&
               explosives >= cost.explosives &&
               construction >= cost.construction &&
               food >= cost.food &&
               energy >= cost.energy &&
               people >= cost.people;
    }

    /// <summary>Summe aller Ressourcen (quantitativ), z.B. für Anzeigen</summary>
    public int Total()
    {
        // An unweighted count, so one person or one energy adds the same as one round of ammo.
        return metal
             + rareMetal
             + fuel
             + ammoSmall
             + ammoMedium
             + ammoBig
             + explosives
             + construction
             + food
             + energy
             + people;
    }

    /// <summary>
    /// Each case converts the whole stock of its source caliber, and lossRate removes that fraction
    /// of the output, truncated; an unlisted conversion value changes nothing.
    /// </summary>
    public void ConvertAmmo(AmmoConversion conversion, float lossRate = 0.25f)
    {
        switch (conversion)
        {
            case AmmoConversion.SmallToMedium:
                // Two small make one medium, e.g. 7 small: 3 pairs, loss (int)0.75 = 0, small left
                // 1, medium +3.
                int smallToConvert = ammoSmall / 2;
                int smallLoss = (int)(smallToConvert * lossRate);
                ammoSmall -= smallToConvert * 2;
                ammoMedium += smallToConvert - smallLoss;
                break;

            case AmmoConversion.MediumToBig:
                // E.g. 10 medium: 5 pairs, loss (int)1.25 = 1, medium left 0, big +4.
                int mediumToConvert = ammoMedium / 2;
                int mediumLoss = (int)(mediumToConvert * lossRate);
                ammoMedium -= mediumToConvert * 2;
                ammoBig += mediumToConvert - mediumLoss;
                break;

            case AmmoConversion.BigToMedium:
                int bigToConvert = ammoBig;
                // Downgrading doubles the count, e.g. 5 big yield 10, loss 2, big left 0, medium
                // +8.
                int bigYield = bigToConvert * 2;
                int bigLoss = (int)(bigYield * lossRate);
                ammoBig -= bigToConvert;
                ammoMedium += bigYield - bigLoss;
                break;

            case AmmoConversion.MediumToSmall:
                int mToConvert = ammoMedium;
                // E.g. 3 medium yield 6, loss (int)1.5 = 1, small +5.
                int mYield = mToConvert * 2;
                int mLoss = (int)(mYield * lossRate);
                ammoMedium -= mToConvert;
                ammoSmall += mYield - mLoss;
                break;
        }
    }

}
#endregion

[Serializable]
public class ScavengeMissionResult
{
    public int lootValue;         // Effektive Ressourcenmenge (Items * SpeedBonus * SkillBonus)
    public int rarityScore;       // Seltenheit (z.B. rareMetal=10, fuel=5, food=1)
    public int peopleStarted;
    public int peopleLost;
    public int peopleSurvived;
    /// <summary>
    /// Any survivor counts as success, regardless of loot.
    /// </summary>
    public bool IsSuccess => peopleSurvived > 0;
    /// <summary>
    /// With nobody started, the ratio reports total loss (1) instead of dividing by zero.
    /// </summary>
    public float LossRatio => peopleStarted == 0 ? 1f : (float)peopleLost / peopleStarted;
    public ResourceBundle loot;

    public override string ToString()
    {
        // The text omits the loot bundle and the survivor count.
        return $"Loot: {lootValue}, Rare: {rarityScore}, Lost: {peopleLost}/{peopleStarted}";
    }
}
