/*
 * Connects the five main menu buttons, found by name in the assigned UI document, to their actions
 * on each enable. Continue and New Game both hide this menu and switch on the economy and time
 * managers' objects; New Game also loads "OutdoorsScene" and sets the game manager's newGame flag.
 * Load and Options hand off to UIManager, and Exit quits the application.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIMainMenu : MonoBehaviour
{
    [SerializeField]
    UIDocument mainMenuDocument;

    void OnEnable()
    {
        VisualElement root = mainMenuDocument.rootVisualElement;

        Button continueButton = root.Q<Button>("Continue");
        Button newGame = root.Q<Button>("NewGame");
        Button loadGame = root.Q<Button>("LoadGame");
        Button options = root.Q<Button>("Options");
        Button exit = root.Q<Button>("Exit");

        continueButton.RegisterCallback<ClickEvent>(OnContinue);
        newGame.RegisterCallback<ClickEvent>(OnNewGame);
        loadGame.RegisterCallback<ClickEvent>(OnLoadGame);
        options.RegisterCallback<ClickEvent>(OnOptions);
        exit.RegisterCallback<ClickEvent>(OnExit);

        continueButton.Hover();
        newGame.Hover();
        loadGame.Hover();
        options.Hover();
        exit.Hover();
    }

    void OnContinue(ClickEvent evt)
    {
        gameObject.SetActive(false);
        AudioManager.Instance.Play(UISoundType.ButtonClick);
        // These manager objects are turned on here so that the economy and time systems start with
        // play, not while the menu is up.
        EconomyManager.Instance.gameObject.SetActive(true);
        TimeManager.instance.gameObject.SetActive(true);
    }

    void OnNewGame(ClickEvent evt)
    {
        gameObject.SetActive(false);
        // The scene is loaded by name, so it must match a scene the LevelManager can load.
        LevelManager.instance.LoadLevel("OutdoorsScene");
        AudioManager.Instance.Play(UISoundType.ButtonClick);
        EconomyManager.Instance.gameObject.SetActive(true);
        TimeManager.instance.gameObject.SetActive(true);
        GameManager.instance.newGame = true;
    }

    void OnLoadGame(ClickEvent evt)
    {
        UIManager.instance.OpenLoading();
        AudioManager.Instance.Play(UISoundType.ButtonClick);
    }

    void OnOptions(ClickEvent evt)
    {
        UIManager.instance.OpenOptions();
        AudioManager.Instance.Play(UISoundType.ButtonClick);
    }

    void OnExit(ClickEvent evt)
    {
        AudioManager.Instance.Play(UISoundType.ButtonClick);
        // Application.Quit has no effect when running in the editor.
        Application.Quit();
    }
}
