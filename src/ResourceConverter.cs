/*
 * Converts ammunition between sizes inside a resource bundle. Two smaller rounds make one larger,
 * and one larger round makes two smaller. CanConvert checks the input stock before TryConvertAmmo
 * changes the bundle by reference.
 */
using UnityEngine;

public static class ResourceConverter
{
    /// <summary>
    /// Prüft, ob eine Munitionsumwandlung möglich ist.
    /// </summary>
    public static bool CanConvert(ResourceBundle bundle, AmmoConversion conversion)
    {
        switch (conversion)
        {
            case AmmoConversion.SmallToMedium:
                return bundle.ammoSmall >= 2;
            case AmmoConversion.MediumToBig:
                return bundle.ammoMedium >= 2;
            case AmmoConversion.BigToMedium:
                return bundle.ammoBig >= 1;
            case AmmoConversion.MediumToSmall:
                return bundle.ammoMedium >= 1;
            default:
                return false;
        }
    }

    /// <summary>
    /// Wandelt Munition um. Gibt true bei Erfolg, false bei Fehler.
    /// </summary>
    public static bool TryConvertAmmo(ref ResourceBundle bundle, AmmoConversion conversion, float lossRate)
    {
        // The input is removed in full in every case; lossRate only reduces the output.
        if (!CanConvert(bundle, conversion))
            return false;

        switch (conversion)
        {
            case AmmoConversion.SmallToMedium:
                bundle.ammoSmall -= 2;
                // Example: lossRate 0.5 still yields 1 here, because floor(0.5) is 0. A lossRate
                // of 1 or more yields nothing.
                bundle.ammoMedium += Mathf.Max(0, 1 - Mathf.FloorToInt(lossRate));
                return true;

            case AmmoConversion.MediumToBig:
                bundle.ammoMedium -= 2;
                bundle.ammoBig += Mathf.Max(0, 1 - Mathf.FloorToInt(lossRate));
                return true;

            case AmmoConversion.BigToMedium:
                bundle.ammoBig -= 1;
                // The loss is doubled before flooring, so lossRate 0.5 yields 1 medium round and
                // 0.25 still yields 2.
                bundle.ammoMedium += Mathf.Max(0, 2 - Mathf.FloorToInt(2 * lossRate));
                return true;

            case AmmoConversion.MediumToSmall:
                bundle.ammoMedium -= 1;
                bundle.ammoSmall += Mathf.Max(0, 2 - Mathf.FloorToInt(2 * lossRate));
                return true;
        }

        return false;
    }
}
