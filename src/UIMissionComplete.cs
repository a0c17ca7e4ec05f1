/*
 * Shows a scavenge mission's summary in a panel. SetResult stores the result and activates the
 * object, which triggers OnEnable. OnEnable builds the summary text and prints it into the Info
 * label through StringPrinter.PrintSmart, passing a check that turns true once this component is
 * no longer active and enabled. The Cancel button hides the panel again.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UIElements;

public class UIMissionComplete : MonoBehaviour
{
    [SerializeField] private int chardelay = 5;
    [SerializeField] private int linedalay = 50;

    private ScavengeMissionResult result;
    /// <summary>
    /// OnEnable reads result, so the result is stored before SetActive triggers it.
    /// </summary>
    public void SetResult(ScavengeMissionResult result)
    {
        this.result = result;
        gameObject.SetActive(true);
    }
    private void OnEnable()
    {
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;

        var label = root.Q<Label>("Info");
        string text = GenerateSummary(result);
        var cancelButton = root.Q<Button>("Cancel");


        cancelButton.RegisterCallback<ClickEvent>(evt =>
        {
            gameObject.SetActive(false);
        });

        PrintAsync();

        async void PrintAsync()
        {
            // The lambda lets the printer check whether the panel has been closed while it is
            // still printing.
            await StringPrinter.PrintSmart(label, text, chardelay, linedalay, () => !isActiveAndEnabled);
        }
    }

    private string GenerateSummary(ScavengeMissionResult result)
    {
        var loot = result.loot;

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Mission Complete!");
        sb.AppendLine($"People survived: {result.peopleSurvived}");
        // The lost count is shown only when it is above zero.
        if (result.peopleLost > 0) sb.AppendLine($"People lost: {result.peopleLost}");
        sb.AppendLine($"Loot value: {result.lootValue}");
        sb.AppendLine($"Rarity score: {result.rarityScore}");
        sb.AppendLine();


        StringBuilder lootBuilder = new StringBuilder();
        bool anyLoot = false;

        // Adds a bullet line only for positive amounts and records that something was found, so
        // zero entries are left out.
        void AddLoot(string label, int value)
        {
            if (value > 0)
            {
                lootBuilder.AppendLine($"• {label}: {value}");
                anyLoot = true;
            }
        }

        AddLoot("Metal", loot.metal);
        AddLoot("Rare Metal", loot.rareMetal);
        AddLoot("Fuel", loot.fuel);
        AddLoot("Ammo (Small)", loot.ammoSmall);
        AddLoot("Ammo (Medium)", loot.ammoMedium);
        AddLoot("Ammo (Big)", loot.ammoBig);
        AddLoot("Explosives", loot.explosives);
        AddLoot("Construction Materials", loot.construction);
        AddLoot("Food", loot.food);
        AddLoot("Energy", loot.energy);
        AddLoot("People", loot.people);

        sb.AppendLine("Found resources:");
        // If every amount is zero, the list reads "Found resources:" followed by "• None".
        if (anyLoot)
            sb.Append(lootBuilder);
        else
            sb.AppendLine("• None");
        return sb.ToString();
    }

}
