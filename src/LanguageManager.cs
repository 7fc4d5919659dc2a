using UnityEngine;

/// <summary>
/// Singleton holding two copies of each setting: the current one (being previewed in the UI) and
/// the saved one (written to disk); Save and Revert bring them back into line.
/// </summary>
public class LanguageManager : BaseManager<LanguageManager>
{
    private SaveSettingsManager _save;

    private string _savedLanguage = "ru";
    private string _currentLanguage = "ru";

    // Языки, которых может не быть в системе, но мы считаем их одинаковыми для ru.
    private readonly string[] _russianSpeakingLanguages = { "ru", "be", "kk", "uk", "uz" };

    private EventBus _eventBus;
    private GameManager _gameManager;

    private bool _savedUseOriginalNames;
    private bool _currentUseOriginalNames;

    protected override void Setup()
    {
        _gameManager = GameManager.Instance;
        _eventBus = _gameManager.EventBus;
        LoadLanguage();
    }

    /// <summary>
    /// Runs during Setup, so SaveSettingsManager must already be initialised, or _save stays null.
    /// </summary>
    private void LoadLanguage()
    {
        _save = SaveSettingsManager.Instance;

        string currentLanguage = _save.GetLanguage();

        // Any code outside the Russian-speaking list, an unknown one included, falls back to "en".
        if (IsRussianSpeakingLanguage(currentLanguage))
        {
            _savedLanguage = "ru";
        }
        else
        {
            _savedLanguage = "en";
        }

        _currentLanguage = _savedLanguage;

        LoadOriginalNamesSetting();

        // Broadcast once at start so listeners get the loaded language even if they never call
        // GetCurrentLanguage.
        _eventBus.Invoke(new LanguageChangedSignal(_currentLanguage));
    }

    /// <summary>
    /// Превью выбора языка (только смена UI, без сохранения).
    /// </summary>
    public void PreviewLanguage(string language)
    {
        // Same normalisation as at load, so previewing "uk" shows "ru" and a repeat preview of the
        // same result raises no signal.
        string normalized = IsRussianSpeakingLanguage(language) ? "ru" : "en";

        if (normalized != _currentLanguage)
        {
            _currentLanguage = normalized;
            _eventBus.Invoke(new LanguageChangedSignal(_currentLanguage));
        }
    }

    /// <summary>
    /// Сохраняет текущее превью как выбранный язык.
    /// </summary>
    public void SaveLanguage()
    {
        // Skipping an unchanged value avoids a needless write to the settings file.
        if (_currentLanguage == _savedLanguage)
            return;

        _savedLanguage = _currentLanguage;
        _save.SaveLanguage(_savedLanguage);
    }

    /// <summary>
    /// Возвращает язык к последнему сохранённому состоянию.
    /// </summary>
    public void RevertToSaved()
    {
        if (_currentLanguage != _savedLanguage)
        {
            _currentLanguage = _savedLanguage;
            _eventBus.Invoke(new LanguageChangedSignal(_currentLanguage));
        }
    }

    /// <summary>
    /// [Старое] Сразу переключает язык (без превью/сохранения логики).
    /// </summary>
    public void SwitchLanguage(string language)
    {
        // Unlike PreviewLanguage, this does not normalise the code; the saved field follows the file.
        if (language != _currentLanguage)
        {
            _currentLanguage = language;
            _savedLanguage = language;
            _save.SaveLanguage(language);
            _eventBus.Invoke(new LanguageChangedSignal(_currentLanguage));
        }
    }

    /// <summary>
    /// Текущий язык (для превью UI).
    /// </summary>
    public string GetCurrentLanguage()
    {
        return _currentLanguage;
    }

    /// <summary>
    /// Сохранённый язык (для получения значений из dataList).
    /// </summary>
    public string GetSavedLanguage()
    {
        return _savedLanguage;
    }

    /// <summary>
    /// Проверяет, относится ли язык к русскоязычным.
    /// </summary>
    private bool IsRussianSpeakingLanguage(string lang)
    {
        foreach (var russianLang in _russianSpeakingLanguages)
        {
            if (russianLang == lang)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Устанавливает, использовать ли оригинальные имена (RU/EN).
    /// Сохраняется немедленно.
    /// </summary>
    public void SetUseOriginalNames(bool value)
    {
        // Writes to disk straight away and brings the current and saved fields into line with it.
        _currentUseOriginalNames = value;
        _savedUseOriginalNames = value;
        if (_save != null)
        {
            _save.SaveUseOriginalNames(value);
        }
    }

    /// <summary>
    /// Загружает настройку оригинальных имён при инициализации.
    /// </summary>
    private void LoadOriginalNamesSetting()
    {
        // With no save manager this defaults to false, whereas SettingsData defaults to true.
        _savedUseOriginalNames = _save?.GetUseOriginalNames() ?? false;
        _currentUseOriginalNames = _savedUseOriginalNames;
    }

    /// <summary>
    /// Превью настройки оригинальных имён (без сохранения).
    /// </summary>
    public void PreviewUseOriginalNames(bool value)
    {
        if (value != _currentUseOriginalNames)
        {
            _currentUseOriginalNames = value;
            // Raises the language signal with an unchanged code so that LanguageText objects
            // re-read the original-names flag.
            _eventBus.Invoke(new LanguageChangedSignal(_currentLanguage));
        }
    }

    /// <summary>
    /// Сохраняет текущее превью как выбранный режим оригинальных имён.
    /// </summary>
    public void SaveUseOriginalNamesSetting()
    {
        if (_currentUseOriginalNames == _savedUseOriginalNames)
            return;

        _savedUseOriginalNames = _currentUseOriginalNames;
        _save?.SaveUseOriginalNames(_savedUseOriginalNames);
    }

    /// <summary>
    /// Возвращает настройку оригинальных имён к последнему сохранённому состоянию.
    /// </summary>
    public void RevertUseOriginalNames()
    {
        if (_currentUseOriginalNames != _savedUseOriginalNames)
        {
            _currentUseOriginalNames = _savedUseOriginalNames;
            _eventBus.Invoke(new LanguageChangedSignal(_currentLanguage));
        }
    }

    /// <summary>
    /// Текущее состояние опции оригинальных имён (для UI).
    /// </summary>
    public bool GetUseOriginalNames()
    {
        return _currentUseOriginalNames;
    }

    /// <summary>
    /// Сохранённое состояние опции оригинальных имён.
    /// </summary>
    public bool GetSavedUseOriginalNames()
    {
        return _savedUseOriginalNames;
    }
}
