using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Engine state is global: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty engine with its own settings folder and a captured log.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly StringWriter Log = new StringWriter();

    protected GameTest()
    {
        Engine.Reset();
        Engine.Output = Log;
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Application.persistentDataPath);
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(Application.persistentDataPath, true);
    }
}

/// <summary>The persistent managers as the Bootstrap scene initialises them, composed with the scene under test.</summary>
internal static class Managers
{
    public static readonly string SettingsFile = "/settings.json";

    public static CanvasGroup Fade => Engine.Find("Fade").GetComponent<CanvasGroup>();
    public static AudioSource Music => Engine.Find("Music").GetComponent<AudioSource>();
    public static AudioSource Sfx => Engine.Find("SFX").GetComponent<AudioSource>();

    /// <summary>With a next scene, Bootstrap loads it as the bootstrap scene does; without, the managers only come up.</summary>
    public static void Boot(Action scene = null, string nextScene = null)
    {
        Engine.Compose("Scene", () =>
        {
            var boot = new GameObject("Bootstrap").AddComponent<Bootstrap>();
            Engine.Set(boot, "_isBootstrapScene", nextScene != null);
            Engine.Set(boot, "_nextSceneName", nextScene);
            Engine.Set(boot, "_saveSettingsManager", new GameObject("Save").AddComponent<SaveSettingsManager>());
            Engine.Set(boot, "_gameManager", new GameObject("Game").AddComponent<GameManager>());
            var fade = new GameObject("Fade").AddComponent<FadeScreen>();
            Engine.Set(fade, "_canvasGroup", fade.gameObject.AddComponent<CanvasGroup>());
            Engine.Set(boot, "_fadeScreen", fade);
            var audio = new GameObject("Audio").AddComponent<AudioManager>();
            Engine.Set(audio, "_musicSounds", Sounds("music_MainMenuTheme_2", "music_MainMenuTheme"));
            Engine.Set(audio, "_sfxSounds", Sounds("sfx_door_close", "sfx_dangeon_steps", "sfx_evil_laughter"));
            Engine.Set(audio, "_musicSource", new GameObject("Music").AddComponent<AudioSource>());
            Engine.Set(audio, "_sfxSource", new GameObject("SFX").AddComponent<AudioSource>());
            Engine.Set(boot, "_audioManager", audio);
            Engine.Set(boot, "_languageManager", new GameObject("Language").AddComponent<LanguageManager>());
            scene?.Invoke();
        });
    }

    private static SoundData[] Sounds(params string[] names) =>
        names.Select(n => new SoundData { name = n, clip = new AudioClip(n) }).ToArray();
}
