using System;
using UnityEngine;

// Глобальный мост для Yarn Spinner:
// держит ссылки на Runner/TagProcessor/CommandRegistry и переживает загрузку новых сцен.
public class DialogueSystem : MonoBehaviour
{
    // Текущий общий экземпляр Yarn-системы в scene-flow.
    public static DialogueSystem Instance { get; private set; }

    // Оповещает уже загруженные сцены о появлении persistent DialogueSystem,
    // если он был поднят позже регистрации их компонентов.
    public static event Action<DialogueSystem> InstanceReady;

    // Центральный runner, через который запускаются узлы .yarn.
    [field: SerializeField] public Yarn.Unity.DialogueRunner Runner { get; private set; }

    // Обработка #tag metadata и отдельных реплик.
    [field: SerializeField] public YarnTagProcessor TagProcessor { get; private set; }

    // Реестр обычных yarn-команд, которые должны быть доступны отовсюду.
    [field: SerializeField] public YarnCommandRegistry CommandRegistry { get; private set; }

    private void Awake()
    {
        // Первый созданный экземпляр становится единственным владельцем ссылок
        // на диалоговую систему и остаётся live между сценами.
        if (Instance == null)
        {
            // Instance is set before validation so handlers of InstanceReady and later triggers
            // find it.
            Instance = this;
            ValidateReferences();
            // DontDestroyOnLoad only applies to root objects, so the object is detached from any
            // parent first.
            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);
            // Raised after ValidateReferences, so subscribers see CommandRegistry already pointed
            // at Runner.
            InstanceReady?.Invoke(this);
        }
        // если был найден дубликат, убираем его
        else
        {
            // The whole duplicate object goes, including any Runner or registry placed on it.
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            // Only the owning instance clears the static; a destroyed duplicate leaves the live
            // one registered.
            Instance = null;
        }
    }

    private void ValidateReferences()
    {
        if (Runner == null)
        {
            Debug.LogError("[DialogueSystem] Не назначен Runner.", this);
        }

        if (CommandRegistry == null)
        {
            Debug.LogError("[DialogueSystem] Не назначен CommandRegistry.", this);
        }
        else
        {
            if (CommandRegistry.Runner != null && CommandRegistry.Runner != Runner)
            {
                Debug.LogError("[DialogueSystem] CommandRegistry ссылается на другой DialogueRunner. Ссылка будет синхронизирована с Runner.", this);
            }

            // Runs whenever a registry exists, so its runner always ends up equal to Runner, even
            // when Runner is null.
            CommandRegistry.SetRunner(Runner);
        }

        if (TagProcessor == null)
        {
            Debug.LogWarning("[DialogueSystem] Не назначен TagProcessor.", this);
        }
    }
}
