/// <summary>
/// Einstellungen für StringPrinter.Print: Ausgabemodus, Verzögerungen, Pre-Delay-Anzeige,
/// Anhängen statt Ersetzen und Abbruchprüfung.
/// </summary>
public struct PrintConfig
{
    // Ausgabe-Verhalten
    public StringPrintMode mode;
    public int delayPerCharMs;
    public int delayPerLineMs;

    // Pre-Delay (simulierte Verarbeitung)
    public PreDelayProgressMode preDelayMode;
    public int preDelayMinMs;
    public int preDelayMaxMs;
    public int preDelayTickMinMs;
    public int preDelayTickMaxMs;
    public bool preDelayNewline;

    // Dots / Percent
    public int dotsCount;
    public PercentStyle percentStyle;
    public char percentBarChar;

    // Text anhängen statt ersetzen
    public bool append;
    // Liefert true, wenn die Ausgabe abgebrochen werden soll
    public System.Func<bool> cancelCheck;

    /// <summary>Standardwerte (wie SnippetCategoryConfig).</summary>
    public static PrintConfig Default => new PrintConfig();
}
