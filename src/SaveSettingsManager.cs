/*
 * Keeps player settings in memory and in a JSON file under the persistent data path. Setup, run
 * once through the base manager, reads the file, or writes one with default values if none exists.
 * Every Save method changes one field and rewrites the whole file straight away. Volumes are
 * stored as whole percentages and read back as fractions from 0 to 1. The language is lower-cased
 * both on save and on read.
 */
using System.IO;
using UnityEngine;

public class SaveSettingsManager : BaseManager<SaveSettingsManager>
{
    /// <summary>
    /// Starts with a slash because it is appended directly to the persistent data path.
    /// </summary>
    private const string SAVE_FILE_NAME = "/settings.json";
    private SettingsData _settings;

    protected override void Setup()
    {
        string filePath = Application.persistentDataPath + SAVE_FILE_NAME;

        if (File.Exists(filePath))
        {
            string json = File.ReadAllText(filePath);
            _settings = JsonUtility.FromJson<SettingsData>(json);
        }
        else
        {
            _settings = new SettingsData();
            SaveToFile();
        }
    }

    private void SaveToFile()
    {
        string filePath = Application.persistentDataPath + SAVE_FILE_NAME;
        string json = JsonUtility.ToJson(_settings, true);      // true - делает JSON читаемым (с отступами)
        File.WriteAllText(filePath, json);
    }

    public void SaveMasterVolume(float volume)
    {
        // Stored as a rounded percentage: for example, 0.456 is saved as 46 and read back as 0.46.
        _settings.masterVolume = Mathf.RoundToInt(volume * 100);
        SaveToFile();
    }

    public void SaveMusicVolume(float volume)
    {
        _settings.musicVolume = Mathf.RoundToInt(volume * 100);
        SaveToFile();
    }

    public void SaveSFXVolume(float volume)
    {
        _settings.sfxVolume = Mathf.RoundToInt(volume * 100);
        SaveToFile();
    }

    public void SaveLanguage(string value)
    {
        _settings.language = value.ToLower();
        SaveToFile();
    }

    public void SaveUseOriginalNames(bool value)
    {
        _settings.useOriginalNames = value;
        SaveToFile();
    }

    public float GetMasterVolume()
    {
        return _settings.masterVolume / 100f;
    }

    public float GetMusicVolume()
    {
        return _settings.musicVolume / 100f;
    }

    public float GetSFXVolume()
    {
        return _settings.sfxVolume / 100f;
    }

    public bool GetUseOriginalNames()
    {
        return _settings.useOriginalNames;
    }

    public string GetLanguage()
    {
        return _settings.language.ToLower();
    }
}

/// <summary>
/// These defaults are what Setup writes when no settings file exists; the volumes are percentages.
/// </summary>
[System.Serializable]
public class SettingsData
{
    public int masterVolume = 90;
    public int musicVolume = 20;
    public int sfxVolume = 40;
    public string language = "ru";
    public bool useOriginalNames = true;
}
