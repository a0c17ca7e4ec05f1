/*
 * Per-category settings for typed-out text snippets: the TextAsset pool, print pacing, simulated
 * pre-delay with dots or percent progress, an optional glitch pass and looping. GetRandomSnippet
 * picks and optionally glitches the text, ToPrintConfig copies the pacing and pre-delay fields
 * into a PrintConfig, and the loop and autoplay fields are read directly by
 * SnippetLibraryBehavior.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SnippetCategoryConfig
{
    [Header("Snippets (.txt als TextAsset)")]
    [Tooltip("Einzelne Textdateien, z.B. start1.txt, start2.txt ...")]
    public List<TextAsset> snippetFiles = new List<TextAsset>();

    [Header("Ausgabe-Verhalten")]
    public StringPrintMode mode = StringPrintMode.ByChar;
    public int delayPerCharMs   = 10;
    public int delayPerLineMs   = 300;

    [Header("Pre-Delay (Simulierte Verarbeitung)")]
    public int preDelayMinMs    = 0;
    public int preDelayMaxMs    = 0;
    public PreDelayProgressMode preDelayMode = PreDelayProgressMode.None;
    public int preDelayTickMinMs = 80;
    public int preDelayTickMaxMs = 120;
    public bool preDelayNewline  = true;

    [Header("Dots (wenn PreDelay = Dots)")]
    public int dotsCount = 3;

    [Header("Percent (wenn PreDelay = Percent)")]
    public PercentStyle percentStyle = PercentStyle.NumberOnly;
    public char percentBarChar       = '|';

    [Header("Glitch-Effekt")]
    public bool useGlitch = false;

    [Range(0f, 1f)] public float glitchChance = 0.15f;
    [Range(0f, 1f)] public float glitchUp     = 0.35f;
    [Range(0f, 1f)] public float glitchMid    = 0.45f;
    [Range(0f, 1f)] public float glitchDown   = 0.35f;

    [Header("Loop-Verhalten")]
    [Tooltip("Beim Aktivieren automatisch abspielen.")]
    public bool autoPlayOnEnable = true;

    [Tooltip("Nach Ausgabe neues Snippet derselben Kategorie anzeigen.")]
    public bool loop = false;

    [Tooltip("Minimale Pause zwischen Loop-Durchläufen (ms).")]
    public int loopDelayMinMs   = 1000;

    [Tooltip("Maximale Pause zwischen Loop-Durchläufen (ms).")]
    public int loopDelayMaxMs   = 2000;

    /// <summary>
    /// Returns a placeholder string when the list is empty or the picked asset is missing or
    /// whitespace-only, so callers get printable text rather than nothing.
    /// </summary>
    public string GetRandomSnippet()
    {
        if (snippetFiles == null || snippetFiles.Count == 0)
            return "// no snippets";

        // Integer Random.Range excludes the upper bound, so with 3 files idx is 0, 1 or 2.
        int idx         = UnityEngine.Random.Range(0, snippetFiles.Count);
        TextAsset asset = snippetFiles[idx];

        if (asset == null || string.IsNullOrWhiteSpace(asset.text))
            return "// empty snippet";

        string raw = asset.text;

        // The glitch works on a new string on every call, so the TextAsset's text itself stays
        // unchanged and each pick can glitch differently.
        if (useGlitch)
            raw = StringPrinter.ApplyGlitch(raw, glitchChance, glitchUp, glitchMid, glitchDown);

        return raw;
    }

    public PrintConfig ToPrintConfig()
    {
        // Starting from PrintConfig.Default means append, cancelCheck and any other field not
        // copied here keep their default values; SnippetLibraryBehavior sets append and
        // cancelCheck after this call.
        var cfg = PrintConfig.Default;
        cfg.mode               = mode;
        cfg.delayPerCharMs     = delayPerCharMs;
        cfg.delayPerLineMs     = delayPerLineMs;

        cfg.preDelayMinMs      = preDelayMinMs;
        cfg.preDelayMaxMs      = preDelayMaxMs;
        cfg.preDelayMode       = preDelayMode;
        cfg.preDelayTickMinMs  = preDelayTickMinMs;
        cfg.preDelayTickMaxMs  = preDelayTickMaxMs;
        cfg.preDelayNewline    = preDelayNewline;

        cfg.dotsCount          = dotsCount;
        cfg.percentStyle       = percentStyle;
        cfg.percentBarChar     = percentBarChar;

        return cfg;
    }
}
