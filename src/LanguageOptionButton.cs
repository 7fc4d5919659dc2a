/*
 * Underlines a button's label when its serialized language code matches the manager's current
 * language, and removes the underline otherwise. While the button is enabled it listens for
 * LanguageChangedSignal. On enable and on each signal it runs the update after a 30-frame wait,
 * and on a signal it also runs the update at once. Each update strips existing underline tags
 * before deciding, then asks a ButtonVisualFeedback on the same object, if there is one, to
 * refresh its stored text.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class LanguageOptionButton : MonoBehaviour
{
    [SerializeField]
    private string _languageCode;

    [SerializeField]
    private TextMeshProUGUI _targetText;

    private LanguageManager _languageManager;
    private EventBus _eventBus;

    private void Awake()
    {
        _eventBus = GameManager.Instance.EventBus;
        _languageManager = LanguageManager.Instance;
    }

    private void OnEnable()
    {
        if (_eventBus != null)
        {
            _eventBus.Subscribe<LanguageChangedSignal>(OnLanguageChanged);
        }

        StartCoroutine(InitializeText());
    }

    private void OnDisable()
    {
        if (_eventBus != null)
        {
            _eventBus.Unsubscribe<LanguageChangedSignal>(OnLanguageChanged);
        }
    }

    /// <summary>
    /// Инициализирует текст кнопки с несколькими ожиданиями кадров.
    /// </summary>
    private IEnumerator InitializeText()
    {
        // Yields 30 times, one frame each, before the update.
        for (int i = 0; i < 30; i++)
            yield return null;
        UpdateTextState();
    }

    private void OnLanguageChanged(LanguageChangedSignal signal)
    {
        StartCoroutine(InitializeText());
        UpdateTextState();
    }

    /// <summary>
    /// Подчёркивает содержимое текста кнопки, игнорируя ведущие и ведомые символы.
    /// </summary>
    private void UpdateTextState()
    {
        if (_targetText == null)
            return;

        string currentLanguage = _languageManager?.GetCurrentLanguage();
        // Both opening and closing tags are removed first, so repeated updates never stack tags.
        // For example, "<u>English</u>" becomes "English" before the match is checked.
        string originalText = System.Text.RegularExpressions.Regex.Replace(_targetText.text, @"</?u>", "");

        if (!string.IsNullOrEmpty(currentLanguage) && _languageCode == currentLanguage)
        {
            _targetText.text = WrapContentInUnderline(originalText);
        }
        else
        {
            _targetText.text = originalText;
        }

        GetComponent<ButtonVisualFeedback>()?.RefreshOriginalText();
    }

    /// <summary>
    /// Оборачивает текст целиком в теги подчёркивания, игнорируя ведущие/ведомые символы.
    /// </summary>
    private string WrapContentInUnderline(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        // Example: for "  [RU] " the first letter or digit is R at index 3 and the last is U at
        // index 4. That gives "  [" + "<u>RU</u>" + "] ", so surrounding spaces and brackets stay
        // outside the tags.
        int startIndex = -1;
        int endIndex = -1;

        for (int i = 0; i < text.Length; i++)
        {
            if (char.IsLetterOrDigit(text[i]))
            {
                startIndex = i;
                break;
            }
        }

        for (int i = text.Length - 1; i >= 0; i--)
        {
            if (char.IsLetterOrDigit(text[i]))
            {
                endIndex = i;
                break;
            }
        }

        // Text with no letter or digit is returned unchanged.
        if (startIndex == -1 || endIndex == -1)
            return text;

        string leadingPart = text.Substring(0, startIndex);
        string content = text.Substring(startIndex, endIndex - startIndex + 1);
        string trailingPart = text.Substring(endIndex + 1);

        return leadingPart + "<u>" + content + "</u>" + trailingPart;
    }
}
