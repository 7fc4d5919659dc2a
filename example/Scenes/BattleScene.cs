using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The boss battle: the battle manager (started by the boss intro), the player with a weapon and
/// two items, the hand of card views, the zombie from the spawner, stats panels, tooltip, end-turn
/// button, the shaking camera, the intro and victory dialogue and the end panels.
/// </summary>
public static class BattleScene
{
    public static void Build()
    {
        Parts parts = Compose();
        var spawner = Kit.Add<EnemySpawner>(Kit.Obj("EnemySpawner"), "_enemyPrefabs", new List<GameObject> { parts.Zombie });
        var boss = Kit.Image("Boss", parts.Canvas.transform, Kit.Sprite("evvalix_boss"));
        Kit.Set(parts.Battle,
            "startOnSceneLoad", false,
            // The victory panel comes after the outro dialogue, which its controller shows.
            "useDefaultVictoryFlow", false);

        GameObject intro = Kit.Obj("Battle Intro");
        Kit.Add<Evvalix_BattleIntroDialogueController>(intro,
            "battleManager", parts.Battle,
            "enemySpawner", spawner,
            "dialogueTrigger", Kit.Add<DialogueTrigger>(intro, "nodeName", "BattleIntro"),
            "bossImage", boss,
            "hudObjectsToHide", parts.Hud);

        GameObject outro = Kit.Obj("Battle Victory");
        Kit.Add<Evvalix_BattleVictoryDialogueController>(outro,
            "battleManager", parts.Battle,
            "dialogueTrigger", Kit.Add<DialogueTrigger>(outro, "nodeName", "BattleVictory"),
            "victoryPanel", parts.VictoryPanel,
            "hudObjectsToHide", new List<GameObject>(parts.Hud));
    }

    /// <summary>What the battle scenes share: the battle manager, the player (with any more items), the zombie prefab, the camera, the HUD and the end panels.</summary>
    public sealed class Parts
    {
        public BattleManager Battle;
        public GameObject Canvas, Zombie, VictoryPanel;
        public List<GameObject> Hud;
    }

    public static Parts Compose(params Item[] moreItems)
    {
        // The host fixes the dice, so the battle plays the same however the scene is reached (the sample input counts on it).
        Random.InitState(6);

        var battleObject = Kit.Obj("BattleManager");
        var player = Kit.Obj("Player");
        var canvas = Kit.Ui("Canvas", null, typeof(Canvas));

        // The player: stats, brain, a weapon asset granting a card, two items and any more the scene gives.
        var sword = Kit.Asset<Weapon>("Sword",
            "_cardName", "Sword",
            "_cardDescription", "1d6 + strength physical damage",
            "_cardIcon", Kit.Sprite("card_sword"),
            "_staminaCost", 1,
            "_damageType", DamageType.Physical,
            "_damageDice", new Dice(DiceType.D6),
            "_damageModifier", StatType.Strength);
        var healthPotion = Kit.Asset<HealthItem>("Health Potion",
            "_cardName", "Health Potion",
            "_cardDescription", "Heals 10",
            "_cardIcon", Kit.Sprite("card_health_potion"),
            "_staminaCost", 1,
            "_healAmount", 10);
        var manaPotion = Kit.Asset<ManaItem>("Mana Potion",
            "_cardName", "Mana Potion",
            "_cardDescription", "Restores 2 stamina",
            "_cardIcon", Kit.Sprite("card_mana_potion"),
            "_staminaCost", 0,
            "_staminaRestoreAmount", 2);
        var playerCharacter = Kit.Add<Character>(player,
            "_characterName", "Hero",
            "_stats", new Stats(30, 3, 2, 3, 1, 0),
            "_brain", player.AddComponent<PlayerBrain>(),
            "_weapon", Kit.Asset<EquippableWeapon>("Hero Sword", "_grantedCards", new List<PlayableCard> { sword }),
            "_items", new Item[] { healthPotion, manaPotion }.Concat(moreItems).ToList());

        // The zombie prefab: its stats panel travels with it, so it points at its own character.
        var claws = Kit.Asset<Weapon>("Claws",
            "_cardName", "Claws",
            "_staminaCost", 1,
            "_damageType", DamageType.Physical,
            "_damageDice", new Dice(DiceType.D4),
            "_damageModifier", StatType.Strength);
        var rottenMeat = Kit.Asset<HealthItem>("Rotten Meat", "_cardName", "Rotten Meat", "_staminaCost", 1, "_healAmount", 4);
        GameObject zombie = Engine.Prefab("Zombie", typeof(ZombieBrain), typeof(EnemyInteractable));
        var zombieCharacter = Kit.Add<Character>(zombie,
            "_characterName", "Zombie",
            "_stats", new Stats(18, 2, 1, 0, 1, 0),
            "_brain", zombie.GetComponent<ZombieBrain>(),
            "_weapon", Kit.Asset<EquippableWeapon>("Zombie Claws", "_grantedCards", new List<PlayableCard> { claws }),
            "_items", new List<Item> { rottenMeat });
        StatsPanel("Zombie", zombie.transform, zombieCharacter);

        Kit.Add<CameraShaker>(Kit.Obj("Main Camera", null, typeof(Camera)), "_playerCharacter", playerCharacter);

        // The HUD: turn text, the hand under the battle's CanvasGroup, the end-turn button, the player's panel.
        var info = Kit.Text("Battle Info", canvas.transform);
        GameObject card = Engine.Prefab("Card", typeof(RectTransform));
        Kit.Add<CardUI>(card,
            "_showCostValidation", true,
            "_costText", Kit.Text("Card Cost", card.transform),
            "_cardArt", Kit.Image("Card Art", card.transform));
        var hand = Kit.Ui("Hand", canvas.transform, typeof(CanvasGroup));
        Kit.Add<PlayerHandUI>(hand, "_character", playerCharacter, "_cardPrefab", card.GetComponent<CardUI>(), "_container", hand.transform);
        var playerStats = StatsPanel("Player", canvas.transform, playerCharacter);

        var tooltip = Kit.Ui("Tooltip", canvas.transform);
        Kit.Add<TooltipManager>(Kit.Obj("TooltipManager"),
            "_tooltipPanel", tooltip,
            "_nameText", Kit.Text("Tooltip Name", tooltip.transform),
            "_descriptionText", Kit.Text("Tooltip Description", tooltip.transform),
            "_costText", Kit.Text("Tooltip Cost", tooltip.transform));
        tooltip.SetActive(false);

        var victoryPanel = Kit.Ui("Victory Panel", canvas.transform);
        var loader = victoryPanel.AddComponent<SimpleSceneLoader>();
        Kit.Text("Victory Title", victoryPanel.transform, "Victory!");
        Kit.Button("Continue", victoryPanel.transform, "Continue", () => loader.LoadSceneAsync("Gameplay"));
        victoryPanel.SetActive(false);

        var gameOver = Kit.Ui("Game Over", canvas.transform, typeof(Loss));
        Kit.Text("Game Over Title", gameOver.transform, "Game over. Escape quits.");
        gameOver.SetActive(false);

        var battle = battleObject.AddComponent<BattleManager>();
        var endTurn = Kit.Button("End Turn", canvas.transform, "End Turn", battle.OnClickEndTurn);
        Kit.Set(battle,
            "_battleInfoText", info,
            "_endTurnButton", endTurn,
            "_playerHandGroup", hand.GetComponent<CanvasGroup>(),
            "_victoryPanel", victoryPanel,
            "_gameOverPanel", gameOver);

        return new Parts
        {
            Battle = battle,
            Canvas = canvas,
            Zombie = zombie,
            VictoryPanel = victoryPanel,
            Hud = new List<GameObject> { info.gameObject, hand, endTurn.gameObject, playerStats },
        };
    }

    public static GameObject StatsPanel(string side, Transform parent, Character character)
    {
        GameObject panel = Kit.Ui(side + " Stats", parent);
        Kit.Add<BaseStatsPanelUI>(panel,
            "_character", character,
            "_hpText", Kit.Text(side + " HP", panel.transform),
            "_energyText", Kit.Text(side + " Energy", panel.transform));
        return panel;
    }
}
