/*
 * Composes the Battle scene through Compose, whose optional callback adds objects inside the same
 * composition. BattleManager's turn, card and result events are recorded as strings, then frames,
 * seconds, clicks, hovers and key presses are run to check the battle from outside. Turn order
 * follows the fourth Stats value, initiative, highest first: the hero at 100, a dummy at 50, the
 * zombie at 0 and a last fighter at −100. Later tests wire the stats panel, camera shaker,
 * tutorial and the intro and victory dialogue controllers into the same scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The Battle scene as the example composes it: a hero who moves first, a zombie, the hand, HUD and end panels.</summary>
public class BattleTests : DialogueTest
{
    private BattleManager Battle;
    private Character Player, Zombie;
    private CanvasGroup Hand;
    private TextMeshProUGUI Info;
    private GameObject Canvas, EndTurn, Victory, GameOver, Tooltip;
    private readonly List<string> Events = new List<string>();
    private readonly Weapon Sword = Cards.Weapon("Sword", DiceType.D6);
    private readonly HealthItem Potion = Cards.Potion(10);

    /// <summary>
    /// The fade screen is built and initialised before the scene. `start` goes into
    /// startOnSceneLoad, and `zombie` false leaves the enemy out so a spawner can supply it.
    /// Handlers are attached only after composition, yet the first test still records the hero's
    /// opening turn, so that turn begins later.
    /// </summary>
    private void Compose(Action more = null, bool start = true, bool zombie = true)
    {
        var fade = new GameObject("Fade").AddComponent<FadeScreen>();
        Engine.Set(fade, "_canvasGroup", fade.gameObject.AddComponent<CanvasGroup>());
        fade.Init();
        Engine.Compose("Battle", () =>
        {
            // Stats values read as health, energy, strength, initiative, physical and magic
            // resistance. The hero has 3 energy and 2 strength and acts at 100.
            Player = Cards.Fighter("Hero", new Stats(30, 3, 2, 100, 0, 0), typeof(PlayerBrain), new[] { Sword }, Potion);
            if (zombie)
            {
                Zombie = Cards.Fighter("Zombie", new Stats(20, 2, 1, 0, 0, 0), typeof(ZombieBrain), new[] { Cards.Weapon("Claws", DiceType.D4) }, Cards.Potion(5));
                Zombie.gameObject.AddComponent<EnemyInteractable>();
            }
            Canvas = new GameObject("Canvas");
            Info = Child(Canvas, "Info").AddComponent<TextMeshProUGUI>();
            GameObject card = Engine.Prefab("Card", typeof(RectTransform));
            // Each hand card is a clone of this prefab, found as Card(Clone), Card(Clone)#2 and so
            // on. With cost validation on, its cost text is coloured by whether the owner can pay.
            Cards.Set(card.AddComponent<CardUI>(), "_showCostValidation", true, "_costText", Child(card, "Cost").AddComponent<TextMeshProUGUI>());
            Hand = Child(Canvas, "Hand").AddComponent<CanvasGroup>();
            Cards.Set(Hand.gameObject.AddComponent<PlayerHandUI>(), "_character", Player, "_cardPrefab", card.GetComponent<CardUI>(), "_container", Hand.transform);
            Tooltip = Child(Canvas, "Tooltip");
            Cards.Set(Canvas.AddComponent<TooltipManager>(), "_tooltipPanel", Tooltip, "_nameText", Child(Tooltip, "Name").AddComponent<TextMeshProUGUI>());
            Tooltip.SetActive(false);

            Battle = new GameObject("BattleManager").AddComponent<BattleManager>();
            EndTurn = Child(Canvas, "End Turn");
            EndTurn.AddComponent<Button>().onClick.AddListener(Battle.OnClickEndTurn);
            Victory = Child(Canvas, "Victory");
            GameOver = Child(Canvas, "Game Over");
            Victory.SetActive(false);
            GameOver.SetActive(false);
            Cards.Set(Battle, "startOnSceneLoad", start, "_battleInfoText", Info, "_endTurnButton", EndTurn.GetComponent<Button>(),
                "_playerHandGroup", Hand, "_victoryPanel", Victory, "_gameOverPanel", GameOver, "_delayBeforeShow", 1f);
            more?.Invoke();
        });
        Battle.BattleWon += () => Events.Add("won");
        Battle.BattleLost += () => Events.Add("lost");
        Battle.OnPlayerTurnStart += () => Events.Add("player " + Battle.CurrentActiveCharacter.name);
        Battle.OnEnemyTurnStart += () => Events.Add("enemy " + Battle.CurrentActiveCharacter.name);
        Battle.OnCardPlayed += card => Events.Add("played " + card.name);
    }

    /// <summary>
    /// The card views the hand has built, in deck order.
    /// </summary>
    private CardUI[] Views => Hand.GetComponentsInChildren<CardUI>();

    [Fact]
    public void TurnsGoByInitiativeInRoundsAndABrainlessCharacterPasses()
    {
        // The dummy's 50 initiative puts it between the hero and the zombie. With no brain its
        // turn passes, so the zombie still acts within 4.5 s and hurts the hero.
        Compose(() => Cards.Fighter("Dummy", new Stats(10, 0, 0, 50, 0, 0), null, new PlayableCard[0]));
        Engine.Step();
        Assert.Equal("Ход 1: <color=#5AC8FF>Hero</color>", Info.text);

        Engine.Click("End Turn");
        Engine.RunSeconds(4.5f);

        Assert.Equal(new[] { "player Hero", "enemy Dummy", "enemy Zombie", "player Hero" }, Events);
        Assert.Equal("Ход 2: <color=#5AC8FF>Hero</color>", Info.text);
        Assert.True(Player.Stats.CurrentHealth < 30);
    }

    [Fact]
    public void TurnStaysWithTheActiveCharacterWhenAnEarlierOneDies()
    {
        Character last = null;
        // At −100 initiative this fighter acts after the zombie, so it is the active one when the
        // zombie dies below.
        Compose(() => last = Cards.Fighter("Last", new Stats(10, 0, 0, -100, 0, 0), typeof(ZombieBrain), new PlayableCard[0]));
        Engine.Step();
        Engine.Click("End Turn");
        Engine.RunSeconds(4.5f);
        Assert.Same(last, Battle.CurrentActiveCharacter);

        // Removing a fighter earlier in the order must not move the turn. The last fighter's turn
        // then ends on its own within 2 s, and round 2 opens with the hero.
        Zombie.TakeDamage(99, DamageType.Pure);

        Assert.Same(last, Battle.CurrentActiveCharacter);
        Engine.RunSeconds(2f);
        Assert.Same(Player, Battle.CurrentActiveCharacter);
        Assert.Equal("Ход 2: <color=#5AC8FF>Hero</color>", Info.text);
    }

    [Fact]
    public void ARestartedBattleBeginsAtTheFirstTurnOfRoundOneWithTheHandUsable()
    {
        Character dummy = null;
        // At 200 initiative the dummy acts before the hero, so time is run for its turn to end
        // before the hero's End Turn is clicked.
        Compose(() => dummy = Cards.Fighter("Dummy", new Stats(10, 0, 0, 200, 0, 0), typeof(TempBrain), new PlayableCard[0]));
        Engine.RunSeconds(2.1f);
        Engine.Click("End Turn");
        Engine.RunSeconds(7f);
        Assert.Equal("Ход 2: <color=#5AC8FF>Hero</color>", Info.text);
        Zombie.TakeDamage(99, DamageType.Pure);
        Assert.Equal("won", Events.Last());

        Cards.Fighter("Zombie 2", new Stats(20, 2, 1, 0, 0, 0), typeof(ZombieBrain), new PlayableCard[0]);
        // StartBattle on a finished battle, with a new zombie added, must begin again at round 1.
        // The dummy, shown in red, is active first, and the hand lock set by the win is undone.
        Battle.StartBattle();

        Assert.Same(dummy, Battle.CurrentActiveCharacter);
        Assert.Equal("Ход 1: <color=#FF5A5A>Dummy</color>", Info.text);
        Assert.True(Hand.interactable);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheLastSideStandingWinsWithItsEventAndPanel(bool playerWins)
    {
        Compose();
        Engine.Step();

        (playerWins ? Zombie : Player).TakeDamage(99, DamageType.Pure);

        // Killing the other side ends the battle at once. Its event fires, the info text names the
        // result, and End Turn and the hand are locked before any time runs.
        Assert.Equal(playerWins ? "won" : "lost", Events.Last());
        Assert.Contains(playerWins ? "ПОБЕДА" : "ПОРАЖЕНИЕ", Info.text);
        Assert.False(EndTurn.activeSelf || Hand.blocksRaycasts || Hand.interactable);
        // _delayBeforeShow is 1 s, so no panel is up at 0.9 s and the winner's panel shows by 1.1
        // s.
        Engine.RunSeconds(0.9f);
        Assert.False(Victory.activeSelf || GameOver.activeSelf);
        Engine.RunSeconds(0.2f);
        Assert.Equal((playerWins, !playerWins), (Victory.activeSelf, GameOver.activeSelf));
    }

    [Fact]
    public void EndTurnButtonEndsThePlayersTurnAndTheHandIsDimmedUntilTheNext()
    {
        Compose();
        Engine.Step();
        // On the hero's turn the hand is fully opaque and takes clicks, and End Turn is shown.
        Assert.Equal((1f, true, true), (Hand.alpha, Hand.blocksRaycasts, EndTurn.activeSelf));

        Assert.True(Engine.Click("End Turn"));
        Engine.Step();

        Assert.Same(Zombie, Battle.CurrentActiveCharacter);
        // During the zombie's turn the hand is dimmed to half and blocks no raycasts, so a card
        // click reaches nothing and Engine.Click reports false. All three return with the hero's
        // next turn within 4.5 s.
        Assert.Equal((0.5f, false, false), (Hand.alpha, Hand.blocksRaycasts, EndTurn.activeSelf));
        Assert.False(Engine.Click("Card(Clone)"));
        Engine.RunSeconds(4.5f);
        Assert.Equal((1f, true, true), (Hand.alpha, Hand.blocksRaycasts, EndTurn.activeSelf));
    }

    [Fact]
    public void HandShowsTheDeckAndPlaysWeaponsOnTheSelectedEnemyAndItemsOnTheCaster()
    {
        Compose();
        Engine.Step();
        // One view per deck card, Sword then Potion, each with cost 1 as its first text.
        Assert.Equal(new[] { "1", "1" }, Views.Select(v => v.GetComponentInChildren<TextMeshProUGUI>().text));

        Engine.Hover("Card(Clone)");
        // Hovering a card opens the tooltip with the card's name, and playing the card closes it.
        Assert.Equal((true, "Sword"), (Tooltip.activeSelf, Tooltip.GetComponentInChildren<TextMeshProUGUI>().text));
        Engine.Click("Zombie");
        Engine.Click("Card(Clone)");
        Assert.False(Tooltip.activeSelf);
        // Sword rolls 1d6 plus the hero's 2 strength against a zombie with no physical resistance,
        // so the zombie loses 3 to 8 of its 20 health.
        Assert.InRange(Zombie.Stats.CurrentHealth, 20 - 8, 20 - 3);

        Player.TakeDamage(15, DamageType.Pure);
        Engine.Click("Card(Clone)#2");
        // 15 damage leaves 15 health, and the 10-point potion brings it to 25. The used potion
        // leaves both Items and the combat deck.
        Assert.Equal(25, Player.Stats.CurrentHealth);
        Assert.Equal(new PlayableCard[] { Sword }, Player.CombatDeck);
        Assert.Empty(Player.Items);
        // Skip(1) passes over the opening "player Hero".
        Assert.Equal(new[] { "played Sword", "played Potion" }, Events.Skip(1));

        TextMeshProUGUI cost = Views.Single().GetComponentInChildren<TextMeshProUGUI>();
        // The hero began with 3 energy and spent 1 on each card, so 1 is left and the Sword's cost
        // shows green. Spending that last point turns it red.
        Assert.Equal(Color.green, cost.color);
        Player.SpendEnergy(1);
        Assert.Equal(Color.red, cost.color);
    }

    [Theory]
    [InlineData("turn", "Сейчас не ваш ход!")]
    [InlineData("energy", "Недостаточно терпения!")]
    [InlineData("target", "Нужно выбрать врага")]
    public void CardIsRefusedOffTurnWithoutEnergyOrWithoutASelectedEnemy(string lacking, string warning)
    {
        Compose();
        Engine.Step();
        // The Sword view is taken while the hand is usable. It is clicked directly below because,
        // off-turn, the hand blocks no raycasts and Engine.Click would not reach it.
        CardUI sword = Views[0];
        if (lacking != "target") Engine.Click("Zombie");
        if (lacking == "turn") { Engine.Click("End Turn"); Engine.Step(); }
        // Spending 3 empties the hero's energy, below the Sword's cost of 1.
        if (lacking == "energy") Player.SpendEnergy(3);

        sword.OnPointerClick(new PointerEventData());

        // Each refusal logs its warning, leaves the zombie at full health and records no played
        // event.
        Assert.Contains("[warning] " + warning, Log.ToString());
        Assert.Equal(20, Zombie.Stats.CurrentHealth);
        Assert.DoesNotContain(Events, e => e.StartsWith("played"));
    }

    [Theory]
    [InlineData(5, true, 1)]
    [InlineData(6, false, 2)]
    public void ZombieHealsBelowThirtyPercentThenStrikesUntilOutOfEnergy(int health, bool heals, int strikes)
    {
        Compose();
        Engine.Step();
        Zombie.Stats.SetCurrentHealth(health);
        int hits = 0;
        Player.OnDamageTaken += (_, _, _) => hits++;

        Engine.Click("End Turn");
        Engine.RunSeconds(4.5f);

        Assert.Equal(heals ? health + 5 : health, Zombie.Stats.CurrentHealth);
        Assert.Equal(strikes, hits);
        Assert.Same(Player, Battle.CurrentActiveCharacter);
    }

    [Fact]
    public void DummyPlaysOnlyItsFirstCardOnce()
    {
        Character dummy = null;
        // The dummy has 3 energy and two 1-cost weapons, yet strikes once and keeps 2 energy. By
        // 3.2 s its turn is over and the zombie's has begun.
        Compose(() => dummy = Cards.Fighter("Dummy", new Stats(10, 3, 0, 50, 0, 0), typeof(TempBrain), new[] { Cards.Weapon("Stick", DiceType.D4), Sword }));
        Engine.Step();
        int hits = 0;
        Player.OnDamageTaken += (_, _, _) => hits++;

        Engine.Click("End Turn");
        Engine.RunSeconds(3.2f);

        Assert.Equal((1, 2), (hits, dummy.Stats.CurrentEnergy));
        Assert.Same(Zombie, Battle.CurrentActiveCharacter);
    }

    [Fact]
    public void StatsPanelFollowsHealthAndEnergyAndTheCameraShakesWhenThePlayerIsHurt()
    {
        TextMeshProUGUI health = null, energy = null;
        GameObject camera = null;
        Compose(() =>
        {
            GameObject panel = Child(Canvas, "Hero Stats");
            health = Child(panel, "HP").AddComponent<TextMeshProUGUI>();
            energy = Child(panel, "Energy").AddComponent<TextMeshProUGUI>();
            Cards.Set(panel.AddComponent<BaseStatsPanelUI>(), "_character", Player, "_hpText", health, "_energyText", energy);
            camera = new GameObject("Camera", typeof(Camera));
            Cards.Set(camera.AddComponent<CameraShaker>(), "_playerCharacter", Player);
        }, start: false);
        Engine.Step();
        Assert.Equal(("Здоровье: 30/30", "Терпение: 3/3"), (health.text, energy.text));

        Zombie.TakeDamage(5, DamageType.Pure);
        // Hurting the zombie leaves the camera still. Only the hero's damage shakes it, and 0.3 s
        // later it is back at the origin.
        Assert.Equal(Vector3.zero, camera.transform.localPosition);
        Player.TakeDamage(5, DamageType.Pure);
        Player.SpendEnergy(2);

        // 30 − 5 = 25 health and 3 − 2 = 1 energy, each shown as current over base.
        Assert.Equal(("Здоровье: 25/30", "Терпение: 1/3"), (health.text, energy.text));
        Assert.NotEqual(Vector3.zero, camera.transform.localPosition);
        Engine.RunSeconds(0.3f);
        Assert.Equal(Vector3.zero, camera.transform.localPosition);
    }

    [Fact]
    public void TutorialAdvancesByNextByTheAwaitedActionAndByDelayWhileTheBattleWaitsThenTheHeldTurnStarts()
    {
        TutorialManager tutorial = null;
        GameObject panel = null;
        Compose(() =>
        {
            Engine.Set(Battle, "_tutorialMode", true);
            panel = Child(Canvas, "Tutorial");
            tutorial = new GameObject("Tutorial Manager").AddComponent<TutorialManager>();
            GameObject next = Child(panel, "Next");
            next.AddComponent<Button>().onClick.AddListener(tutorial.OnNextButtonClick);
            Cards.Set(tutorial, "_tutorialPanel", panel, "_tutorialText", Child(panel, "Text").AddComponent<TextMeshProUGUI>(), "_steps", new List<TutorialStep>
            {
                new TutorialStep { message = "Welcome", autoAdvanceDelay = 1f },
                new TutorialStep { message = "End your turn", waitForAction = TutorialAction.EndTurnButton, autoAdvanceDelay = 1f },
                new TutorialStep { message = "The enemy waits", autoAdvanceDelay = 1f },
            });
            panel.SetActive(false);
        });
        TextMeshProUGUI text = panel.GetComponentInChildren<TextMeshProUGUI>(true);
        Engine.RunSeconds(0.6f);
        // Within 0.6 s the tutorial panel opens on its first step.
        Assert.Equal((true, "Welcome"), (panel.activeSelf, text.text));

        Engine.Click("Next");
        Engine.RunSeconds(1.5f);
        // The first Next moved to the second step. That step waits for the End Turn action, so
        // neither 1.5 s nor a second Next moves it.
        Engine.Click("Next");
        Assert.Equal("End your turn", text.text);
        Engine.Click("End Turn");
        // Pressing End Turn completes the awaited action and shows the third step.
        Assert.Equal("The enemy waits", text.text);

        Engine.RunSeconds(0.9f);
        Assert.True(panel.activeSelf);
        // The zombie is already the active character, yet its brain has not acted while the last
        // step is up.
        Assert.Same(Zombie, Battle.CurrentActiveCharacter);
        Assert.DoesNotContain("думает", Log.ToString());
        Engine.RunSeconds(0.2f);
        // After the third step's 1 s delay the tutorial hides its panel and disables itself. The
        // held enemy turn then starts: its event fires and the zombie's brain logs.
        Assert.False(panel.activeSelf || tutorial.enabled);
        Assert.Equal("enemy Zombie", Events.Last());
        Assert.Contains("думает", Log.ToString());

        Battle.ResumeBattle();
        // A later ResumeBattle does not start the held turn a second time.
        Assert.Equal(1, Events.Count(e => e == "enemy Zombie"));
    }

    /// <summary>
    /// Builds the boss intro: a zombie prefab with brain and character, a spawner holding it, a
    /// boss image and the intro controller. The controller is given the battle, the spawner, the
    /// image, the hand and End Turn as HUD to hide, and, when asked, a DialogueTrigger for the
    /// Intro node.
    /// </summary>
    private Image Intro(bool withTrigger)
    {
        GameObject prefab = Engine.Prefab("Zombie", typeof(ZombieBrain), typeof(EnemyInteractable));
        Cards.Set(prefab.AddComponent<Character>(), "_stats", new Stats(20, 2, 1, 0, 0, 0), "_brain", prefab.GetComponent<ZombieBrain>());
        var spawner = new GameObject("Spawner").AddComponent<EnemySpawner>();
        Cards.Set(spawner, "_enemyPrefabs", new List<GameObject> { prefab });
        Image boss = Child(Canvas, "Boss").AddComponent<Image>();
        GameObject intro = new GameObject("Intro");
        DialogueTrigger trigger = withTrigger ? intro.AddComponent<DialogueTrigger>() : null;
        if (withTrigger) Engine.Set(trigger, "nodeName", "Intro");
        Cards.Set(intro.AddComponent<Evvalix_BattleIntroDialogueController>(), "battleManager", Battle, "enemySpawner", spawner,
            "dialogueTrigger", trigger, "bossImage", boss, "hudObjectsToHide", new List<GameObject> { Hand.gameObject, EndTurn });
        return boss;
    }

    [Fact]
    public void BossIntroHidesTheHudAndShowsTheBossThenSpawnsTheEnemiesAndStartsTheBattle()
    {
        // The Intro node shows the boss between its two lines and hides it after the second.
        Boot("title: Intro\n---\nBoss: Kneel.\n<<sc06_show_boss>>\nBoss: Too late.\n<<sc06_hide_boss>>\n===");
        Image boss = null;
        Compose(() => boss = Intro(true), start: false, zombie: false);
        Engine.RunFrames(3);
        Assert.Equal("Boss: Kneel.", LineText.text);
        // While the first line is up, the HUD is hidden and the boss image is off.
        Assert.False(Hand.gameObject.activeSelf || EndTurn.activeSelf || boss.enabled);

        Engine.PressKey(KeyCode.Space);
        Engine.RunSeconds(0.5f);
        Assert.Equal("Boss: Too late.", LineText.text);
        // After advancing, the show command has enabled the boss at full opacity, yet no enemy is
        // spawned and no turn has begun.
        Assert.Equal((true, 1f), (boss.enabled, boss.color.a));
        Assert.Null(Engine.Find("Zombie(Clone)"));
        Assert.Null(Battle.CurrentActiveCharacter);

        Engine.PressKey(KeyCode.Space);
        Engine.RunFrames(3);
        // When the dialogue ends, the boss is hidden, the HUD returns, the prefab is spawned and
        // the battle starts on the hero's turn.
        Assert.False(boss.enabled);
        Assert.True(Hand.gameObject.activeSelf && EndTurn.activeSelf);
        Assert.NotNull(Engine.Find("Zombie(Clone)"));
        Assert.Same(Player, Battle.CurrentActiveCharacter);
    }

    [Fact]
    public void WithoutADialogueTheBattleStartsAtOnce()
    {
        // With no trigger, the controller spawns the enemy and starts the battle during
        // composition, before any frame runs.
        Compose(() => Intro(false), start: false, zombie: false);

        Assert.NotNull(Engine.Find("Zombie(Clone)"));
        Assert.Same(Player, Battle.CurrentActiveCharacter);
        Assert.True(Hand.gameObject.activeSelf);
    }

    [Fact]
    public void AfterTheWinTheVictoryDialogueRunsThenTheVictoryPanelShows()
    {
        Boot("title: Won\n---\nHero: It is over.\n===");
        Compose(() =>
        {
            // Turning the default victory flow off leaves the victory panel to the outro
            // controller. The panel therefore stays hidden past the 1 s delay until the dialogue
            // finishes.
            Engine.Set(Battle, "useDefaultVictoryFlow", false);
            GameObject outro = new GameObject("Outro");
            var trigger = outro.AddComponent<DialogueTrigger>();
            Engine.Set(trigger, "nodeName", "Won");
            Cards.Set(outro.AddComponent<Evvalix_BattleVictoryDialogueController>(), "battleManager", Battle, "dialogueTrigger", trigger,
                "victoryPanel", Victory, "hudObjectsToHide", new List<GameObject> { Hand.gameObject });
        });
        Engine.Step();

        Zombie.TakeDamage(99, DamageType.Pure);
        Engine.RunSeconds(2f);
        // Within 2 s of the win the Won node's line is shown and the hand is hidden.
        Assert.Equal("Hero: It is over.", LineText.text);
        Assert.False(Victory.activeSelf || Hand.gameObject.activeSelf);

        Engine.PressKey(KeyCode.Space);
        Engine.RunFrames(3);
        // Advancing past the last line ends the dialogue, and the controller then shows the
        // victory panel.
        Assert.True(Victory.activeSelf);
    }
}
