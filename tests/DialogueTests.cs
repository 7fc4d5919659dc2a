/*
 * Drives the dialogue system through the Engine test harness, which builds objects, advances
 * frames and seconds, and feeds key presses and clicks. DialogueTest.BuildSystem wires one root
 * holding the runner, line provider, command registry, advancer, tag processor and presenter.
 * Child objects carry the line text, the continue button, two background layers, the tag handlers
 * and an overlay catalog with one three-frame flipbook. Boot composes all of that in a Boot scene
 * and steps once. Each test then starts a node or a trigger and checks the shared fields and the
 * captured log.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;

/// <summary>Composes the persistent dialogue system as the example's Bootstrap scene holds it.</summary>
public abstract class DialogueTest : GameTest
{
    protected DialogueRunner Runner;
    protected YarnCommandRegistry Registry;
    protected LinePresenter Presenter;
    protected TextMeshProUGUI LineText;
    protected Button ContinueButton;
    protected LineAdvancer Advancer;
    protected DialogueBackgroundController Backgrounds;
    /// <summary>
    /// The two background layers. The crossfade test finds each one by its sprite name instead of
    /// assuming which layer holds which sprite.
    /// </summary>
    protected Image Primary, Secondary;

    /// <summary>
    /// Builds every component on new objects but composes no scene itself, so both callers run it
    /// inside Engine.Compose. Private fields are filled by name through Engine.Set, so each string
    /// must match a field of the component it targets.
    /// </summary>
    protected void BuildSystem(string yarn)
    {
        GameObject root = new GameObject("DialogueSystem");
        var provider = root.AddComponent<LineProviderBehaviour>();
        root.AddComponent<UppercaseMarkerProcessor>();
        Runner = root.AddComponent<DialogueRunner>();
        Runner.YarnProject = YarnProject.FromSource(yarn);
        Runner.LineProvider = provider;
        Registry = root.AddComponent<YarnCommandRegistry>();
        Advancer = root.AddComponent<LineAdvancer>();
        Engine.Set(Advancer, "runner", Runner);
        var tagProcessor = root.AddComponent<YarnTagProcessor>();
        Presenter = root.AddComponent<LinePresenter>();
        LineText = Child(root, "Line").AddComponent<TextMeshProUGUI>();
        Engine.Set(Presenter, "lineText", LineText);
        Runner.DialoguePresenters = new List<DialoguePresenterBase> { tagProcessor, Presenter };

        GameObject button = Child(root, "Continue");
        ContinueButton = button.AddComponent<Button>();
        ContinueButton.targetGraphic = button.AddComponent<Image>();
        // Clicking asks the runner for the next line. Engine.Click("Continue") goes through this
        // listener, and the hold test expects that click to do nothing while the button is not
        // interactable.
        ContinueButton.onClick.AddListener(Runner.RequestNextLine);

        Primary = Child(root, "Primary").AddComponent<Image>();
        Secondary = Child(root, "Secondary").AddComponent<Image>();
        GameObject tags = Child(root, "Tags");
        var basic = tags.AddComponent<BasicDialogueTags>();
        Engine.Set(basic, "linePresenter", Presenter);
        Engine.Set(basic, "continueButton", ContinueButton);
        Engine.Set(basic, "lineAdvancer", Advancer);
        Backgrounds = tags.AddComponent<DialogueBackgroundController>();
        Engine.Set(Backgrounds, "primaryBackgroundImage", Primary);
        Engine.Set(Backgrounds, "secondaryBackgroundImage", Secondary);
        // Each background key gets a sprite of the same name, so Background() and the asserts can
        // compare sprite names with keys such as gate and hall.
        foreach (string key in new[] { "gate", "hall" })
            Engine.Add(Backgrounds, "backgrounds", "key", key, "sprite", new Sprite(key));

        // The flipbook has three keyed frames, showing f0 at 0 s, f1 at 0.5 s and f2 at 1 s. The
        // overlay test reads f1 at 0.6 s because that is past the 0.5 s key but short of the 1 s
        // one.
        GameObject prefab = Engine.Prefab("Flash", typeof(RectTransform), typeof(Image), typeof(DialogueOverlayFlipbookPlayable));
        var flipbook = prefab.GetComponent<DialogueOverlayFlipbookPlayable>();
        for (int frame = 0; frame < 3; frame++)
            Engine.Add(flipbook, "spriteKeys", "time", frame * 0.5f, "sprite", new Sprite("f" + frame));
        var catalog = ScriptableObject.CreateInstance<DialogueOverlayCatalog>();
        // The catalog maps the key flash to that flipbook with fx as its default channel. That is
        // why <<overlay_play flash>> names no channel while <<overlay_start flash glow>> names
        // one.
        Engine.Add(catalog, "overlays", "key", "flash", "prefab", flipbook, "defaultChannel", "fx");
        GameObject overlays = Child(root, "Overlays");
        Child(overlays, "Cinematic Overlay");
        Engine.Set(overlays.AddComponent<DialogueOverlayController>(), "catalog", catalog);
        overlays.AddComponent<DialogueOverlayCommands>();

        // The DialogueSystem is added last and gets the runner, tag processor and registry built
        // above.
        var system = root.AddComponent<DialogueSystem>();
        Engine.Set(system, "Runner", Runner);
        Engine.Set(system, "TagProcessor", tagProcessor);
        Engine.Set(system, "CommandRegistry", Registry);
    }

    /// <summary>Builds the system in a Boot scene and runs one frame, so Start has registered [upper].</summary>
    protected void Boot(string yarn)
    {
        Engine.Compose("Boot", () => BuildSystem(yarn));
        Engine.Step();
    }

    protected static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // Passing false keeps the child's local position, rotation and scale rather than adjusting
        // them to keep its world placement.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>The sprite shown in full on a background layer, if any.</summary>
    protected string Background() =>
        new[] { Primary, Secondary }.Where(i => i.enabled && i.color.a >= 1f).Select(i => i.sprite.name).SingleOrDefault();
}

public class DialogueTests : DialogueTest
{
    [Fact]
    public void StorySceneShowsItsBackgroundPlaysItsNodeAndLoadsTheNextScene()
    {
        // The Next scene builds only a marker; this test checks the active scene name instead.
        Engine.RegisterScene("Next", () => new GameObject("Marker"));
        Boot("title: Intro\n---\n<<bg hall>>\nHero: We are here.\n===");
        Engine.Compose("Story", () =>
        {
            var go = new GameObject("Story");
            var trigger = go.AddComponent<DialogueTrigger>();
            Engine.Set(trigger, "nodeName", "Intro");
            var controller = go.AddComponent<StorySceneController>();
            Engine.Set(controller, "trigger", trigger);
            Engine.Set(controller, "_initialBackgroundKey", "gate");
            Engine.Set(controller, "_nextSceneName", "Next");
            Engine.Set(controller, "_delay", 0.5f);
        });

        // After one step the initial key, gate, is shown. By 0.5 s later the node has run <<bg
        // hall>> and shown its line.
        Engine.Step();
        Assert.Equal("gate", Background());
        Engine.RunSeconds(0.5f);
        Assert.Equal("hall", Background());
        Assert.Equal("Hero: We are here.", LineText.text);

        // Space ends the one-line node. Once the dialogue stops, both layers must be disabled, and
        // the scene stays Story until 0.6 s has passed, which is more than the 0.5 s delay.
        Engine.PressKey(KeyCode.Space);
        Engine.RunFrames(2);
        Assert.False(Runner.IsDialogueRunning);
        Assert.False(Primary.enabled || Secondary.enabled);
        Assert.Equal("Story", SceneManager.GetActiveScene().name);
        Engine.RunSeconds(0.6f);
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void FirstSystemStaysSyncsItsRegistryAndWakesWaitingProviders()
    {
        Engine.Compose("Boot", () =>
        {
            new GameObject("Waiting").AddComponent<EchoCommands>();
            BuildSystem("title: Echo\n---\n<<echo hi>>\n===");
            // Points the registry at a second runner before the system starts. The test expects
            // the system to restore its own runner and log a warning.
            Engine.Set(Registry, "runner", new GameObject("Other").AddComponent<DialogueRunner>());
        });
        DialogueSystem first = DialogueSystem.Instance;
        Assert.Equal(Runner, Registry.Runner);
        Assert.Contains("CommandRegistry ссылается на другой DialogueRunner", Log.ToString());

        // The provider woke before the system and registered when InstanceReady was raised.
        Runner.StartDialogue("Echo");
        Engine.Step();
        Assert.Contains("echo hi", Log.ToString());

        // A second DialogueSystem in a later scene must leave the first as Instance and be
        // removed, so Engine.Find no longer sees its object.
        Engine.Compose("Again", () => new GameObject("Duplicate").AddComponent<DialogueSystem>());
        Engine.Step();
        Assert.Same(first, DialogueSystem.Instance);
        Assert.Null(Engine.Find("Duplicate"));
    }

    [Fact]
    public void TriggerRefusesAMissingNameSystemOrProjectAndASecondStart()
    {
        var trigger = new GameObject("Trigger").AddComponent<DialogueTrigger>();
        trigger.TriggerDialogue();
        Assert.Contains("Не найден DialogueSystem", Log.ToString());

        Boot("title: Start\n---\nHello.\n===");
        YarnProject project = Runner.YarnProject;
        Runner.YarnProject = null;
        trigger = new GameObject("Trigger").AddComponent<DialogueTrigger>();
        trigger.TriggerDialogue();
        Assert.Contains("не назначен Yarn Project", Log.ToString());

        Runner.YarnProject = project;
        // A name made only of whitespace counts as missing, and no dialogue starts.
        Engine.Set(trigger, "nodeName", " ");
        trigger.TriggerDialogue();
        Assert.Contains("Не задано имя ноды", Log.ToString());
        Assert.False(Runner.IsDialogueRunning);

        Engine.Set(trigger, "nodeName", "Start");
        trigger.TriggerDialogue();
        // The second call comes while the first dialogue runs. The trigger must log its own
        // warning and never reach the runner, so the runner's already-running message is absent.
        trigger.TriggerDialogue();
        Assert.True(Runner.IsDialogueRunning);
        Assert.Contains("другой диалог уже идёт", Log.ToString());
        Assert.DoesNotContain("already running", Log.ToString());
    }

    [Fact]
    public void AutoContinueAndHoldDriveThePresenterButtonAndAdvancer()
    {
        Boot("title: Modes\n---\nPlain.\nQuick. #continue\nHeld. #hold #continue\n<<auto 0.5>>\nAuto. #hold\n<<endauto>>\nLast.\n===");
        Runner.StartDialogue("Modes");
        Engine.Step();
        // Tuple order as in State(): auto-advance flag, its delay, button interactable, button
        // alpha, advancer enabled.
        var defaults = (false, 1f, true, 1f, true);
        Assert.Equal(("Plain.", defaults), (LineText.text, State()));

        Engine.PressKey(KeyCode.Space);
        Engine.RunFrames(2);
        Assert.Equal(("Quick.", (true, 1f, true, 1f, true)), (LineText.text, State()));

        // 1.1 s passes the 1 s delay set by #continue, so Quick. advances to Held. There #hold
        // makes the button non-interactable and disables the advancer, while the button stays
        // visible.
        Engine.RunSeconds(1.1f);
        Assert.Equal(("Held.", (true, 1f, false, 1f, false)), (LineText.text, State()));
        // Neither Space nor a click may advance a held line.
        Engine.PressKey(KeyCode.Space);
        Engine.Click("Continue");
        Engine.RunFrames(2);
        Assert.Equal("Held.", LineText.text);

        // Auto mode hides the button and wins over the line's hold.
        Engine.RunSeconds(1f);
        // Held. auto-advanced after its 1 s delay. <<auto 0.5>> then sets the delay to 0.5 and
        // hides the button through its alpha.
        Assert.Equal(("Auto.", (true, 0.5f, false, 0f, false)), (LineText.text, State()));

        // 0.6 s is past the 0.5 s delay, and <<endauto>> restores every default for Last.
        Engine.RunSeconds(0.6f);
        Assert.Equal(("Last.", defaults), (LineText.text, State()));
        Engine.Click("Continue");
        Engine.RunFrames(2);
        Assert.False(Runner.IsDialogueRunning);
    }

    /// <summary>
    /// Snapshot of the presenter, button and advancer settings that the dialogue modes change.
    /// </summary>
    private (bool, float, bool, float, bool) State() =>
        (Presenter.autoAdvance, Presenter.autoAdvanceDelay, ContinueButton.interactable, ContinueButton.targetGraphic.color.a, Advancer.enabled);

    [Fact]
    public void ATagReachesOnlyItsHandlers()
    {
        var processor = new GameObject("Tags").AddComponent<YarnTagProcessor>();
        var seen = new List<string>();
        YarnTagProcessor.TagHandler first = line => seen.Add("a1");
        processor.OnLineStarted += () => seen.Add("line");
        processor.RegisterTag("a", first);
        processor.RegisterTag("a", line => seen.Add("a2"));
        processor.RegisterTag("b", line => seen.Add("b"));

        // The returned tasks are not awaited, so the asserted order requires each call to run its
        // handlers before it returns. Tag c has no handler and is skipped.
        processor.RunLineAsync(new LocalizedLine { Metadata = new[] { "a", "c" } }, default);
        processor.UnregisterTag("a", first);
        processor.RunLineAsync(new LocalizedLine { Metadata = new[] { "a" } }, default);
        processor.RunLineAsync(new LocalizedLine(), default);

        // Trace: the first line raises OnLineStarted, then both a handlers in registration order.
        // After first is removed, only a2 remains. A line with no metadata raises only
        // OnLineStarted, and handler b never runs.
        Assert.Equal(new[] { "line", "a1", "a2", "line", "a2", "line" }, seen);
    }

    [Fact]
    public void UpperMarkerWrapsItsText()
    {
        Boot("title: Up\n---\nWe are [upper]late[/upper] again.\n===");
        Runner.StartDialogue("Up");
        Engine.Step();
        // The [upper] markup becomes TextMeshPro uppercase tags around the marked text.
        Assert.Equal("We are <uppercase>late</uppercase> again.", LineText.text);
    }

    [Fact]
    public void BackgroundsCrossfadeByKey()
    {
        Boot("title: Start\n---\n===");
        // The first background appears at once, with no fade.
        Backgrounds.SetBackground("gate");
        Assert.Equal("gate", Background());

        // The key matches regardless of case, so HALL selects the hall entry.
        Backgrounds.SetBackground("HALL");
        // The fade's first step runs at once: 7 frames of 0.35 s.
        Engine.RunFrames(6);
        Image hall = Primary.sprite.name == "hall" ? Primary : Secondary;
        Image gate = hall == Primary ? Secondary : Primary;
        // At 1/60 s a frame, the seven steps make 7/60 s, a third of 0.35 s, so hall is at 1/3 and
        // gate at 2/3.
        Assert.Equal(1f / 3f, hall.color.a, 2);
        Assert.Equal(2f / 3f, gate.color.a, 2);

        // Another 0.3 s brings the total past 0.35 s, so hall is fully shown and the old layer is
        // disabled.
        Engine.RunSeconds(0.3f);
        Assert.Equal("hall", Background());
        Assert.False(gate.enabled);
    }

    [Fact]
    public void OverlayPlayHoldsTheDialogueOneOverlayPerChannelAndStopEndsIt()
    {
        // overlay_play holds the next line until its flipbook finishes. Starting flash twice on
        // channel glow must still leave only one overlay.
        Boot("title: Fx\n---\n<<overlay_play flash>>\nAfter.\n<<overlay_start flash glow>>\n<<overlay_start flash glow>>\nGlowing.\n<<overlay_stop glow>>\nDone.\n===");
        Runner.StartDialogue("Fx");
        Engine.Step();
        Assert.Equal(new[] { "f0" }, Overlays());
        // 0.6 s is past the 0.5 s key, so f1 shows while LineText is still empty.
        Engine.RunSeconds(0.6f);
        Assert.Equal(new[] { "f1" }, Overlays());
        Assert.Equal("", LineText.text);

        // By 1.2 s the play has finished and removed its overlay, and the dialogue has moved on to
        // After.
        Engine.RunSeconds(0.6f);
        Assert.Equal("After.", LineText.text);
        Assert.Empty(Overlays());

        Engine.PressKey(KeyCode.Space);
        Engine.RunFrames(2);
        Assert.Equal("Glowing.", LineText.text);
        Assert.Equal(new[] { "f0" }, Overlays());

        // <<overlay_stop glow>> removes that channel's overlay before Done. is shown.
        Engine.PressKey(KeyCode.Space);
        Engine.RunFrames(2);
        Assert.Equal("Done.", LineText.text);
        Assert.Empty(Overlays());
    }

    /// <summary>
    /// Sprite names of every flipbook in the scene; the asserts expect an empty array once no
    /// overlay is playing.
    /// </summary>
    private static string[] Overlays() =>
        Object.FindObjectsOfType<DialogueOverlayFlipbookPlayable>().Select(p => p.GetComponent<Image>().sprite.name).ToArray();
}
