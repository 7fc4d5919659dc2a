using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


/// <summary>
/// Holds one line of the dialogue as three scene objects: the speaker's name label, the text label
/// and the character image. Lines are shown by switching these objects on or off; their text is
/// never changed.
/// </summary>
[System.Serializable]
public class DialogLine
{
    public TextMeshProUGUI nameText; // Текст имени
    public TextMeshProUGUI contentText; // Текст реплики
    public Image characterSprite; // Спрайт персонажа
}

public class DialogueController : MonoBehaviour
{
    /// <summary>
    /// Lines set in the Inspector come first, because AddDialogLines appends eighteen more at
    /// Start. Indices therefore count across both sets.
    /// </summary>
    [Space][SerializeField] private List<DialogLine> dialogLines = new List<DialogLine>(); // Список реплик

    [Space][SerializeField] private float fadeDurationBG = 1.5f; // Длительность плавного перехода

    [SerializeField] private TextMeshProUGUI _msg_1;
    [SerializeField] private TextMeshProUGUI _msg_2;
    [SerializeField] private TextMeshProUGUI _msg_3;
    [SerializeField] private TextMeshProUGUI _msg_4;
    [SerializeField] private TextMeshProUGUI _msg_5;
    [SerializeField] private TextMeshProUGUI _msg_6;
    [SerializeField] private TextMeshProUGUI _msg_7;
    [SerializeField] private TextMeshProUGUI _msg_8;
    [SerializeField] private TextMeshProUGUI _msg_9;
    [SerializeField] private TextMeshProUGUI _msg_10;
    [SerializeField] private TextMeshProUGUI _msg_11;
    [SerializeField] private TextMeshProUGUI _msg_12;
    [SerializeField] private TextMeshProUGUI _msg_13;
    [SerializeField] private TextMeshProUGUI _msg_14;
    [SerializeField] private TextMeshProUGUI _msg_15;
    [SerializeField] private TextMeshProUGUI _msg_16;
    [SerializeField] private TextMeshProUGUI _msg_17;
    [SerializeField] private TextMeshProUGUI _msg_18;

    [Space][SerializeField] private TextMeshProUGUI _sheckleyName;
    [SerializeField] private TextMeshProUGUI _jeffreyName;

    [Space][SerializeField] private Canvas _dialogueCanvas;
    [SerializeField] private Image _bg_1;
    [SerializeField] private Image _bg_2;

    /// <summary>
    /// Fetched or added in Start, and only when _bg_2 exists; this matches the null check in
    /// NextBg.
    /// </summary>
    private CanvasGroup _bg_2CanvasGroup;
    /// <summary>
    /// True while a fade is running. NextBg returns early meanwhile, so two fades never write the
    /// alpha at once.
    /// </summary>
    private bool _isSwitchingBg = false;

    [SerializeField] private Image _chatacterNoraml;
    [SerializeField] private Image _chatacterHeppy;

    /// <summary>
    /// A value of -1 means no line has been shown yet. StartLine sets it to 0, NextLine increments
    /// it and FinishDialog sets it to Count.
    /// </summary>
    private int _currentLineIndex = -1;

    /// <summary>
    /// Only FinishDialog sets this, and it is never cleared. After that, NextLine and SkipToEnd do
    /// nothing.
    /// </summary>
    public bool IsDialogFinished { get; private set; }

    void Start()
    {
        // Lines are added before HideAllLines runs, so the appended labels are hidden as well.
        AddDialogLines();

        // Подготовка второго фона: добавляем CanvasGroup и делаем его прозрачным
        if (_bg_2 != null)
        {
            _bg_2CanvasGroup = _bg_2.GetComponent<CanvasGroup>();
            if (_bg_2CanvasGroup == null)
            {
                _bg_2CanvasGroup = _bg_2.gameObject.AddComponent<CanvasGroup>();
            }

            // The image stays active but fully transparent, so the fade only has to raise the
            // alpha.
            _bg_2CanvasGroup.alpha = 0f;
            _bg_2.gameObject.SetActive(true);
        }

        HideAllLines();
        HidePanel();
    }

    /// <summary>
    /// Плавно меняет второй фон вместо первого.
    /// </summary>
    public void NextBg()
    {
        if (_isSwitchingBg || _bg_2 == null)
            return;

        StartCoroutine(FadeBgTransition(0f, 1f)); // Показываем второй фон
    }

    /// <summary>
    /// Drives the alpha along a smoothstep curve, where t is elapsed divided by the duration,
    /// clamped to 0..1, and the curve is 3t² − 2t³. With the default 1.5 s, at 0.75 s t is 0.5 and
    /// smoothT is 0.5·0.5·(3 − 1) = 0.5, so the alpha is halfway.
    /// </summary>
    private System.Collections.IEnumerator FadeBgTransition(float fromAlpha, float toAlpha)
    {
        _isSwitchingBg = true;
        float elapsed = 0f;

        while (elapsed < fadeDurationBG)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / fadeDurationBG);
            float smoothT = t * t * (3f - 2f * t);

            _bg_2CanvasGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, smoothT);

            yield return null;
        }

        // The end value is set directly. This also covers a duration of zero or less, where the
        // loop body never runs.
        _bg_2CanvasGroup.alpha = toAlpha;

        if (toAlpha <= 0f)
        {
            _bg_2.gameObject.SetActive(false);
        }

        _isSwitchingBg = false;
    }

    /// <summary>
    /// Добавляет новые строки диалога в список и назначает персонажей.
    /// </summary>
    private void AddDialogLines()
    {
        // The entries for _msg_12 through _msg_16 use _chatacterHeppy, and every other entry uses
        // _chatacterNoraml.
        dialogLines.Add(new DialogLine { nameText = _sheckleyName, contentText = _msg_1, characterSprite = _chatacterNoraml });
        dialogLines.Add(new DialogLine { nameText = _jeffreyName, contentText = _msg_2, characterSprite = _chatacterNoraml  });
        dialogLines.Add(new DialogLine { nameText = _sheckleyName, contentText = _msg_3, characterSprite = _chatacterNoraml });
        dialogLines.Add(new DialogLine { nameText = _jeffreyName, contentText = _msg_4, characterSprite = _chatacterNoraml });
        dialogLines.Add(new DialogLine { nameText = _sheckleyName, contentText = _msg_5, characterSprite = _chatacterNoraml });
        dialogLines.Add(new DialogLine { nameText = _sheckleyName, contentText = _msg_6, characterSprite = _chatacterNoraml});
        dialogLines.Add(new DialogLine { nameText = _sheckleyName, contentText = _msg_7, characterSprite = _chatacterNoraml});
        dialogLines.Add(new DialogLine { nameText = _sheckleyName, contentText = _msg_8, characterSprite = _chatacterNoraml});
        dialogLines.Add(new DialogLine { nameText = _jeffreyName, contentText = _msg_9, characterSprite = _chatacterNoraml });
        dialogLines.Add(new DialogLine { nameText = _sheckleyName, contentText = _msg_10, characterSprite = _chatacterNoraml});
        dialogLines.Add(new DialogLine { nameText = _jeffreyName, contentText = _msg_11, characterSprite = _chatacterNoraml });
        dialogLines.Add(new DialogLine { nameText = _sheckleyName, contentText = _msg_12, characterSprite = _chatacterHeppy });
        dialogLines.Add(new DialogLine { nameText = _jeffreyName, contentText = _msg_13, characterSprite = _chatacterHeppy});
        dialogLines.Add(new DialogLine { nameText = _jeffreyName, contentText = _msg_14, characterSprite = _chatacterHeppy});
        dialogLines.Add(new DialogLine { nameText = _sheckleyName, contentText = _msg_15, characterSprite = _chatacterHeppy});
        dialogLines.Add(new DialogLine { nameText = _sheckleyName, contentText = _msg_16, characterSprite = _chatacterHeppy });
        dialogLines.Add(new DialogLine { nameText = _jeffreyName, contentText = _msg_17, characterSprite = _chatacterNoraml });
        dialogLines.Add(new DialogLine { nameText = _sheckleyName, contentText = _msg_18, characterSprite = _chatacterNoraml });
    }

    /// <summary>
    /// Скрывает все строки диалога.
    /// </summary>
    private void HideAllLines()
    {
        // Only the name and text labels are hidden here; character images are handled by
        // HideAllCharacterSprites. Many entries share the two name labels, so this loop turns both
        // of them off.
        foreach (var line in dialogLines)
        {
            if (line.nameText != null)
                line.nameText.gameObject.SetActive(false);

            if (line.contentText != null)
                line.contentText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows entry 0 without hiding the other labels, relying on Start having hidden them. With an
    /// empty list it does nothing.
    /// </summary>
    private void StartLine()
    {
        if (dialogLines.Count > 0)
        {
            _currentLineIndex = 0;
            var currentLine = dialogLines[0];
            
            // Скрываем все спрайты персонажей, затем показываем нужный
            HideAllCharacterSprites();
            
            if (currentLine.characterSprite != null)
                currentLine.characterSprite.gameObject.SetActive(true);

            if (currentLine.nameText != null)
                currentLine.nameText.gameObject.SetActive(true);

            if (currentLine.contentText != null)
                currentLine.contentText.gameObject.SetActive(true);
        }
    }

    public void ShowPanel()
    {
        if (_dialogueCanvas != null)
        {
            _dialogueCanvas.gameObject.SetActive(true);
            // Calling ShowPanel again sets the index back to 0, even in the middle of the
            // dialogue.
            StartLine();
        }
    }

    public void HidePanel()
    {
        if (_dialogueCanvas != null)
            _dialogueCanvas.gameObject.SetActive(false);
    }

    /// <summary>
    /// Переходит к следующей реплике. Если все реплики показаны, ничего не делает.
    /// </summary>
    public void NextLine()
    {
        if (IsDialogFinished)
            return;

        // For example, with 18 entries the increment from index 17 gives 18, which equals Count.
        // The dialogue then finishes instead of showing a line, and the last line stays on screen.
        _currentLineIndex++;

        if (_currentLineIndex >= dialogLines.Count)
        {
            FinishDialog();
            return;
        }

        ShowLine(_currentLineIndex);
    }

    /// <summary>
    /// Показывает реплику по индексу.
    /// </summary>
    private void ShowLine(int index)
    {
        if (index < 0 || index >= dialogLines.Count)
            return;

        // Labels are hidden before the new ones are enabled because consecutive entries can share
        // a name label. Doing it in the other order would switch that label off again.
        HideAllLines();
        HideAllCharacterSprites();

        var line = dialogLines[index];
        
        if (line.characterSprite != null)
            line.characterSprite.gameObject.SetActive(true);

        if (line.nameText != null)
            line.nameText.gameObject.SetActive(true);

        if (line.contentText != null)
            line.contentText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Скрывает все спрайты персонажей.
    /// </summary>
    private void HideAllCharacterSprites()
    {
        if (_chatacterNoraml != null)
            _chatacterNoraml.gameObject.SetActive(false);
        
        if (_chatacterHeppy != null)
            _chatacterHeppy.gameObject.SetActive(false);
    }

    public void SkipToEnd()
    {
        if (IsDialogFinished)
            return;

        FinishDialog();
    }

    // Завершает диалог отмечая его как завершённый и сбрасывая индекс
    private void FinishDialog()
    {
        IsDialogFinished = true;
        // This leaves the index past the last entry, the same state NextLine reaches on its own.
        _currentLineIndex = dialogLines.Count;
    }

    public void nextBg()
    {
    }
}
