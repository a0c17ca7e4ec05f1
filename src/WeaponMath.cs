using Unity.Mathematics;

/// <summary>
/// Einige Hilfsfunktionen für Waffen: Range, Threshold, Cooldown, Reload.
/// </summary>
public static class WeaponMath
{
    /// <summary>
    /// Ist die Distanz innerhalb des Bereichs?
    /// </summary>
    public static bool InRange(float distance, Range range)
    {
        // Both ends are inclusive.
        return distance >= range.min && distance <= range.max;
    }

    /// <summary>
    /// Reicht der Threshold des Ziels für eine Schussabgabe?
    /// </summary>
    public static bool InThreshold(float alignment, float threshold)
    {
        // This is inclusive, so an alignment equal to the threshold passes.
        return alignment >= threshold;
    }

    /// <summary>
    /// Reduziert den Cooldown und gibt zurück, ob die Waffe noch gesperrt ist.
    /// </summary>
    /// <param name="cooldown">Aktueller Cooldown, wird per ref aktualisiert.</param>
    /// <param name="deltaTime">Frame-Zeit.</param>
    /// <param name="rpm">Feuerrate (RPM).</param>
    /// <returns>True wenn noch im Cooldown, sonst false.</returns>
    public static bool InCooldown(ref float cooldown, float deltaTime, float rpm)
    {
        cooldown -= deltaTime;
        // Reaching zero re-arms the timer and reports ready in the same call, so a false result
        // means fire now. Leftover negative time is dropped. 600 rpm gives 0.1 s, and rpm below 1
        // counts as 1, which gives 60 s.
        if (cooldown <= 0f)
        {
            cooldown = 60f / math.max(1f, rpm);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Lädt das Magazin nach Verzögerung und lädt Munition nach.
    /// </summary>
    /// <param name="reloading">Timer, wird per ref aktualisiert.</param>
    /// <param name="deltaTime">Frame-Zeit.</param>
    /// <param name="reloadTime">Dauer des Nachladens.</param>
    /// <param name="mag">Aktuelle Anzahl Patronen im Magazin.</param>
    /// <param name="magSize">Maximale Magazingröße.</param>
    /// <param name="ammo">Verfügbare Zusatzmunition, per ref.</param>
    /// <param name="magOut">Neue Anzahl Patronen im Magazin nach dem Nachladen, per ref.</param>
    /// <returns>True wenn noch im Nachladevorgang, sonst false.</returns>
    public static bool InReload(ref float reloading, float deltaTime, float reloadTime, int mag, int magSize, ref int ammo, ref int magOut)
    {
        // Reload runs only with an empty magazine and spare ammo; otherwise it reports false and
        // leaves magOut untouched.
        if (mag > 0 || ammo <= 0)
            return false;

        // Timer setzen, wenn Reload noch nicht läuft
        if (reloading <= 0f)
            reloading = reloadTime;

        // The countdown begins on the same call that sets the timer.
        reloading -= deltaTime;

        if (reloading > 0f)
            return true;

        // Reload abschließen
        reloading = 0f;

        // mag is 0 here, so this fills up to magSize. magSize 30 with 12 ammo gives magOut 12 and
        // ammo 0.
        int needed = magSize - mag;
        int toLoad = math.min(needed, ammo);

        if (toLoad > 0)
        {
            // magOut is written only when a reload completes, so the caller has to copy it into
            // its magazine.
            magOut = mag + toLoad;
            ammo -= toLoad;
        }

        return false;
    }

    /// <summary>
    /// Gibt zurück, ob das Ziel im Zielbereich ist und gefeuert werden darf.
    /// </summary>
    public static bool CanFire(float distance, float alignment, Range range, float threshold, int roundsInMag)
    {
        return InRange(distance, range)
            && InThreshold(alignment, threshold)
            && roundsInMag > 0;
    }
}
