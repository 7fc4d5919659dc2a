/*
 * Cards builds weapons, items and characters by writing named private fields through Engine.Set.
 * CardTests composes characters inside a Battle scene and checks dice, stat clamping, resistances,
 * how the combat deck is built, death, and what weapons and items do to energy, health, items and
 * deck. Stats values read as health, energy, strength, initiative, physical and magic resistance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Assets and characters as the Battle scene authors them.</summary>
internal static class Cards
{
    /// <summary>
    /// The Unity name and _cardName both get the name. The remaining pairs are applied afterwards,
    /// so they can override it.
    /// </summary>
    public static T Asset<T>(string name, params object[] fields) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        Set(asset, "_cardName", name);
        Set(asset, fields);
        return asset;
    }

    /// <summary>
    /// Arguments alternate field name and value, so ("_healAmount", 10, "_staminaCost", 1) sets two
    /// fields.
    /// </summary>
    public static void Set(object target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
            Engine.Set(target, (string)fields[i], fields[i + 1]);
    }

    /// <summary>
    /// The defaults give a 1-cost physical weapon that adds the strength modifier.
    /// </summary>
    public static Weapon Weapon(string name, DiceType dice, StatType modifier = StatType.Strength, DamageType type = DamageType.Physical, int cost = 1) =>
        Asset<Weapon>(name, "_staminaCost", cost, "_damageDice", new Dice(dice), "_damageModifier", modifier, "_damageType", type);

    /// <summary>
    /// Every potion is named Potion, which is the name shown in card events and tooltips.
    /// </summary>
    public static HealthItem Potion(int heal, int cost = 1) => Asset<HealthItem>("Potion", "_healAmount", heal, "_staminaCost", cost);

    /// <summary>A character with its stats, brain, a weapon granting the weapon cards, and items; woken by the scene it is composed in.</summary>
    public static Character Fighter(string name, Stats stats, Type brain, IEnumerable<PlayableCard> weaponCards, params Item[] items)
    {
        var go = new GameObject(name);
        var character = go.AddComponent<Character>();
        var weapon = ScriptableObject.CreateInstance<EquippableWeapon>();
        Set(weapon, "_grantedCards", weaponCards.ToList());
        Set(character, "_characterName", name, "_stats", stats, "_weapon", weapon, "_items", items.ToList(),
            "_brain", brain == null ? null : go.AddComponent(brain));
        return character;
    }
}

public class CardTests : GameTest
{
    /// <summary>
    /// The character is built inside the scene composition, so it wakes with the scene and has its
    /// deck before being returned.
    /// </summary>
    private static Character Compose(Func<Character> build)
    {
        Character character = null;
        Engine.Compose("Battle", () => character = build());
        return character;
    }

    [Fact]
    public void DiceRollOneToFacesAndShowAsOneDFaces()
    {
        var dice = new Dice(DiceType.D20);
        // 400 rolls make missing a 1 or a 20 very unlikely: 0.95^400 is about 10^-9.
        var rolls = Enumerable.Range(0, 400).Select(_ => dice.Roll()).ToList();
        Assert.Equal(1, rolls.Min());
        Assert.Equal(20, rolls.Max());
        Assert.Equal("1d20", dice.ToString());
    }

    [Fact]
    public void HealthAndEnergyClampToZeroAndBaseAndResetToBase()
    {
        var stats = new Stats(10, 3, 2, 1, 0, 0);
        stats.AddCurrentHealth(5);
        stats.AddCurrentEnergy(5);
        // Adding past the base stops at the base, 10 health and 3 energy.
        Assert.Equal((10, 3), (stats.CurrentHealth, stats.CurrentEnergy));
        stats.SubtractCurrentHealth(15);
        stats.SetCurrentEnergy(-2);
        stats.AddCurrentStrength(4);
        // Health and energy stop at 0, while strength is not capped: 2 + 4 = 6. Zero health means
        // not alive.
        Assert.Equal((0, 0, 6), (stats.CurrentHealth, stats.CurrentEnergy, stats.CurrentStrength));
        Assert.False(stats.IsAlive());

        stats.ResetToBase();
        Assert.Equal((10, 3, 2), (stats.CurrentHealth, stats.CurrentEnergy, stats.CurrentStrength));
    }

    [Theory]
    [InlineData(DamageType.Physical, 10, 6)]
    [InlineData(DamageType.Magic, 10, 8)]
    [InlineData(DamageType.Pure, 10, 10)]
    [InlineData(DamageType.Physical, 3, 1)]
    public void DamageIsLessTheResistanceOfItsTypeAndAtLeastOne(DamageType type, int damage, int dealt)
    {
        // Physical resistance is 4 and magic 2. So 10 physical deals 6, 10 magic deals 8, pure
        // ignores both, and 3 − 4 is raised to 1. OnDamageTaken reports the amount dealt.
        Character target = Compose(() => Cards.Fighter("Target", new Stats(50, 3, 0, 0, 4, 2), null, new PlayableCard[0]));
        int reported = 0;
        target.OnDamageTaken += (_, amount, _) => reported = amount;

        target.TakeDamage(damage, type);

        Assert.Equal(50 - dealt, target.Stats.CurrentHealth);
        Assert.Equal(dealt, reported);
    }

    [Fact]
    public void DeckIsTheWeaponCardsThenTheItemsAndDeathDestroysTheCharacter()
    {
        Weapon sword = Cards.Weapon("Sword", DiceType.D6), axe = Cards.Weapon("Axe", DiceType.D8);
        HealthItem potion = Cards.Potion(5);
        Character hero = Compose(() =>
        {
            Character c = Cards.Fighter("Hero", new Stats(10, 3, 0, 0, 0, 0), null, new PlayableCard[] { sword, null, axe }, potion);
            // This preset deck is replaced, not added to: weapon cards come first with the null
            // skipped, then items, so the potion appears once.
            Engine.Set(c, "_combatDeck", new List<PlayableCard> { potion });
            return c;
        });
        Assert.Equal(new PlayableCard[] { sword, axe, potion }, hero.CombatDeck);

        Character died = null;
        hero.OnDeath += c => died = c;
        // 20 pure damage takes the 10 health to 0, OnDeath fires with the hero, and the object is
        // gone within 0.2 s. The == null check uses Unity's test for destroyed objects.
        hero.TakeDamage(20, DamageType.Pure);
        Assert.Same(hero, died);
        Engine.RunSeconds(0.2f);
        Assert.True(hero == null);
    }

    [Fact]
    public void WeaponDealsItsDicePlusTheCastersModifierAsItsTypeAndSpendsEnergy()
    {
        Weapon bolt = Cards.Weapon("Bolt", DiceType.D4, StatType.Strength, DamageType.Magic, cost: 2);
        Character caster = null, target = null;
        Engine.Compose("Battle", () =>
        {
            caster = Cards.Fighter("Caster", new Stats(10, 3, 10, 0, 0, 0), null, new[] { bolt });
            // The target's 100 physical resistance plays no part, since Bolt deals magic damage.
            target = Cards.Fighter("Target", new Stats(50, 3, 0, 0, 100, 3), null, new PlayableCard[0]);
        });

        bolt.Play(caster, new[] { target });

        // 1..4 + 10 strength - 3 magic resistance.
        Assert.InRange(50 - target.Stats.CurrentHealth, 8, 11);
        // 3 energy minus Bolt's cost of 2.
        Assert.Equal(1, caster.Stats.CurrentEnergy);
    }

    [Fact]
    public void ItemsActOnTheCasterAndLeaveItsItemsAndDeck()
    {
        var mana = Cards.Asset<ManaItem>("Mana", "_staminaRestoreAmount", 2);
        var custom = Cards.Asset<CustomItem>("Elixir", "_staminaCost", 1, "_canHeal", true, "_healAmount", 4, "_canRestoreStamina", true, "_staminaRestoreAmount", 1);
        var effect = Cards.Asset<EffectItem>("Charm", "_staminaCost", 1);
        Character hero = Compose(() => Cards.Fighter("Hero", new Stats(20, 4, 0, 0, 0, 0), null, new PlayableCard[0], mana, custom, effect));
        int deckChanges = 0, shownEnergy = -1;
        hero.OnDeckChanged += () => deckChanges++;
        hero.OnEnergyChanged += (_, energy) => shownEnergy = energy;
        hero.TakeDamage(10, DamageType.Pure);
        // The items are played from 10 of 20 health and 0 energy.
        hero.SpendEnergy(4);

        mana.Play(hero, new Character[0]);
        Assert.Equal(2, hero.Stats.CurrentEnergy);
        custom.Play(hero, new Character[0]);
        // Elixir costs 1, heals 4 and restores 1: 10 + 4 = 14 health, and energy 2 − 1 + 1 = 2.
        Assert.Equal((14, 2), (hero.Stats.CurrentHealth, hero.Stats.CurrentEnergy));
        effect.Play(hero, new Character[0]);
        // Charm only costs 1, leaving 1, and OnEnergyChanged reported that 1.
        Assert.Equal((1, 1), (hero.Stats.CurrentEnergy, shownEnergy));

        Assert.Empty(hero.Items);
        Assert.Empty(hero.CombatDeck);
        // Each played item leaves Items and the deck, with one deck change per item.
        Assert.Equal(3, deckChanges);
    }
}
