using UnityEngine;
using UnityEngine.SceneManagement;

// Компонент-триггер: запускает Yarn-диалог по имени узла из .yarn файла.
// Использование:
// 1. Убедитесь, что в сцене присутствует DialogueSystem (bootstrap-префаб).
// 2. Повесьте на любой GameObject через AddComponent.
// 3. Укажите имя узла (Title из .yarn файла) в Inspector.
// 4. Вызовите TriggerDialogue() из триггера, кнопки или другого скрипта.
public class DialogueTrigger : MonoBehaviour
{
    /// Имя узла (node) в .yarn-файле, который будет запущен.
    [Header("Настройки диалога")]
    [Tooltip("Имя узла (title) в .yarn файле, который нужно запустить")]
    [SerializeField] private string nodeName = "Start";

    // Запускает диалог. Вызывается с триггера, кнопки UI или другого скрипта.
    public void TriggerDialogue()
    {
        // An object outside a valid scene falls back to the active scene name; the name is used
        // only in log text.
        string sceneName = gameObject.scene.IsValid()
            ? gameObject.scene.name
            : SceneManager.GetActiveScene().name;
        string sceneContext = $"Сцена '{sceneName}', node '{nodeName}'";

        // Checks run in order; the first failing one logs and returns without starting anything.
        if (string.IsNullOrWhiteSpace(nodeName))
        {
            Debug.LogError($"[DialogueTrigger] Не задано имя ноды. {sceneContext}", this);
            return;
        }

        if (DialogueSystem.Instance == null)
        {
            Debug.LogError($"[DialogueTrigger] Не найден DialogueSystem. Убедитесь, что префаб загружен в bootstrap-сцене. {sceneContext}", this);
            return;
        }

        if (DialogueSystem.Instance.Runner == null)
        {
            Debug.LogError($"[DialogueTrigger] У DialogueSystem отсутствует Runner. {sceneContext}", this);
            return;
        }

        if (DialogueSystem.Instance.Runner.YarnProject == null)
        {
            Debug.LogError($"[DialogueTrigger] У Runner не назначен Yarn Project. {sceneContext}", this);
            return;
        }

        // Only one dialogue runs at a time; a second request is dropped, neither queued nor
        // interrupting.
        if (DialogueSystem.Instance.Runner.IsDialogueRunning)
        {
            Debug.LogWarning($"[DialogueTrigger] Попытка запустить диалог отклонена, потому что другой диалог уже идёт. {sceneContext}", this);
            return;
        }

        // Callers read IsDialogueRunning right after this call to tell whether the start
        // succeeded.
        DialogueSystem.Instance.Runner.StartDialogue(nodeName);
    }
}
