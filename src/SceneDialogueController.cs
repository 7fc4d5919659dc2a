using UnityEngine;
using Yarn.Unity;

// Branch-specific Yarn command для содержимого текущей сцены.
// Здесь лежат только команды, которые управляют визуалом или story-state конкретного ответвления.
public class SceneDialogueController : YarnCommandProviderBehaviour
{
    /// <summary>
    /// Intentionally registers nothing for this scene.
    /// </summary>
    public override void RegisterCommands(IYarnCommandRegistrar registrar)
    {
    }
}
