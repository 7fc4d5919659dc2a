/*
 * Tests language choice and localised texts through the managers that Managers.Boot brings up,
 * with the settings file kept in the test's own folder. Saved codes read as ru for
 * Russian-speaking languages and as en for the rest. Previews change what is shown and raise
 * LanguageChangedSignal on GameManager's EventBus, saves write the file, and reverts return to
 * what was saved. LanguageText, the language option button and the EventBus are also checked on
 * their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

public class LanguageTests : GameTest
{
    /// <summary>
    /// Managers.SettingsFile starts with a slash, so plain concatenation gives a path inside the
    /// test's folder.
    /// </summary>
    private string SettingsFile => Application.persistentDataPath + Managers.SettingsFile;

    [Theory]
    [InlineData("ru", "ru")]
    [InlineData("be", "ru")]
    [InlineData("fr", "en")]
    public void RussianSpeakingCodesReadAsRussianAndOthersAsEnglish(string saved, string shown)
    {
        // Written before Boot so the language manager finds it when it loads.
        File.WriteAllText(SettingsFile, "{\"language\": \"" + saved + "\"}");
        Managers.Boot();
        Assert.Equal(shown, LanguageManager.Instance.GetCurrentLanguage());
    }

    [Fact]
    public void LanguageAndOriginalNamesArePreviewedSavedAndReverted()
    {
        Managers.Boot();
        var signals = new List<string>();
        GameManager.Instance.EventBus.Subscribe<LanguageChangedSignal>(s => signals.Add(s.Language));
        LanguageManager language = LanguageManager.Instance;

        language.PreviewLanguage("en");
        language.PreviewLanguage("fr");             // en again: no signal
        language.SaveLanguage();
        language.PreviewLanguage("uk");
        language.RevertToSaved();
        // Trace: en is a change from the default ru. fr reads as en, so it sends no signal. uk
        // reads as ru. Reverting restores the saved en.
        Assert.Equal(new[] { "en", "ru", "en" }, signals);

        language.PreviewUseOriginalNames(false);
        language.SaveUseOriginalNamesSetting();
        language.PreviewUseOriginalNames(true);
        language.RevertUseOriginalNames();
        Assert.False(language.GetUseOriginalNames());
        Assert.Equal(6, signals.Count);             // each change of the option re-sends the language
        string json = File.ReadAllText(SettingsFile);
        Assert.Contains("\"language\": \"en\"", json);
        Assert.Contains("\"useOriginalNames\": false", json);
    }

    [Fact]
    public void TextsFollowTheLanguageWithFallbackAndOriginalNames()
    {
        TextMeshProUGUI title = null, name = null, hint = null;
        Managers.Boot(() =>
        {
            // title has two en entries, and the expected Menu shows that the first one is used.
            title = Text("Title", false, "ru", "Меню", "en", "Menu", "en", "Second");
            // An original name shows its en text while original names are on, even under ru.
            name = Text("Name", true, "en", "Sheckley", "ru", "Шекли");
            hint = Text("Hint", false, "ru", "Подсказка");
        });
        LanguageManager language = LanguageManager.Instance;
        Assert.Equal("Меню", title.text);
        Assert.Equal("Sheckley", name.text);        // original names are on by default

        language.PreviewUseOriginalNames(false);
        Assert.Equal("Шекли", name.text);
        language.PreviewLanguage("en");
        Assert.Equal("Menu", title.text);
        // hint has only a ru entry, so under en it falls back to that text.
        Assert.Equal("Подсказка", hint.text);

        // Entries added at run time refresh the text at once and win over the entry already held
        // for that code.
        title.GetComponent<LanguageText>().AddLanguageText("en", "Main menu");
        hint.GetComponent<LanguageText>().AddLanguageText("en", "Hint");
        Assert.Equal("Main menu", title.text);
        Assert.Equal("Hint", hint.text);
    }

    [Fact]
    public void TheCurrentLanguageButtonIsUnderlinedAroundItsLettersAndFramedOnHover()
    {
        TextMeshProUGUI label = null;
        Managers.Boot(() =>
        {
            var button = new GameObject("English");
            label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(button.transform);
            label.text = "- English!";
            var option = button.AddComponent<LanguageOptionButton>();
            Engine.Set(option, "_languageCode", "en");
            Engine.Set(option, "_targetText", label);
            button.AddComponent<ButtonVisualFeedback>();
        });
        LanguageManager language = LanguageManager.Instance;

        language.PreviewLanguage("en");
        // Only the letters are underlined; the dash and the exclamation mark stay outside the
        // tags.
        Assert.Equal("- <u>English</u>!", label.text);
        Engine.Hover("English");
        Assert.Equal("> - <u>English</u>! <", label.text);
        language.PreviewLanguage("ru");
        // Switching language removes the underline but keeps the hover frame.
        Assert.Equal("> - English! <", label.text);
        language.PreviewLanguage("en");
        Engine.RunFrames(31);                       // the delayed passes find the underline in place
        Engine.Leave("English");
        Assert.Equal("- <u>English</u>!", label.text);
    }

    [Fact]
    public void TheEventBusCallsEachSubscriberUntilItUnsubscribes()
    {
        var bus = new EventBus();
        var got = new List<string>();
        Action<LanguageChangedSignal> first = s => got.Add("first " + s.Language);
        Action<LanguageChangedSignal> second = s => got.Add("second " + s.Language);

        // Invoking with no subscribers must do nothing.
        bus.Invoke(new LanguageChangedSignal("none"));
        bus.Subscribe(first);
        bus.Subscribe(second);
        bus.Invoke(new LanguageChangedSignal("en"));
        bus.Unsubscribe(first);
        bus.Invoke(new LanguageChangedSignal("ru"));
        Assert.Equal(new[] { "first en", "second en", "second ru" }, got);

        var gone = new GameObject("Gone").AddComponent<Listener>();
        bus.Subscribe<LanguageChangedSignal>(gone.Hear);
        UnityEngine.Object.Destroy(gone);
        // Object.Destroy takes effect at the end of the frame, so one step is needed before the
        // bus sees the listener gone.
        Engine.Step();
        bus.Invoke(new LanguageChangedSignal("be"));
        Assert.Equal("second be", got[got.Count - 1]);
        Assert.Empty(gone.Got);
    }

    private class Listener : MonoBehaviour
    {
        public readonly List<string> Got = new List<string>();
        public void Hear(LanguageChangedSignal signal) => Got.Add(signal.Language);
    }

    private static TextMeshProUGUI Text(string name, bool isOriginalName, params string[] entries)
    {
        var text = new GameObject(name).AddComponent<TextMeshProUGUI>();
        var localized = text.gameObject.AddComponent<LanguageText>();
        // Entries alternate language code and text, so an odd count would read past the end of the
        // array.
        for (int i = 0; i < entries.Length; i += 2)
            Engine.Add(localized, "_language", "code", entries[i], "text", entries[i + 1]);
        Engine.Set(localized, "_isOriginalName", isOriginalName);
        return text;
    }
}
