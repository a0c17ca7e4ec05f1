/*
 * Shows a yes/no popup and hands the answer back as a Task<bool>. Show activates the object, fills
 * the text and creates a fresh completion source, and a Confirm or Cancel click completes it
 * through Close.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

public class ConfirmPopUp : MonoBehaviour
{
    [SerializeField] private UIDocument document;

    private Label infoLabel;
    private Button confirmButton;
    private Button cancelButton;

    private TaskCompletionSource<bool> tcs;

    private void OnEnable()
    {
        VisualElement root = document.GetRoot();
        infoLabel = root.Q<Label>("Info");
        confirmButton = root.Q<Button>("Confirm");
        cancelButton = root.Q<Button>("Cancel");

        confirmButton.RegisterCallback<ClickEvent>(evt => Close(true));
        confirmButton.Hover();
        confirmButton.Confirm();

        cancelButton.RegisterCallback<ClickEvent>(evt => Close(false));
        cancelButton.Hover();
        cancelButton.Cancel();
    }
    public Task<bool> Show(string message)
    {
        gameObject.SetActive(true);
        infoLabel.text = message;
        tcs = new TaskCompletionSource<bool>();
        return tcs.Task;
    }
    private void Close(bool result)
    {
        // TrySetResult plus clearing tcs means later clicks complete nothing; the object is then
        // deactivated.
        tcs?.TrySetResult(result);
        tcs = null;
        gameObject.SetActive(false);
    }
}
