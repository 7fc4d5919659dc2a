using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootstrapTests : GameTest
{
    [Fact]
    public void ManagersComeUpInOrderAndTheNextSceneWaitsForTheDelay()
    {
        Engine.RegisterScene("Next", () => new GameObject("Marker"));
        Managers.Boot(nextScene: "Next");

        // Each manager's Setup reads the one before it: audio the saved volumes, language the bus.
        Assert.NotNull(SaveSettingsManager.Instance);
        Assert.NotNull(GameManager.Instance.EventBus);
        Assert.Equal(1f, Managers.Fade.alpha);
        Assert.Equal(0.2f * 0.9f, Managers.Music.volume, 3);
        Assert.Equal("ru", LanguageManager.Instance.GetCurrentLanguage());

        // Loading starts after 0.5 s and holds at 0.9 for the 1 s delay before activation.
        Engine.RunSeconds(1.4f);
        Assert.Equal("Scene", SceneManager.GetActiveScene().name);
        Engine.RunSeconds(0.2f);
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
        Assert.NotNull(LanguageManager.Instance);
        Assert.Null(Engine.Find("Bootstrap"));
    }
}
