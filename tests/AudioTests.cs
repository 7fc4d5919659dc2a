/*
 * Boots the managers and drives AudioManager while engine time runs, checking its log and the
 * volume and playing state of Managers.Music and Managers.Sfx. It covers repeated and unknown play
 * requests, fading and instant stops, and volume previews that are saved to or reverted from the
 * settings file.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class AudioTests : GameTest
{
    [Fact]
    public void MusicPlaysByNameIsNotRestartedAndStopsWithAFadeOrAtOnce()
    {
        Managers.Boot();
        AudioManager audio = AudioManager.Instance;
        audio.PlayMusic("music_MainMenuTheme");
        audio.PlayMusic("music_MainMenuTheme");
        audio.PlaySFX("sfx_door_close");
        audio.PlaySFX("sfx_unknown");
        // 0.18 is the music level after boot, 0.2 times a master of 0.9. One match shows that the
        // repeated PlayMusic logged nothing, and one SFX match shows that only one of the two
        // PlaySFX calls logged a play line.
        Assert.Single(Regex.Matches(Log.ToString(), @"\[audio\] Music plays music_MainMenuTheme at volume 0.18"));
        Assert.Single(Regex.Matches(Log.ToString(), @"\[audio\] SFX plays"));

        audio.StopMusic();
        audio.StopMusicWithFade(5f);                // ignored: the first fade of 1 s stands
        Engine.RunSeconds(0.5f);
        Assert.True(Managers.Music.isPlaying);
        // Halfway into the 1 s fade the volume is near half of 0.18, about 0.09; by 1.05 s the
        // source has stopped.
        Assert.InRange(Managers.Music.volume, 0.08f, 0.1f);
        Engine.RunSeconds(0.55f);
        Assert.False(Managers.Music.isPlaying);

        audio.PlayMusic("music_MainMenuTheme");
        audio.StopMusic();
        Engine.RunSeconds(0.5f);
        audio.PlayMusic("music_MainMenuTheme");     // asked for again, the fading track plays on at full volume
        Engine.RunSeconds(1f);
        Assert.True(Managers.Music.isPlaying);
        Assert.Equal(0.18f, Managers.Music.volume, 3);
        audio.StopMusicInstantly();
        Assert.False(Managers.Music.isPlaying);
    }

    [Fact]
    public void PreviewsPlayChannelTimesMasterAndOnlyChangesAreSavedOrReverted()
    {
        Managers.Boot();
        AudioManager audio = AudioManager.Instance;
        string file = Application.persistentDataPath + Managers.SettingsFile;
        File.Delete(file);
        audio.SaveSettings();
        Assert.False(File.Exists(file));

        audio.PreviewMusicVolume(0.5f);
        audio.PreviewMasterVolume(1.5f);
        Assert.Equal(0.5f, Managers.Music.volume);
        // Master 1.5 is held at 1 and saved as 100, so music plays at 0.5 × 1 and effects at 0.4.
        // The earlier save, with nothing changed, wrote no file.
        Assert.Equal(0.4f, Managers.Sfx.volume);
        audio.SaveSettings();
        Assert.Contains("\"musicVolume\": 50", File.ReadAllText(file));
        Assert.Contains("\"masterVolume\": 100", File.ReadAllText(file));

        audio.PreviewSFXVolume(0.1f);
        Assert.Equal(0.1f, Managers.Sfx.volume);
        // Revert undoes the unsaved effects preview but keeps the music level already saved.
        audio.RevertSettings();
        Assert.Equal(0.4f, Managers.Sfx.volume);
        Assert.Equal(0.5f, Managers.Music.volume);
    }
}
