/*
 * Composes the main menu in code: a scene controller, a camera with MainMenuCamera, and a canvas
 * holding localized texts, the Play button, two language buttons, an original-names toggle, three
 * volume sliders, and Save and Back buttons. Each settings listener is a lambda that looks up
 * AudioManager.Instance or LanguageManager.Instance when it runs. Changes go through the Preview
 * methods, Save calls the save methods and Back calls the revert methods.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu: its controller (music and fade-in), the swaying camera, the Play button and the
/// settings (language buttons, original names, volume sliders, Save and Back). The managers live
/// in the Bootstrap scene, so the listeners reach them through Instance when they are called.
/// </summary>
public static class MainMenuScene
{
    public static void Build()
    {
        Kit.Obj("MainMenuSceneController").AddComponent<MainMenuSceneController>();
        Kit.Obj("Main Camera", null, typeof(Camera), typeof(MainMenuCamera));

        GameObject canvas = Kit.Ui("Canvas", null, typeof(Canvas));
        var loader = canvas.AddComponent<SimpleSceneLoader>();
        Localized("Title", canvas.transform, false, "ru", "Хроники Подземелья", "en", "Dungeon Chronicles");
        Localized("Hero", canvas.transform, true, "en", "Sheckley", "ru", "Шекли");
        Kit.Button("Play", canvas.transform, "Play", () => loader.LoadSceneAsync("Loading"));

        LanguageButton("Русский", "ru", canvas.transform);
        LanguageButton("English", "en", canvas.transform);

        // The button gets no text child because its label is null; the Localized text below
        // becomes its label. Each click previews the opposite of the current original-names
        // setting.
        Button names = Kit.Button("Original Names", canvas.transform, null,
            () => LanguageManager.Instance.PreviewUseOriginalNames(!LanguageManager.Instance.GetUseOriginalNames()));
        Localized("Original Names Label", names.transform, false, "ru", "Оригинальные имена", "en", "Original names");

        // Slider sets its value before these listeners are added, so the starting values 0.9, 0.2
        // and 0.4 trigger no preview.
        Slider("MasterVolume", canvas.transform, 0.9f).onValueChanged.AddListener(v => AudioManager.Instance.PreviewMasterVolume(v));
        Slider("MusicVolume", canvas.transform, 0.2f).onValueChanged.AddListener(v => AudioManager.Instance.PreviewMusicVolume(v));
        Slider("SfxVolume", canvas.transform, 0.4f).onValueChanged.AddListener(v => AudioManager.Instance.PreviewSFXVolume(v));

        // Listeners run in the order added: audio settings first, then language, then the
        // original-names setting.
        Button save = Kit.Button("Save", canvas.transform, "Save", () => AudioManager.Instance.SaveSettings());
        save.onClick.AddListener(() => LanguageManager.Instance.SaveLanguage());
        save.onClick.AddListener(() => LanguageManager.Instance.SaveUseOriginalNamesSetting());

        Button back = Kit.Button("Back", canvas.transform, "Back", () => AudioManager.Instance.RevertSettings());
        back.onClick.AddListener(() => LanguageManager.Instance.RevertToSaved());
        back.onClick.AddListener(() => LanguageManager.Instance.RevertUseOriginalNames());
    }

    private static void LanguageButton(string label, string code, Transform parent)
    {
        Button button = Kit.Button(label, parent, label, () => LanguageManager.Instance.PreviewLanguage(code));
        // Finds the label child that Kit.Button created from the non-null label;
        // LanguageOptionButton and ButtonVisualFeedback both get that same text.
        var text = button.GetComponentInChildren<TMPro.TextMeshProUGUI>();
        Kit.Add<LanguageOptionButton>(button.gameObject, "_languageCode", code, "_targetText", text);
        Kit.Add<ButtonVisualFeedback>(button.gameObject, "_label", text);
    }

    /// <summary>A text whose LanguageText entries are code, text pairs; the first is the original name.</summary>
    public static TMPro.TextMeshProUGUI Localized(string name, Transform parent, bool isOriginalName, params string[] entries)
    {
        var text = Kit.Text(name, parent);
        // Entries are read in pairs, and an odd trailing entry is dropped; for example, four
        // strings make two LanguageData of code and text.
        var data = new LanguageData[entries.Length / 2];
        for (int i = 0; i < data.Length; i++)
            data[i] = new LanguageData { code = entries[2 * i], text = entries[2 * i + 1] };
        Kit.Add<LanguageText>(text.gameObject, "_language", data, "_isOriginalName", isOriginalName);
        return text;
    }

    private static Slider Slider(string name, Transform parent, float value)
    {
        var slider = Kit.Ui(name, parent).AddComponent<Slider>();
        slider.value = value;
        return slider;
    }
}
