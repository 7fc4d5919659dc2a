using UnityEngine;

/// <summary>The build's scene list: each scene is composed in code when it is loaded.</summary>
public static class Scenes
{
    public static void RegisterAll()
    {
        Engine.RegisterScene("Bootstrap", BootstrapScene.Build);
        Engine.RegisterScene("MainMenu", MainMenuScene.Build);
        Engine.RegisterScene("Loading", LoadingScene.Build);
        Engine.RegisterScene("Novella", NovellaScene.Build);
        Engine.RegisterScene("Story", StoryScene.Build);
        Engine.RegisterScene("Battle", BattleScene.Build);
        Engine.RegisterScene("Tutorial", TutorialScene.Build);
        Engine.RegisterScene("Gameplay", GameplayScene.Build);
    }
}
