/*
 * Static helpers that write text into a UI Toolkit Label all at once, line by line, char by char,
 * or both, with an optional cancel callback checked before each visible step. Print is the entry
 * point taking a PrintConfig: it waits a random pre-delay, optionally showing dots or a percent
 * bar, then dispatches on mode and on whether to replace or append. The public printers clear the
 * label first, while the private Append variants keep existing text, including any pre-delay
 * progress. ApplyGlitch is a separate pure string transform.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// StringPrinter - UI Toolkit string printers (Label target)
/// </summary>
public static class StringPrinter
{
    /// <summary>
    /// Splitting on '\n' and re-adding "\n" after every piece gives the output a trailing newline:
    /// "a\nb" becomes "a\nb\n". On cancel, the lines printed so far stay in the label.
    /// </summary>
    public static async Task PrintByLine(Label target, string text, int delayPerLineMs = 50, System.Func<bool> cancelCheck = null)
    {
        if (target == null || string.IsNullOrEmpty(text)) return;
        target.text = "";
        string[] lines = text.Split('\n');
        foreach (string line in lines)
        {
            if (cancelCheck?.Invoke() == true) return;
            target.text += line + "\n";
            await Task.Delay(delayPerLineMs);
        }
    }

    /// <summary>
    /// Each char waits delayPerCharMs, so 100 chars at the default 10 ms take about one second.
    /// </summary>
    public static async Task PrintByChar(Label target, string text, int delayPerCharMs = 10, System.Func<bool> cancelCheck = null)
    {
        if (target == null || string.IsNullOrEmpty(text)) return;
        target.text = "";
        foreach (char c in text)
        {
            if (cancelCheck?.Invoke() == true) return;
            target.text += c;
            await Task.Delay(delayPerCharMs);
        }
    }

    public static void PrintInstant(Label target, string text)
    {
        if (target == null) return;
        target.text = text;
    }

    /// <summary>
    /// Combines both pacing styles: a per-char delay inside a line, then a longer per-line pause
    /// after the newline. Cancel is checked before each char and again before each line pause.
    /// </summary>
    public static async Task PrintSmart(Label target, string text, int delayPerCharMs = 10, int delayPerLineMs = 300, System.Func<bool> cancelCheck = null)
    {
        if (target == null || string.IsNullOrEmpty(text)) return;
        target.text = "";
        string[] lines = text.Split('\n');
        foreach (string line in lines)
        {
            foreach (char c in line)
            {
                if (cancelCheck?.Invoke() == true) return;
                target.text += c;
                await Task.Delay(delayPerCharMs);
            }
            target.text += "\n";
            if (cancelCheck?.Invoke() == true) return;
            await Task.Delay(delayPerLineMs);
        }
    }

    /// <summary>
    /// Same as PrintByLine but without the null/empty guard or clearing, so callers must validate
    /// target and text first.
    /// </summary>
    private static async Task PrintByLineAppend(Label target, string text, int delayPerLineMs, System.Func<bool> cancelCheck)
    {
        string[] lines = text.Split('\n');
        foreach (string line in lines)
        {
            if (cancelCheck?.Invoke() == true) return;
            target.text += line + "\n";
            await Task.Delay(delayPerLineMs);
        }
    }
    private static async Task PrintByCharAppend(Label target, string text, int delayPerCharMs, System.Func<bool> cancelCheck)
    {
        foreach (char c in text)
        {
            if (cancelCheck?.Invoke() == true) return;
            target.text += c;
            await Task.Delay(delayPerCharMs);
        }
    }
    private static async Task PrintSmartAppend(Label target, string text, int delayPerCharMs, int delayPerLineMs, System.Func<bool> cancelCheck)
    {
        string[] lines = text.Split('\n');
        foreach (string line in lines)
        {
            foreach (char c in line)
            {
                if (cancelCheck?.Invoke() == true) return;
                target.text += c;
                await Task.Delay(delayPerCharMs);
            }
            target.text += "\n";
            if (cancelCheck?.Invoke() == true) return;
            await Task.Delay(delayPerLineMs);
        }
    }
    private static void PrintInstantAppend(Label target, string text)
    {
        target.text += text;
    }

    /// <summary>
    /// An empty or null text returns before any pre-delay, so no progress indicator appears.
    /// </summary>
    public static async Task Print(Label target, string text, PrintConfig config)
    {
        if (target == null || string.IsNullOrEmpty(text)) return;

        // With both bounds at or below zero, RandomBetween yields 0 and the pre-delay is skipped
        // entirely.
        int preDelay = RandomBetween(config.preDelayMinMs, config.preDelayMaxMs);
        if (preDelay > 0)
        {
            bool canceled = await RunPreDelay(target, preDelay, config, config.append);
            if (canceled) return;
        }

        // Checked again so that a cancel raised during a zero or skipped pre-delay still stops
        // printing.
        if (config.cancelCheck?.Invoke() == true) return;

        switch (config.mode)
        {
            case StringPrintMode.Instant:
                // In non-append modes the chosen printer overwrites the label, wiping any dots or
                // percent line left by the pre-delay.
                if (config.append) PrintInstantAppend(target, text); else PrintInstant(target, text);
                break;
            case StringPrintMode.ByLine:
                if (config.append) await PrintByLineAppend(target, text, config.delayPerLineMs, config.cancelCheck);
                else await PrintByLine(target, text, config.delayPerLineMs, config.cancelCheck);
                break;
            case StringPrintMode.Smart:
                if (config.append) await PrintSmartAppend(target, text, config.delayPerCharMs, config.delayPerLineMs, config.cancelCheck);
                else await PrintSmart(target, text, config.delayPerCharMs, config.delayPerLineMs, config.cancelCheck);
                break;
            // Covers char-by-char mode and any mode value not listed above.
            default:
                if (config.append) await PrintByCharAppend(target, text, config.delayPerCharMs, config.cancelCheck);
                else await PrintByChar(target, text, config.delayPerCharMs, config.cancelCheck);
                break;
        }
    }

    /// <summary>
    /// Returns true when cancelled so Print can stop before writing any text.
    /// </summary>
    private static async Task<bool> RunPreDelay(Label target, int durationMs, PrintConfig cfg, bool append)
    {
        if (cfg.preDelayMode == PreDelayProgressMode.None)
        {
            await Task.Delay(durationMs);
            return cfg.cancelCheck?.Invoke() == true;
        }

        // Elapsed time is the sum of random tick lengths, so the final tick can overshoot
        // durationMs.
        int elapsed = 0;
        int dots = 0;
        int lastPercent = -1;

        while (elapsed < durationMs)
        {
            if (cfg.cancelCheck?.Invoke() == true) return true;
            int step = RandomBetween(cfg.preDelayTickMinMs, cfg.preDelayTickMaxMs);
            // A tick range at or below zero would make the loop spin forever, so it falls back to
            // 80 ms.
            if (step <= 0) step = 80;

            // Progress is measured before the current tick's delay.
            float t = Mathf.Clamp01(elapsed / (float)durationMs);
            int percent = Mathf.Clamp(Mathf.RoundToInt(t * 100f), 0, 100);

            switch (cfg.preDelayMode)
            {
                case PreDelayProgressMode.Dots:
                    dots++;
                    // Dots cycle from 1 to dotsCount, defaulting to 3: ".", "..", "...", ".", and
                    // so on. In append mode, one dot is added per tick and the string never
                    // shrinks.
                    if (dots > (cfg.dotsCount > 0 ? cfg.dotsCount : 3)) dots = 1;
                    if (append) target.text += ".";
                    else target.text = new string('.', dots);
                    break;
                case PreDelayProgressMode.Percent:
                    // The percent line is only rewritten when the rounded value changes, which
                    // limits text churn on short ticks.
                    if (percent != lastPercent)
                    {
                        var line = BuildPercentLine(percent, cfg);
                        if (append)
                        {
                            // Each appended percent line starts on its own line unless the label
                            // is empty or already ends with a newline.
                            target.text += (!target.text.EndsWith("\n") && target.text.Length > 0 ? "\n" : "") + line;
                        }
                        else
                        {
                            target.text = line;
                        }
                        lastPercent = percent;
                    }
                    break;
            }

            await Task.Delay(step);
            elapsed += step;
        }

        // Writes a final 100% line after the loop, which completes the bar even when the last tick
        // ended below it.
        if (cfg.preDelayMode == PreDelayProgressMode.Percent)
        {
            var line = BuildPercentLine(100, cfg);
            if (append) target.text += (!target.text.EndsWith("\n") && target.text.Length > 0 ? "\n" : "") + line;
            else target.text = line;
        }

        // This newline is added in both modes, separating the indicator from appended text.
        if (cfg.preDelayNewline) target.text += "\n";
        return cfg.cancelCheck?.Invoke() == true;
    }

    private static string BuildPercentLine(int percent, PrintConfig cfg)
    {
        switch (cfg.percentStyle)
        {
            case PercentStyle.NumberOnly:
                return percent.ToString() + "%";
            case PercentStyle.NumberAndBars:
            default:
                // One bar char per percent, so 42 gives "[" plus 42 bars plus "] 42%".
                int count = Mathf.Clamp(percent, 0, 100);
                // An unset char field equals '\0', which is treated as "use the default '|'".
                char ch = cfg.percentBarChar == default(char) ? '|' : cfg.percentBarChar;
                string bars = count > 0 ? new string(ch, count) : "";
                return "[" + bars + "] " + percent.ToString() + "%";
        }
    }

    private static int RandomBetween(int min, int max)
    {
        // A non-positive range means "no delay" to every caller.
        if (min <= 0 && max <= 0) return 0;
        if (max < min) { var t = max; max = min; min = t; }
        // Unity's int Range excludes max, hence +1. For example, (200, 100) is swapped and returns
        // 100 through 200 inclusive.
        return UnityEngine.Random.Range(min, max + 1);
    }

    /// <summary>
    /// Leaves whitespace untouched and, for each other char with probability chance, appends random
    /// chars from upSet, midSet and downSet after it.
    /// </summary>
    public static string ApplyGlitch(string text, float chance = 0.15f, float up = 0.35f, float mid = 0.45f, float down = 0.35f)
    {
        if (string.IsNullOrEmpty(text) || chance <= 0f) return text;
        string upSet = "̍̎̄̅̿̑̆̐͛̾";
        string midSet = "̴̡̢̧̨̛̀́̕͘";
        string downSet = "̖̗̘̙̜̝̞̟̠̣";

        System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length * 2);
        for (int i = 0; i < text.Length; i++)
        {
            char ch = text[i];
            if (char.IsWhiteSpace(ch))
            {
                sb.Append(ch);
                continue;
            }

            // With chance at 1 or above, this never passes, so every non-whitespace char is
            // decorated.
            if (Random.value > chance)
            {
                sb.Append(ch);
                continue;
            }

            sb.Append(ch);
            // Int Range excludes the max. With up = 0.35, CeilToInt(1.05) = 2 gives 0 or 1 marks,
            // and up = 0 always gives 0.
            int upCount = Random.Range(0, Mathf.CeilToInt(3f * up));
            int midCount = Random.Range(0, Mathf.CeilToInt(3f * mid));
            int downCount = Random.Range(0, Mathf.CeilToInt(3f * down));

            for (int u = 0; u < upCount; u++) sb.Append(upSet[Random.Range(0, upSet.Length)]);
            for (int m = 0; m < midCount; m++) sb.Append(midSet[Random.Range(0, midSet.Length)]);
            for (int d = 0; d < downCount; d++) sb.Append(downSet[Random.Range(0, downSet.Length)]);
        }

        return sb.ToString();
    }
}
