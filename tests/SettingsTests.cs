/*
 * Checks the settings file written on first run and the values read back after a reload. Load
 * resets the engine and starts a new manager, so the second Load sees only what the file holds.
 * Volumes are stored as whole percents: 0.756 becomes 76 and reads back as 0.76. The language code
 * EN reads back in lower case.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
    private static SaveSettingsManager Load()
    {
        Engine.Reset();
        var save = new GameObject("Save").AddComponent<SaveSettingsManager>();
        save.Init();
        return save;
    }

    [Fact]
    public void FirstRunWritesTheDefaultsAndSavedValuesAreReadBackAsWholePercents()
    {
        SaveSettingsManager save = Load();
        string json = File.ReadAllText(Application.persistentDataPath + Managers.SettingsFile);
        foreach (string field in new[] { "\"masterVolume\": 90", "\"musicVolume\": 20", "\"sfxVolume\": 40", "\"language\": \"ru\"", "\"useOriginalNames\": true" })
            Assert.Contains(field, json);

        save.SaveMasterVolume(0.756f);
        save.SaveLanguage("EN");
        save.SaveUseOriginalNames(false);
        Assert.Contains("\"masterVolume\": 76", File.ReadAllText(Application.persistentDataPath + Managers.SettingsFile));

        save = Load();
        Assert.Equal(0.76f, save.GetMasterVolume());
        Assert.Equal(0.2f, save.GetMusicVolume());
        Assert.Equal("en", save.GetLanguage());
        Assert.False(save.GetUseOriginalNames());
    }
}
