/*
 * Picks a label's text from a serialized list of language code and text pairs, and refreshes it on
 * enable and on each LanguageChangedSignal. If the label is marked as an original name and the
 * manager's original-names option is on, the first pair is shown whatever the language. Otherwise
 * the pair whose code equals the language is used, falling back to the first pair. AddLanguageText
 * edits or appends pairs at runtime and updates the label when the code is the current language.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LanguageText : MonoBehaviour
{
    private TextMeshProUGUI _text;

    [SerializeField] private LanguageData[] _language;

    private EventBus _eventBus;
    private LanguageManager _languageManager;

    [SerializeField] private bool _isOriginalName = false;

    private void Awake()
    {
        _text = GetComponent<TextMeshProUGUI>();

        // Without a GameManager the event bus stays null. The label is then set only on enable and
        // not on later language changes.
        if (GameManager.Instance != null)
        {
            _eventBus = GameManager.Instance.EventBus;
        }

        _languageManager = LanguageManager.Instance;
    }

    private void OnEnable()
    {
        if (_eventBus != null)
        {
            _eventBus.Subscribe<LanguageChangedSignal>(OnLanguageChanged);
        }

        if (_languageManager != null)
        {
            SetLanguage(_languageManager.GetCurrentLanguage());
        }
    }

    private void OnDisable()
    {
        if (_eventBus != null)
        {
            _eventBus.Unsubscribe<LanguageChangedSignal>(OnLanguageChanged);
        }
    }

    private void OnLanguageChanged(LanguageChangedSignal signal)
    {
        SetLanguage(signal.Language);
    }

    private void SetLanguage(string code)
    {
        // Если это оригинальное имя и включена настройка оригинальных имён
        if (_isOriginalName && _language.Length > 0)
        {
            // Comparing to true treats a missing manager as the option being off.
            if (_languageManager?.GetUseOriginalNames() == true)
            {
                // Показываем первый элемент (предполагается, что это оригинальное имя)
                _text.text = _language[0].text;
                return;
            }
        }

        // Codes are compared exactly, including case, and the first matching pair wins.
        foreach (var item in _language)
        {
            if (item.code == code)
            {
                _text.text = item.text;
                return;
            }
        }

        // Резервный вариант.
        if (_language.Length > 0)
        {
            _text.text = _language[0].text;
        }
    }

    /// <summary>
    /// Добавляет или обновляет перевод для указанного языка.
    /// </summary>
    public void AddLanguageText(string languageCode, string text)
    {
        for (int i = 0; i < _language.Length; i++)
        {
            if (_language[i].code == languageCode)
            {
                _language[i].text = text;
                if (_languageManager?.GetCurrentLanguage() == languageCode)
                {
                    _text.text = text;
                }
                return;
            }
        }

        // Arrays cannot grow, so a copy one element longer is made. For example, [ru, en] becomes
        // [ru, en, fr], with the new pair last so the first-pair fallback is unchanged.
        var newArray = new LanguageData[_language.Length + 1];
        _language.CopyTo(newArray, 0);
        newArray[newArray.Length - 1] = new LanguageData { code = languageCode, text = text };
        _language = newArray;

        if (_languageManager?.GetCurrentLanguage() == languageCode)
        {
            _text.text = text;
        }
    }
}

[System.Serializable]
public class LanguageData
{
    [Tooltip("Код языка, например: en, ru, fr")]
    public string code = "en";

    [TextArea(3, 5)]
    public string text = "";
}
