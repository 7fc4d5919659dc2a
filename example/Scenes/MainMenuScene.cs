using UnityEngine;

/// <summary>The main menu: its controller (music and fade-in), the swaying camera and the Play button.</summary>
public static class MainMenuScene
{
    public static void Build()
    {
        Kit.Obj("MainMenuSceneController").AddComponent<MainMenuSceneController>();
        Kit.Obj("Main Camera", null, typeof(Camera), typeof(MainMenuCamera));

        GameObject canvas = Kit.Ui("Canvas", null, typeof(Canvas));
        var loader = canvas.AddComponent<SimpleSceneLoader>();
        Kit.Button("Play", canvas.transform, "Play", () => loader.LoadSceneAsync("Loading"));
    }
}
