using UnityEngine;

/// <summary>
/// The Story scene: its controller (starting background, fade-in, the "Story" node of story.yarn,
/// then the Battle scene) and the scene's command provider.
/// </summary>
public static class StoryScene
{
    public static void Build()
    {
        GameObject controller = Kit.Obj("StorySceneController");
        var trigger = Kit.Add<DialogueTrigger>(controller, "nodeName", "Story");
        Kit.Add<StorySceneController>(controller,
            "trigger", trigger,
            "_initialBackgroundKey", "keep_gate",
            "_nextSceneName", "Battle");

        Kit.Obj("SceneDialogueController").AddComponent<SceneDialogueController>();
    }
}
