/*
 * Each test composes one scene together with the persistent managers and runs the clock and the
 * input. Results are read from the captured log, the fade's alpha and marker objects that
 * registered scenes create when they load. The tests cover the main menu, the loading screen, the
 * timed novella intro, the game-over screen, and the gameplay scene with movement and aiming.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScenesTests : GameTest
{
    [Fact]
    public void TheMenuPlaysItsMusicFadesInSwaysAndItsButtonLoadsAScene()
    {
        // Finding this marker later proves the Loading scene was loaded.
        Engine.RegisterScene("Loading", () => new GameObject("Marker"));
        Transform camera = null;
        Managers.Boot(() =>
        {
            new GameObject("Controller").AddComponent<MainMenuSceneController>();
            camera = new GameObject("Camera").AddComponent<MainMenuCamera>().transform;
            // A start yaw of 20 degrees, the centre of the sway.
            camera.eulerAngles = new Vector3(10, 20, 0);
            var loader = new GameObject("Canvas").AddComponent<SimpleSceneLoader>();
            new GameObject("Play").AddComponent<Button>().onClick.AddListener(() => loader.LoadSceneAsync("Loading"));
        });

        // After 1.1 s the first music track has started and the fade-in is complete.
        Engine.RunSeconds(1.1f);
        Assert.Contains("[audio] Music plays music_MainMenuTheme_2", Log.ToString());
        Assert.Equal(0f, Managers.Fade.alpha);
        // The yaw swings by sin(time × 0.5) × 2 degrees around the start: the most at time π.
        Engine.RunSeconds((float)System.Math.PI - Time.time);
        // sin(π × 0.5) is 1, so the yaw peaks at 20 + 2 = 22.
        Assert.Equal(22f, camera.eulerAngles.y, 2);

        Engine.Click("Play");
        Engine.Step();
        Assert.NotNull(Engine.Find("Marker"));
    }

    [Fact]
    public void LoadingFillsTheSliderByTimeAndActivatesTheNextSceneAfterItsFadeOut()
    {
        Engine.RegisterScene("Next", () => new GameObject("Marker"));
        Slider slider = null;
        Managers.Boot(() =>
        {
            slider = new GameObject("Slider").AddComponent<Slider>();
            var loading = new GameObject("Loading").AddComponent<LoadingSceneController>();
            Engine.Set(loading, "_nextSceneName", "Next");
            Engine.Set(loading, "_loadingSlider", slider);
        });

        Engine.RunSeconds(2f);                      // the fade-in, then half the loading time
        Assert.InRange(slider.value, 0.45f, 0.55f);
        Engine.RunSeconds(1.1f);
        Assert.Equal(1f, slider.value);
        Engine.RunSeconds(1.3f);                    // a pause of 0.5 s and most of the fade-out
        Assert.Null(Engine.Find("Marker"));
        // At 4.7 s the fade is fully opaque, and only now has Next been activated.
        Engine.RunSeconds(0.3f);
        Assert.Equal(1f, Managers.Fade.alpha);
        Assert.NotNull(Engine.Find("Marker"));
    }

    [Fact]
    public void TheNovellaAdvancesOnClickAndEachKeyAndNSkipsToTheNextScene()
    {
        Engine.RegisterScene("Next", () => new GameObject("Marker"));
        // The controller has eighteen line fields, _msg_1 to _msg_18, filled here by index.
        var lines = new TextMeshProUGUI[18];
        Image background = null;
        Managers.Boot(() =>
        {
            var panel = new GameObject("Panel").AddComponent<Canvas>();
            var dialogue = new GameObject("Dialogue").AddComponent<DialogueController>();
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = new GameObject("Line " + i).AddComponent<TextMeshProUGUI>();
                lines[i].transform.SetParent(panel.transform);
                Engine.Set(dialogue, "_msg_" + (i + 1), lines[i]);
            }
            background = new GameObject("Background").AddComponent<Image>();
            Engine.Set(dialogue, "_dialogueCanvas", panel);
            Engine.Set(dialogue, "_bg_2", background);
            var novella = new GameObject("Novella").AddComponent<NovellaSceneController>();
            Engine.Set(novella, "_novellaController", dialogue);
            Engine.Set(novella, "_nextScene", "Next");
        });

        // At 9.9 s the steps sound has played but the first line is still hidden.
        Engine.RunSeconds(9.9f);
        Assert.Contains("sfx_dangeon_steps", Log.ToString());
        Assert.False(lines[0].gameObject.activeInHierarchy);
        Engine.RunSeconds(1.2f);
        // The trailing space keeps music_MainMenuTheme_2 from matching.
        Assert.Contains("[audio] Music plays music_MainMenuTheme ", Log.ToString());
        Assert.True(lines[0].gameObject.activeInHierarchy);

        int shown = 0;
        foreach (System.Action press in new System.Action[] { () => Engine.PressMouse(0), () => Engine.PressKey(KeyCode.Space),
            () => Engine.PressKey(KeyCode.Return), () => Engine.PressKey(KeyCode.KeypadEnter), () => Engine.PressKey(KeyCode.E) })
        {
            press();
            Engine.RunSeconds(0.1f);
            Assert.False(lines[shown].gameObject.activeSelf);
            Assert.True(lines[++shown].gameObject.activeSelf);
        }

        // After N, within 2.6 s the background's CanvasGroup, which the test never adds, reaches
        // full alpha and the laughter plays. Within 6.5 s more, the next scene loads.
        Engine.PressKey(KeyCode.N);
        Engine.RunSeconds(2.6f);
        Assert.Equal(1f, background.GetComponent<CanvasGroup>().alpha);
        Assert.Contains("sfx_evil_laughter", Log.ToString());
        Engine.RunSeconds(6.5f);
        Assert.NotNull(Engine.Find("Marker"));
    }

    [Fact]
    public void EscapeQuitsFromTheGameOverScreenOnce()
    {
        Engine.Compose("Battle", () => new GameObject("Game Over").AddComponent<Loss>());
        // Escape is pressed on two frames, yet the quit line must appear exactly once.
        Engine.PressKey(KeyCode.Escape);
        Engine.Step();
        Engine.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.Single(Regex.Matches(Log.ToString(), @"\[app\] quit"));
    }

    [Fact]
    public void TheGameplaySceneFadesInAndThePlayerMovesAndFacesThePointer()
    {
        Transform player = null;
        Managers.Boot(() =>
        {
            new GameObject("Controller").AddComponent<GameplaySceneController>();
            new GameObject("Camera").AddComponent<Camera>();
            var go = new GameObject("Player");
            Engine.Set(go.AddComponent<PlayerMover>(), "_speed", 300f);
            go.AddComponent<PlayerRotation>();
            player = go.transform;
        });

        // Holds input to the right for 1.1 s, then releases it before the checks.
        Engine.Move(new Vector2(1, 0));
        Engine.RunSeconds(1.1f);
        Engine.Move(Vector2.zero);
        Engine.Step();
        Assert.Equal(0f, Managers.Fade.alpha);
        Assert.Equal(5.5f, player.position.x, 1);   // 300 × fixedDeltaTime units a second

        // The camera shows 108 pixels a unit around the screen centre: this points 2 units right of the player.
        Engine.Look(new Vector2(960 + 108 * (player.position.x + 2), 540));
        Engine.Step();
        // A pointer straight to the player's right gives a z rotation of 270 degrees.
        Assert.Equal(270f, player.eulerAngles.z, 1);
    }
}
