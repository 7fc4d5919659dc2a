using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tutorial battle: the Battle scene's parts in tutorial mode, started on load, with the
/// default victory and defeat panels; the player has one more item (heals and restores stamina),
/// the zombie and a training dummy stand against them, and the tutorial's steps advance by Next,
/// a played card, the End Turn button and a delay.
/// </summary>
public static class TutorialScene
{
    public static void Build()
    {
        var elixir = Kit.Asset<CustomItem>("Elixir",
            "_cardName", "Elixir",
            "_cardDescription", "Heals 5 and restores 1 stamina",
            "_cardIcon", Kit.Sprite("card_elixir"),
            "_staminaCost", 0,
            "_canHeal", true,
            "_healAmount", 5,
            "_canRestoreStamina", true,
            "_staminaRestoreAmount", 1);
        BattleScene.Parts parts = BattleScene.Compose(elixir);
        Kit.Set(parts.Battle, "startOnSceneLoad", true, "_tutorialMode", true);
        // The zombie stands in the scene from the start, as the battle starts on load.
        Object.Instantiate(parts.Zombie);

        var stick = Kit.Asset<Weapon>("Stick",
            "_cardName", "Stick",
            "_staminaCost", 1,
            "_damageType", DamageType.Physical,
            "_damageDice", new Dice(DiceType.D4),
            "_damageModifier", StatType.Strength);
        var dummy = Kit.Obj("Training Dummy", null, typeof(TempBrain), typeof(EnemyInteractable));
        var dummyCharacter = Kit.Add<Character>(dummy,
            "_characterName", "Training Dummy",
            "_stats", new Stats(10, 1, 0, 0, 0, 0),
            "_brain", dummy.GetComponent<TempBrain>(),
            "_weapon", Kit.Asset<EquippableWeapon>("Dummy Stick", "_grantedCards", new List<PlayableCard> { stick }));
        BattleScene.StatsPanel("Dummy", dummy.transform, dummyCharacter);

        var panel = Kit.Ui("Tutorial Panel", parts.Canvas.transform);
        var tutorial = Kit.Obj("TutorialManager").AddComponent<TutorialManager>();
        Kit.Button("Next", panel.transform, "Next", tutorial.OnNextButtonClick);
        Kit.Set(tutorial,
            "_battleManager", parts.Battle,
            "_tutorialPanel", panel,
            "_tutorialText", Kit.Text("Tutorial Text", panel.transform),
            "_steps", new List<TutorialStep>
            {
                new TutorialStep { message = "Welcome to the training ground. Press Next." },
                new TutorialStep { message = "Select the zombie and play a card.", waitForAction = TutorialAction.CardPlayed },
                new TutorialStep { message = "Items act on you. When you are done, press End Turn.", waitForAction = TutorialAction.EndTurnButton },
                new TutorialStep { message = "The enemies wait until this closes.", autoAdvanceDelay = 2f },
            });
        panel.SetActive(false);
    }
}
