/*
 * Builds the boot scene, runs Engine.Frames(90), then asserts the main-menu state: five named
 * buttons, UIManager in use, the economy object inactive, GameManager in main-menu mode and no
 * recorded engine errors.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootSceneStartsToTheMainMenu()
    {
        BootScene.Build();
        Engine.Frames(90);

        foreach (var button in new[] { "Continue", "NewGame", "LoadGame", "Options", "Exit" })
            Assert.IsType<Button>(UIStandIn.Find(button));
        Assert.True(UIManager.InUse());
        Assert.False(EconomyManager.Instance.gameObject.activeSelf);
        Assert.True(GameManager.instance.IsMainMenu());
        Assert.Empty(Engine.Errors);
    }
}
