using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Schaltet die Menü-Objekte (Hauptmenü, Optionen, Laden, Forschung, PopUps) um
/// und merkt sich das zuletzt gezeigte Menü, damit OpenLast dorthin zurückkehrt.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager instance;

    [Header("Menüs")]
    [SerializeField] private GameObject mainMenu;
    [SerializeField] private GameObject options;
    [SerializeField] private GameObject loading;
    [SerializeField] private GameObject research;

    [Tooltip("Weitere Menüs, die sich selbst öffnen (Pause, Möbel, ...): zählen für InUse, werden von CloseMenu/Reset geschlossen und sind Ziel von OpenLast.")]
    [SerializeField] private List<GameObject> otherMenus = new List<GameObject>();

    [Header("PopUps")]
    public ConfirmPopUp confirmPopUp;
    public ResearchPopUp researchPopUp;

    private GameObject current; // zuletzt geöffnetes Menü
    private GameObject last;    // Menü davor (Ziel von OpenLast)

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.LogError("UIManager darf nur einmal existieren.");
            Destroy(this);
            return;
        }
        instance = this;
    }

    /// <summary>Ist gerade irgendein Menü offen?</summary>
    public static bool InUse()
    {
        return instance != null && instance.Shown() != null;
    }

    public void OpenMainMenu() => Open(mainMenu);
    public void OpenOptions() => Open(options);
    public void OpenLoading() => Open(loading);
    public void OpenResearch() => Open(research);

    /// <summary>
    /// Öffnet das Forschungs-PopUp über dem aktuellen Menü (das bleibt offen).
    /// Wird neu aktiviert, damit OnEnable die neu gesetzte Forschung zeigt.
    /// </summary>
    public void OpenResearchPopUp()
    {
        if (researchPopUp == null) return;
        GameObject popUp = researchPopUp.gameObject;

        GameObject shown = Shown();
        if (shown != null && shown != popUp) last = shown;

        popUp.SetActive(false);
        popUp.SetActive(true);
        current = popUp;
    }

    /// <summary>Zurück zum vorherigen Menü; ohne eines wird nur geschlossen.</summary>
    public void OpenLast()
    {
        if (last != null) Open(last);
        else CloseMenu();
    }

    /// <summary>Schließt alle offenen Menüs und merkt sich das gezeigte.</summary>
    public void CloseMenu()
    {
        GameObject shown = Shown();
        foreach (GameObject menu in Menus())
            if (menu.activeSelf) menu.SetActive(false);

        if (shown != null) last = shown;
        current = null;
    }

    /// <summary>Schließt das oberste Menü (z.B. ein PopUp) und zeigt das vorherige.</summary>
    public void CloseMenuOpenLast()
    {
        GameObject back = last;
        GameObject shown = Shown();
        if (shown != null) shown.SetActive(false);

        current = null;
        last = null;
        if (back != null && back != shown) Open(back);
    }

    /// <summary>Alle Menüs zu, nichts gemerkt.</summary>
    public void Reset()
    {
        foreach (GameObject menu in Menus())
            if (menu.activeSelf) menu.SetActive(false);
        current = null;
        last = null;
    }

    private void Open(GameObject menu)
    {
        if (menu == null) return;

        GameObject shown = Shown();
        if (shown != null && shown != menu)
        {
            shown.SetActive(false);
            last = shown;
        }

        current = menu;
        if (!menu.activeSelf) menu.SetActive(true);
    }

    /// <summary>Das gerade gezeigte Menü: das zuletzt geöffnete, sonst das erste aktive.</summary>
    private GameObject Shown()
    {
        if (current != null && current.activeSelf) return current;
        foreach (GameObject menu in Menus())
            if (menu.activeSelf) return menu;
        return null;
    }

    private IEnumerable<GameObject> Menus()
    {
        if (researchPopUp != null) yield return researchPopUp.gameObject;
        if (confirmPopUp != null) yield return confirmPopUp.gameObject;
        if (mainMenu != null) yield return mainMenu;
        if (options != null) yield return options;
        if (loading != null) yield return loading;
        if (research != null) yield return research;
        foreach (GameObject menu in otherMenus)
            if (menu != null) yield return menu;
    }
}
