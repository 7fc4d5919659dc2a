/*
 * Composes the first scene in code: save-settings, game, audio and language managers, a fade
 * screen, a persistent Yarn dialogue system, and a Bootstrap component that receives references to
 * all of them plus the name of the scene to load next. Build runs when Program loads Bootstrap.
 * BuildDialogueSystem and OverlayCatalog are its helpers, and Sound turns each listed name into a
 * clip entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Yarn.Unity;

/// <summary>
/// The first scene: the persistent managers and the dialogue system, as their prefabs hold them,
/// and Bootstrap, which initialises the managers and loads the main menu.
/// </summary>
public static class BootstrapScene
{
    /// <summary>
    /// Build reads this when the scene is composed, so Program's --scene value must be stored here
    /// before Bootstrap loads; otherwise Bootstrap goes on to MainMenu.
    /// </summary>
    public static string NextScene = "MainMenu";

    public static readonly string[] Music = { "music_MainMenuTheme_2", "music_MainMenuTheme", "music_DungeonTheme" };
    public static readonly string[] Effects = { "sfx_door_close", "sfx_dangeon_steps", "sfx_evil_laughter", "sfx_magic_flash" };

    /// <summary>Background keys of the dialogue system, each with a blank sprite.</summary>
    public static readonly string[] Backgrounds = { "keep_gate", "keep_hall", "throne_room" };

    public static void Build()
    {
        var save = Kit.Obj("SaveSettingsManager").AddComponent<SaveSettingsManager>();
        var game = Kit.Obj("GameManager").AddComponent<GameManager>();

        // The fade screen's Canvas and CanvasGroup sit on one root object, and that CanvasGroup
        // becomes FadeScreen's serialized field.
        GameObject fade = Kit.Ui("FadeScreen", null, typeof(Canvas), typeof(CanvasGroup));
        var fadeScreen = Kit.Add<FadeScreen>(fade, "_canvasGroup", fade.GetComponent<CanvasGroup>());

        GameObject audio = Kit.Obj("AudioManager");
        // Each name in Music and Effects becomes a SoundData whose clip carries the same name;
        // music and effects play through two separate AudioSource children.
        var audioManager = Kit.Add<AudioManager>(audio,
            "_musicSounds", Music.Select(Sound).ToArray(),
            "_sfxSounds", Effects.Select(Sound).ToArray(),
            "_musicSource", Kit.Obj("Music", audio.transform).AddComponent<AudioSource>(),
            "_sfxSource", Kit.Obj("SFX", audio.transform).AddComponent<AudioSource>());

        var language = Kit.Obj("LanguageManager").AddComponent<LanguageManager>();

        BuildDialogueSystem();

        // Bootstrap is added last, after every manager it references exists, so each of its
        // serialized fields points at a live component.
        Kit.Add<Bootstrap>(Kit.Obj("Bootstrap"),
            "_saveSettingsManager", save,
            "_gameManager", game,
            "_fadeScreen", fadeScreen,
            "_audioManager", audioManager,
            "_languageManager", language,
            "_nextSceneName", NextScene);
    }

    /// <summary>
    /// The persistent Yarn dialogue system: runner (project from story.yarn), line provider with the
    /// [upper] marker, registry, tag processor and line presenter, advancer, continue button, and the
    /// providers of the basic, background and overlay commands.
    /// </summary>
    private static void BuildDialogueSystem()
    {
        GameObject root = Kit.Obj("DialogueSystem");
        var lineProvider = root.AddComponent<LineProviderBehaviour>();
        root.AddComponent<UppercaseMarkerProcessor>();
        var runner = root.AddComponent<DialogueRunner>();
        // The Yarn project is compiled from the story.yarn beside the executable each time the
        // scene is built; File.ReadAllText throws if the file is missing.
        runner.YarnProject = YarnProject.FromSource(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "story.yarn")));
        runner.LineProvider = lineProvider;
        var registry = root.AddComponent<YarnCommandRegistry>();
        var advancer = Kit.Add<LineAdvancer>(root, "runner", runner);

        GameObject canvas = Kit.Ui("Dialogue Canvas", root.transform, typeof(Canvas));
        Image primary = Kit.Image("Background Primary", canvas.transform);
        Image secondary = Kit.Image("Background Secondary", canvas.transform);

        GameObject overlays = Kit.Ui("Dialogue Overlays", canvas.transform);
        Kit.Ui("Cinematic Overlay", overlays.transform);
        Kit.Add<DialogueOverlayController>(overlays, "catalog", OverlayCatalog());
        overlays.AddComponent<DialogueOverlayCommands>();

        var tagProcessor = Kit.Ui("Tag Processor", canvas.transform).AddComponent<YarnTagProcessor>();
        GameObject presenter = Kit.Ui("Line Presenter", canvas.transform);
        var linePresenter = Kit.Add<LinePresenter>(presenter, "lineText", Kit.Text("Line Text", presenter.transform), "autoAdvanceDelay", 2f);
        // Both presenters receive each line, with the tag processor listed before the line
        // presenter.
        runner.DialoguePresenters = new List<DialoguePresenterBase> { tagProcessor, linePresenter };
        Button continueButton = Kit.Button("Dialogue Continue", canvas.transform, "Continue", runner.RequestNextLine);

        GameObject tags = Kit.Ui("Dialogue Tags", canvas.transform);
        Kit.Add<BasicDialogueTags>(tags, "linePresenter", linePresenter, "continueButton", continueButton, "lineAdvancer", advancer);
        // The background controller shares the Dialogue Tags object with BasicDialogueTags and
        // receives both background images.
        var backgrounds = Kit.Add<DialogueBackgroundController>(tags, "primaryBackgroundImage", primary, "secondaryBackgroundImage", secondary);
        // Appends one entry per key to the controller's backgrounds list; for example, key
        // keep_gate gets a blank sprite named bg_keep_gate.
        foreach (string key in Backgrounds)
            Engine.Add(backgrounds, "backgrounds", "key", key, "sprite", Kit.Sprite("bg_" + key));

        // DialogueSystem is added only after the runner, tag processor and registry are
        // configured, and it holds references to all three.
        Kit.Add<DialogueSystem>(root, "Runner", runner, "TagProcessor", tagProcessor, "CommandRegistry", registry);
    }

    /// <summary>The overlay catalog asset: "flash", a flipbook of blank frames on the "fx" channel.</summary>
    private static DialogueOverlayCatalog OverlayCatalog()
    {
        GameObject prefab = Engine.Prefab("Flash Overlay", typeof(RectTransform), typeof(Image), typeof(DialogueOverlayFlipbookPlayable));
        var flipbook = prefab.GetComponent<DialogueOverlayFlipbookPlayable>();
        Kit.Set(flipbook, "fallbackDuration", 2f);
        // Adds four flipbook frames at 0, 0.4, 0.8 and 1.2 seconds.
        for (int frame = 0; frame < 4; frame++)
            Engine.Add(flipbook, "spriteKeys", "time", frame * 0.4f, "sprite", Kit.Sprite("overlay_flash_" + frame));

        var catalog = Kit.Asset<DialogueOverlayCatalog>("DialogueOverlayCatalog");
        // The catalog entry names the overlay flash, points at the flipbook component on the
        // prefab and plays on the fx channel by default.
        Engine.Add(catalog, "overlays", "key", "flash", "prefab", flipbook, "defaultChannel", "fx");
        return catalog;
    }

    private static SoundData Sound(string name) => new SoundData { name = name, clip = new AudioClip(name) };
}
