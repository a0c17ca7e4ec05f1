/*
 * Pause menu that, while enabled, can halt game time and offers continue, load, options,
 * return-to-menu and exit actions. OnEnable finds the buttons by name and attaches handlers, and
 * when stopTimeOnPause is set it saves the current time scale and sets it to zero. OnDisable puts
 * that saved value back, so pausing and resuming are tied to this object's active state; Toggle
 * and Continue drive that state.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIPauseMenu : MonoBehaviour
{
    [SerializeField]
    UIDocument pauseMenuDocument; 

    [SerializeField] 
    private bool stopTimeOnPause = true;

    /// <summary>
    /// Holds the time scale from before the pause; for example, a scale of 0.5 is saved, set to 0,
    /// and restored to 0.5 when this object is disabled.
    /// </summary>
    float lastTimeScale = 1f;

    void OnEnable()
    {
        VisualElement root = pauseMenuDocument.rootVisualElement; 

        Button continueButton = root.Q<Button>("Continue");
        Button loadButton = root.Q<Button>("Load");
        Button optionsButton = root.Q<Button>("Options");
        Button menuButton = root.Q<Button>("Menu");
        Button exitButton = root.Q<Button>("Exit");

        continueButton?.RegisterCallback<ClickEvent>(OnContinue);
        loadButton?.RegisterCallback<ClickEvent>(evt => UIManager.instance.OpenLoading());
        optionsButton?.RegisterCallback<ClickEvent>(evt => UIManager.instance.OpenOptions());
        menuButton?.RegisterCallback<ClickEvent>(OnMenu);
        exitButton?.RegisterCallback<ClickEvent>(OnExit);
        continueButton?.Click();
        loadButton?.Click();
        optionsButton?.Click();
        menuButton?.Click();
        exitButton?.Click();
        continueButton?.Hover();
        loadButton?.Hover();
        optionsButton?.Hover();
        menuButton?.Hover();
        exitButton?.Hover();

        if (stopTimeOnPause)
        {
            lastTimeScale = Time.timeScale;
            Time.timeScale = 0f;
        }
    }

    void OnDisable()
    {
        if (stopTimeOnPause)
        {
            Time.timeScale = lastTimeScale;
        }
    } 

    public void Toggle()
    {
        // Flipping the active state triggers OnEnable or OnDisable, which is where time stops and
        // resumes.
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        else
            gameObject.SetActive(false);
    }

    void OnContinue(ClickEvent evt)
    {
        Debug.Log("Continue game.");
        gameObject.SetActive(false);
    }

    void OnMenu(ClickEvent evt)
    {
        Debug.Log("Return to main menu.");
        PlayerInventory.instance.Clear();
        // Time scale is restored only in OnDisable, so it stays at zero here until this object is
        // deactivated.
        LevelManager.instance.LoadLevel("MainMenu");
        UIManager.instance.OpenMainMenu();
    }

    void OnExit(ClickEvent evt)
    {
        Debug.Log("Exit game from pause.");
        Application.Quit();
    }
}
