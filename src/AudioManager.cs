using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Holds two sets of volumes: the saved ones and the current preview ones. Audio sources always
/// play current × master, so the sliders can be previewed and then saved or reverted.
/// </summary>
public class AudioManager : BaseManager<AudioManager>
{
    [Header("---------- Audio Clips ----------")]
    [SerializeField] private SoundData[] _musicSounds;
    [SerializeField] private SoundData[] _sfxSounds;

    [Header("--------- Audio Sources --------")]
    [SerializeField] private AudioSource _musicSource;
    [SerializeField] private AudioSource _sfxSource;

    [Header("--------- Fade Settings --------")]
    [SerializeField] private float _defaultFadeDuration = 1.0f;

    private SaveSettingsManager _save;
    private Coroutine _fadeCoroutine;
    private bool _isFadingOut;

    // Сохраненные значения (то, что было в последний раз сохранено)
    private float _savedMusicVolume = 1f;
    private float _savedSFXVolume = 1f;
    private float _savedMasterVolume = 1f;

    // Текущие значения (те, что сейчас ползунки показывают)
    private float _currentMusicVolume = 1f;
    private float _currentSFXVolume = 1f;
    private float _currentMasterVolume = 1f;

    /// <summary>
    /// Order matters: saved values must be loaded before the preview copies them, or the sources
    /// would start at the field defaults of 1.
    /// </summary>
    protected override void Setup()
    {
        _save = SaveSettingsManager.Instance;
        LoadSavedValues();
        ApplyPreviewValues();
    }

    /// <summary>
    /// Загружает сохраненные значения из менеджера настроек
    /// </summary>
    private void LoadSavedValues()
    {
        _savedMusicVolume = _save.GetMusicVolume();
        _savedSFXVolume = _save.GetSFXVolume();
        _savedMasterVolume = _save.GetMasterVolume();
    }

    /// <summary>
    /// Применяет текущие значения к источникам звука (предварительный просмотр)
    /// </summary>
    public void ApplyPreviewValues()
    {
        _currentMusicVolume = _savedMusicVolume;
        _currentSFXVolume = _savedSFXVolume;
        _currentMasterVolume = _savedMasterVolume;

        UpdateAudioSources();
    }

    /// <summary>
    /// Обновляет громкость источников звука с учетом мастер-громкости
    /// </summary>
    private void UpdateAudioSources()
    {
        // Master scales both channels, e.g. music 0.8 with master 0.5 gives a source volume of
        // 0.4.
        _musicSource.volume = _currentMusicVolume * _currentMasterVolume;
        _sfxSource.volume = _currentSFXVolume * _currentMasterVolume;
    }

    /// <summary>
    /// Предварительный просмотр изменения громкости музыки (ползунок отпущен)
    /// </summary>
    public void PreviewMusicVolume(float volume)
    {
        // Clamped to 0..1 so that the product with master stays in the AudioSource range.
        _currentMusicVolume = Mathf.Clamp01(volume);
        UpdateAudioSources();
    }

    /// <summary>
    /// Предварительный просмотр изменения громкости SFX (ползунок отпущен)
    /// </summary>
    public void PreviewSFXVolume(float volume)
    {
        _currentSFXVolume = Mathf.Clamp01(volume);
        UpdateAudioSources();
    }

    /// <summary>
    /// Предварительный просмотр изменения мастер-громкости (ползунок отпущен)
    /// </summary>
    public void PreviewMasterVolume(float volume)
    {
        _currentMasterVolume = Mathf.Clamp01(volume);
        UpdateAudioSources();
    }

    public void PlaySFX(string name)
    {
        // Lookup is by exact name; the first match wins, and an unknown name plays nothing.
        SoundData soundToPlay = Array.Find(_sfxSounds, x => x.name == name);

        if (soundToPlay == null)
            return;

        _sfxSource.PlayOneShot(soundToPlay.clip);
    }

    public void PlayMusic(string name)
    {
        SoundData soundToPlay = Array.Find(_musicSounds, x => x.name == name);

        if (soundToPlay == null)
            return;

        // Если уже играет та же самая мелодия — не прерываем её (если она не затухает)
        if (_musicSource.clip == soundToPlay.clip && _musicSource.isPlaying && !_isFadingOut)
        {
            return;
        }

        // Если фейдим — остановить корутину и начать заново
        if (_isFadingOut)
        {
            StopFadeCoroutine();
        }

        _musicSource.clip = soundToPlay.clip;
        // Volume is set again because a cancelled fade leaves the source part-way down.
        _musicSource.volume = _currentMusicVolume * _currentMasterVolume;
        _musicSource.Play();
    }

    public void StopMusic()
    {
        StopMusicWithFade(_defaultFadeDuration);
    }

    public void StopMusicWithFade(float fadeDuration)
    {
        // A second stop during a fade is ignored, so the first fade duration stands.
        if (!_musicSource.isPlaying || _isFadingOut)
        {
            return;
        }

        // A negative duration becomes zero, which skips the loop and stops at once.
        fadeDuration = Mathf.Max(0f, fadeDuration);
        _isFadingOut = true;
        _fadeCoroutine = StartCoroutine(FadeOutCoroutine(fadeDuration));
    }

    public void StopMusicInstantly()
    {
        if (_isFadingOut)
        {
            StopFadeCoroutine();
        }

        _musicSource.Stop();
    }

    private IEnumerator FadeOutCoroutine(float duration)
    {
        float startVolume = _musicSource.volume;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // t can pass 1 on the last frame; Lerp clamps it, so the volume never goes below 0.
            float t = elapsed / duration;
            _musicSource.volume = Mathf.Lerp(startVolume, 0f, t);

            yield return null;
        }

        _musicSource.volume = 0f;
        _musicSource.Stop();
        _isFadingOut = false;
        _fadeCoroutine = null;
    }

    private void StopFadeCoroutine()
    {
        if (_fadeCoroutine != null)
        {
            StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = null;
        }

        _isFadingOut = false;
    }

    /// <summary>
    /// Сохраняет текущие настройки звука (кнопка "Сохранить")
    /// </summary>
    public void SaveSettings()
    {
        // Влияем на сохранение только если были сделаны зменения
        if (!IsValuesChanged())
        {
            return;
        }

        _savedMusicVolume = _currentMusicVolume;
        _savedSFXVolume = _currentSFXVolume;
        _savedMasterVolume = _currentMasterVolume;

        _save.SaveMusicVolume(_savedMusicVolume);
        _save.SaveSFXVolume(_savedSFXVolume);
        _save.SaveMasterVolume(_savedMasterVolume);
    }

    /// <summary>
    /// Проверяет, были ли изменены настройки
    /// </summary>
    private bool IsValuesChanged()
    {
        return !Mathf.Approximately(_currentMusicVolume, _savedMusicVolume) ||
               !Mathf.Approximately(_currentSFXVolume, _savedSFXVolume) ||
               !Mathf.Approximately(_currentMasterVolume, _savedMasterVolume);
    }

    /// <summary>
    /// Возвращает все настройки к сохраненным значениям (кнопка "Назад")
    /// </summary>
    public void RevertSettings()
    {
        // Влияем на возврат только если были сделаны зменения
        if (!IsValuesChanged())
        {
            return;
        }

        LoadSavedValues();
        ApplyPreviewValues();
    }

    /// <summary>
    /// Устанавливает громкость музыки (прямое, без сохранения)
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        _musicSource.volume = volume;
    }

    /// <summary>
    /// Устанавливает громкость SFX (прямое, без сохранения)
    /// </summary>
    public void SetSFXVolume(float volume)
    {
        _sfxSource.volume = volume;
    }

    /// <summary>
    /// Сохраняет текущую музыку в SaveSettingsManager
    /// </summary>
    public void SaveMusicVolume()
    {
        _save.SaveMusicVolume(_currentMusicVolume);
    }

    /// <summary>
    /// Сохраняет текущую громкость SFX в SaveSettingsManager
    /// </summary>
    public void SaveSFXVolume()
    {
        _save.SaveSFXVolume(_currentSFXVolume);
    }

    /// <summary>
    /// Получает текущую громкость музыки (предварительный просмотр)
    /// </summary>
    public float GetCurrentMusicVolume()
    {
        return _currentMusicVolume;
    }

    /// <summary>
    /// Получает текущую громкость SFX (предварительный просмотр)
    /// </summary>
    public float GetCurrentSFXVolume()
    {
        return _currentSFXVolume;
    }

    /// <summary>
    /// Получает текущую мастер-громкость (предварительный просмотр)
    /// </summary>
    public float GetCurrentMasterVolume()
    {
        return _currentMasterVolume;
    }

    /// <summary>
    /// Получает сохраненную громкость музыки
    /// </summary>
    public float GetSavedMusicVolume()
    {
        return _savedMusicVolume;
    }

    /// <summary>
    /// Получает сохраненную громкость SFX
    /// </summary>
    public float GetSavedSFXVolume()
    {
        return _savedSFXVolume;
    }

    /// <summary>
    /// Получает сохраненную мастер-громкость
    /// </summary>
    public float GetSavedMasterVolume()
    {
        return _savedMasterVolume;
    }
}

[System.Serializable]
public class SoundData
{
    public string name;
    public AudioClip clip;
}
