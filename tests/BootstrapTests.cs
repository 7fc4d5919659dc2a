using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootstrapTests : GameTest
{
    [Fact]
    public void ManagersComeUpInOrderAndTheNextSceneWaitsForTheDelay()
    {
        Engine.RegisterScene("Next", () => new GameObject("Marker"));
        Engine.Compose("Boot", () =>
        {
            var save = new GameObject("Save").AddComponent<SaveSettingsManager>();
            var game = new GameObject("Game").AddComponent<GameManager>();
            GameObject fadeObject = new GameObject("Fade");
            var fade = fadeObject.AddComponent<FadeScreen>();
            Engine.Set(fade, "_canvasGroup", fadeObject.AddComponent<CanvasGroup>());
            GameObject audioObject = new GameObject("Audio");
            var audio = audioObject.AddComponent<AudioManager>();
            Engine.Set(audio, "_musicSource", audioObject.AddComponent<AudioSource>());
            Engine.Set(audio, "_sfxSource", audioObject.AddComponent<AudioSource>());
            var language = new GameObject("Language").AddComponent<LanguageManager>();

            var boot = new GameObject("Bootstrap").AddComponent<Bootstrap>();
            Engine.Set(boot, "_saveSettingsManager", save);
            Engine.Set(boot, "_gameManager", game);
            Engine.Set(boot, "_fadeScreen", fade);
            Engine.Set(boot, "_audioManager", audio);
            Engine.Set(boot, "_languageManager", language);
            Engine.Set(boot, "_delayAtMaxProgress", 1f);
            Engine.Set(boot, "_nextSceneName", "Next");
        });

        // Each manager's Setup reads the one before it: audio the saved volumes, language the bus.
        Assert.NotNull(SaveSettingsManager.Instance);
        Assert.NotNull(GameManager.Instance.EventBus);
        Assert.Equal(1f, Engine.Find("Fade").GetComponent<CanvasGroup>().alpha);
        Assert.Equal(0.2f * 0.9f, Engine.Find("Audio").GetComponent<AudioSource>().volume, 3);
        Assert.Equal("ru", LanguageManager.Instance.GetCurrentLanguage());

        Engine.RunSeconds(1.4f);
        Assert.Equal("Boot", SceneManager.GetActiveScene().name);
        Engine.RunSeconds(0.2f);
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
        Assert.NotNull(LanguageManager.Instance);
        Assert.Null(Engine.Find("Bootstrap"));
    }
}
