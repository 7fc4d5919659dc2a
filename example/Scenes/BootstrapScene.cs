using System.Linq;
using UnityEngine;

/// <summary>
/// The first scene: the persistent managers, as their prefabs hold them, and Bootstrap, which
/// initialises them and loads the main menu.
/// </summary>
public static class BootstrapScene
{
    public static string NextScene = "MainMenu";

    public static readonly string[] Music = { "music_MainMenuTheme_2", "music_MainMenuTheme" };
    public static readonly string[] Effects = { "sfx_door_close", "sfx_dangeon_steps", "sfx_evil_laughter" };

    public static void Build()
    {
        var save = Kit.Obj("SaveSettingsManager").AddComponent<SaveSettingsManager>();
        var game = Kit.Obj("GameManager").AddComponent<GameManager>();

        GameObject fade = Kit.Ui("FadeScreen", null, typeof(Canvas), typeof(CanvasGroup));
        var fadeScreen = Kit.Add<FadeScreen>(fade, "_canvasGroup", fade.GetComponent<CanvasGroup>());

        GameObject audio = Kit.Obj("AudioManager");
        var audioManager = Kit.Add<AudioManager>(audio,
            "_musicSounds", Music.Select(Sound).ToArray(),
            "_sfxSounds", Effects.Select(Sound).ToArray(),
            "_musicSource", Kit.Obj("Music", audio.transform).AddComponent<AudioSource>(),
            "_sfxSource", Kit.Obj("SFX", audio.transform).AddComponent<AudioSource>());

        var language = Kit.Obj("LanguageManager").AddComponent<LanguageManager>();

        Kit.Add<Bootstrap>(Kit.Obj("Bootstrap"),
            "_saveSettingsManager", save,
            "_gameManager", game,
            "_fadeScreen", fadeScreen,
            "_audioManager", audioManager,
            "_languageManager", language,
            "_nextSceneName", NextScene);
    }

    private static SoundData Sound(string name) => new SoundData { name = name, clip = new AudioClip(name) };
}
