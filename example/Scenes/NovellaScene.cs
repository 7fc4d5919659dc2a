/*
 * Composes the novella scene in code: a backgrounds canvas with two images, plus a dialogue canvas
 * with two portraits, two localized speaker names and eighteen localized message texts. Every one
 * of those texts is deactivated. A DialogueController gets references to all of these.
 * NovellaSceneController is handed that controller and Story as the next scene.
 */
using UnityEngine;

/// <summary>
/// The novella: its controller (timed sounds, music, fades, input, next scene) and the dialogue
/// panel with eighteen lines, two names, two backgrounds and two portraits (placeholder art). The
/// lines are authored hidden, as the dialogue shows them one at a time.
/// </summary>
public static class NovellaScene
{
    /// <summary>
    /// Russian and English text alternate, one pair per message; Build reads pair i as entries 2i
    /// and 2i+1, so 36 strings give 18 messages.
    /// </summary>
    private static readonly string[] Lines =
    {
        "Ну вот и он — старый замок на холме.", "There it is: the old keep on the hill.",
        "Говорят, оттуда никто не возвращался.", "They say no one ever came back from it.",
        "Говорят много чего. Например, что там полно золота.", "People say a lot of things. That it is full of gold, for one.",
        "И ради золота ты готов лезть в эту дыру?", "And for gold you would crawl into that hole?",
        "Не только ради золота. Там пропал мой учитель.", "Not just for gold. My teacher vanished there.",
        "Он ушёл туда три зимы назад и не вернулся.", "He went in three winters ago and never came out.",
        "Перед уходом он оставил мне этот меч.", "Before he left, he gave me this sword.",
        "И записку: «Если не вернусь — не ищи меня».", "And a note: \"If I don't come back, don't look for me.\"",
        "И ты, конечно, решил его искать.", "And of course you decided to look for him.",
        "Конечно. Ты же знаешь меня.", "Of course. You know me.",
        "Знаю. Потому и пошёл с тобой.", "I do. That is why I came along.",
        "Вот за это я тебя и ценю, Джеффри!", "That is why I value you, Jeffrey!",
        "Только чур, половина золота моя.", "Just so we're clear, half the gold is mine.",
        "И первая кружка эля в таверне — тоже.", "And the first mug of ale at the tavern, too.",
        "Договорились! Если выберемся.", "Deal! If we get out.",
        "А мы выберемся.", "And we will.",
        "Тише... Ты слышишь? Шаги.", "Quiet... Do you hear that? Footsteps.",
        "Держись рядом. Мы входим.", "Stay close. We're going in.",
    };

    public static void Build()
    {
        // The backgrounds get their own canvas, apart from the dialogue canvas passed to
        // DialogueController.
        GameObject backgrounds = Kit.Ui("Backgrounds", null, typeof(Canvas));
        var bg1 = Kit.Image("Background Road", backgrounds.transform, Kit.Sprite("bg_road"));
        var bg2 = Kit.Image("Background Keep", backgrounds.transform, Kit.Sprite("bg_keep"));

        GameObject canvas = Kit.Ui("DialogueCanvas", null, typeof(Canvas));
        var normal = Kit.Image("Portrait Normal", canvas.transform, Kit.Sprite("sheckley_normal"));
        var happy = Kit.Image("Portrait Happy", canvas.transform, Kit.Sprite("sheckley_happy"));
        // Speaker names are marked as original names and list English first; the messages below
        // are not marked and list Russian first.
        var sheckley = Hidden(MainMenuScene.Localized("Sheckley Name", canvas.transform, true, "en", "Sheckley", "ru", "Шекли"));
        var jeffrey = Hidden(MainMenuScene.Localized("Jeffrey Name", canvas.transform, true, "en", "Jeffrey", "ru", "Джеффри"));

        var dialogue = Kit.Add<DialogueController>(Kit.Obj("DialogueController"),
            "_sheckleyName", sheckley, "_jeffreyName", jeffrey,
            "_dialogueCanvas", canvas.GetComponent<Canvas>(), "_bg_1", bg1, "_bg_2", bg2,
            "_chatacterNoraml", normal, "_chatacterHeppy", happy);
        // Sets fields _msg_1 through _msg_18 by name, pair i going to _msg_(i+1); adding a pair to
        // Lines sets a field numbered one higher.
        for (int i = 0; i < Lines.Length / 2; i++)
            Engine.Set(dialogue, "_msg_" + (i + 1), Hidden(MainMenuScene.Localized("Message " + (i + 1), canvas.transform, false,
                "ru", Lines[2 * i], "en", Lines[2 * i + 1])));

        Kit.Add<NovellaSceneController>(Kit.Obj("NovellaSceneController"), "_novellaController", dialogue, "_nextScene", "Story");
    }

    /// <summary>
    /// Deactivates the text's GameObject and returns the same text, so it can wrap a Localized call
    /// inline.
    /// </summary>
    private static TMPro.TextMeshProUGUI Hidden(TMPro.TextMeshProUGUI text)
    {
        text.gameObject.SetActive(false);
        return text;
    }
}
