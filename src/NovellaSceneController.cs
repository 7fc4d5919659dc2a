using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NovellaSceneController : MonoBehaviour
{
    [SerializeField] private DialogueController _novellaController;
    [SerializeField] private string _nextScene;

    [Space]
    private FadeScreen _fadeScreen;
    private AudioManager _audioManager;

    private bool _dialogSkipped = false;

    private void Awake()
    {
        _fadeScreen = FadeScreen.Instance;
        _audioManager = AudioManager.Instance;
    }

    private void Start()
    {
        StartCoroutine(SceneSequence());
    }

    /// <summary>
    /// Корутина управляет последовательностью событий в сцене: задержки, звуки, диалоги, сцена барабанов, переходы между сценами и завершение музыки.
    /// </summary>
    private IEnumerator SceneSequence()
    {
        // Fixed timing in seconds: 2 s, then 3 s, then 5 s pass before the panel and music start.
        yield return new WaitForSeconds(2f);
        _audioManager.PlaySFX("sfx_door_close");

        yield return new WaitForSeconds(3f);
        _audioManager.PlaySFX("sfx_dangeon_steps");

        yield return new WaitForSeconds(5f);
        _audioManager.PlayMusic("music_MainMenuTheme");
        _novellaController.ShowPanel();
        
        // Not awaited: the fade runs alongside the 1 s wait that follows.
        StartCoroutine(_fadeScreen.FadeIn());

        yield return new WaitForSeconds(1f);
        
        // Blocks until the dialogue finishes or is skipped with N.
        yield return StartCoroutine(WaitForDialogInput());

        _novellaController.NextBg();

        yield return new WaitForSeconds(1f);
        _audioManager.PlaySFX("sfx_evil_laughter");

        yield return new WaitForSeconds(6f);

        // The fade and music stop overlap; the 2 s wait before LoadScene gives the fade time to
        // finish.
        StartCoroutine(_fadeScreen.FadeOut());
        _audioManager.StopMusic();

        yield return new WaitForSeconds(2f);
        SceneManager.LoadScene(_nextScene);
    }

    /// <summary>
    /// Корутиния для управления вводом во время показа диалога: обрабатывает нажатия ЛКМ, Пробела, Энтера и клавиатуры для перехода к следующей реплике, а также клавиша N для пропуска всего диалога до конца.
    /// </summary>
    private IEnumerator WaitForDialogInput()
    {
        // A short delay so a click that triggered the dialogue is not also taken as an advance.
        yield return new WaitForSeconds(0.1f);

        while (!_novellaController.IsDialogFinished)
        {
            // Keys accepted for the next line: left mouse button, Space, Return, keypad Enter and
            // E.
            if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.E))
            {
                _novellaController.NextLine();
                yield return new WaitForSeconds(0.05f);
            }

            if (Input.GetKeyDown(KeyCode.N))
            {
                _novellaController.SkipToEnd();
                _dialogSkipped = true;
                yield break;
            }

            yield return null;
        }
    }
}
