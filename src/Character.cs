/*
 * Holds one combatant's identity, stats, AI brain, weapon, items and combat deck, and applies
 * changes to its health and energy. Awake resets the stats to their base values and rebuilds the
 * deck from the weapon's granted cards followed by the items, so deck contents set in the
 * Inspector are discarded. Each health or energy change goes through Stats, which clamps the
 * value, and then raises the matching event that the UI listens to. Fatal damage raises OnDeath
 * and destroys the object shortly after.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    [Header("Base Info")]
    [SerializeField] string _characterName = "New Character";
    [SerializeField] [TextArea(3, 5)] string _characterDescription = "Description Character";
    [SerializeField] Sprite _characterIcon;
    [SerializeField] GameObject _characterPrefab;

    [Space]
    [Header("Attributes")]
    [SerializeField] Stats _stats;

    [Header("AI")]
    [SerializeField] Brain _brain;

    [Header("Weapon")]
    [SerializeField] EquippableWeapon _weapon;

    [Header("Items")]
    [SerializeField] List<Item> _items;

    [Header("Deck")]
    [SerializeField] List<PlayableCard> _combatDeck = new List<PlayableCard>();

    public string CharacterName => _characterName;
    public string CharacterDescription => _characterDescription;
    public Sprite CharacterIcon => _characterIcon;
    public Stats Stats => _stats;
    public GameObject CharacterPrefab => _characterPrefab;
    public List<PlayableCard> CombatDeck => _combatDeck;
    public List<Item> Items => _items;
    public Brain Brain => _brain;

    public event Action<Character, int, DamageType> OnDamageTaken;
    public event Action<Character, int> OnHealthChanged;
    public event Action<Character, int> OnEnergyChanged;

    public event Action<Character> OnDeath;
    public event Action OnDeckChanged;

    private void Awake()
    {
        _stats.ResetToBase();
        _combatDeck.Clear();

        if (_weapon != null)
        {
            foreach (PlayableCard weaponCard in _weapon.GrantedCards)
            {
                if (weaponCard != null)
                {
                    _combatDeck.Add(weaponCard);
                }
            }
        }

        // Null entries in either source are skipped, so the deck holds only assigned cards.
        if (_items != null && _items.Count > 0)
        {
            foreach (PlayableCard item in _items)
            {
                if (item != null)
                {
                    _combatDeck.Add(item);
                }
            }
        }
    }

    public void TakeDamage(int damage, DamageType damageType)
    {
        int resistance = 0;

        switch (damageType)
        {
            case DamageType.Physical: resistance = this.Stats.CurrentPhysicResist; break;
            case DamageType.Magic: resistance = this.Stats.CurrentMagicResist; break;
            case DamageType.Pure: resistance = 0; break;
        }

        // Damage after resistance is never below 1. For example, 10 physical damage against
        // resistance 4 deals 6, and against resistance 12 deals 1; Pure damage ignores resistance.
        int finalDamage = Mathf.Max(1, damage - resistance);

        _stats.SubtractCurrentHealth(finalDamage);

        // OnDamageTaken fires before OnHealthChanged, and both fire before OnDeath, so listeners
        // see the final hit before the death.
        OnDamageTaken?.Invoke(this, finalDamage, damageType);
        OnHealthChanged?.Invoke(this, this.Stats.CurrentHealth);

        Debug.Log($"[Character] '{_characterName}' took {finalDamage} {damageType} damage (original: {damage}, mitigated: {finalDamage}). HP: {this.Stats.CurrentHealth}/{this.Stats.Health}");

        if (!this.Stats.IsAlive())
        {
            Die();
        }
    }

    /// <summary>
    /// Healing is capped at base Health by Stats, so healing 25 of 30 by 10 ends at 30; the event
    /// fires even when nothing changed.
    /// </summary>
    public void Heal(int amount)
    {
        this.Stats.AddCurrentHealth(amount);

        OnHealthChanged?.Invoke(this, this.Stats.CurrentHealth);

        Debug.Log($"[Character] {_characterName} healed for {amount}. HP: {this.Stats.CurrentHealth}/{this.Stats.Health}");
    }

    public void RestoreEnergy()
    {
        this.Stats.ResetEnergy();
        OnEnergyChanged?.Invoke(this, this.Stats.CurrentEnergy);
        Debug.Log($"[Character] {_characterName} restored energy. STA: {this.Stats.CurrentEnergy}/{this.Stats.Energy}");
    }

    public void AddEnergy(int amount)
    {
        this.Stats.AddCurrentEnergy(amount);
        OnEnergyChanged?.Invoke(this, this.Stats.CurrentEnergy);
        Debug.Log($"[Character] {_characterName} add {amount} energy. STA: {this.Stats.CurrentEnergy}/{this.Stats.Energy}");
    }

    public void SpendEnergy(int amount)
    {
        this.Stats.SubtractCurrentEnergy(amount);
        OnEnergyChanged?.Invoke(this, this.Stats.CurrentEnergy);
        Debug.Log($"[Character] {_characterName} spent {amount} energy. STA: {this.Stats.CurrentEnergy}/{this.Stats.Energy}");
    }

    private void Die()
    {
        Debug.Log($"[Character] {_characterName} has died!");
        OnDeath?.Invoke(this);
        // Destruction is delayed by 0.1 seconds, so the object stays in the scene briefly after
        // OnDeath.
        Destroy(gameObject, 0.1f);
    }

    public int RollInitiative()
    {
        // Uses base Dexterity, not the current value. Range(1, 21) yields 1 to 20, so Dexterity 3
        // gives 4 to 23.
        int modifier = _stats.Dexterity;
        int roll = UnityEngine.Random.Range(1, 21);
        return modifier + roll;
    }

    public void RemoveCardFromDeck(PlayableCard card)
    {
        if (_combatDeck.Contains(card))
        {
            _combatDeck.Remove(card);
            OnDeckChanged?.Invoke();
        }
    }

    /// <summary>
    /// Removes one occurrence of the item from the inventory and one from the combat deck, and
    /// raises OnDeckChanged even if the item was in neither.
    /// </summary>
    public void RemoveItem(Item item)
    {
        if (_items.Contains(item))
        {
            _items.Remove(item);
            Debug.Log($"[Character] Предмет {item.CardName} удален из инвентаря.");
        }

        if (_combatDeck.Contains(item))
        {
            _combatDeck.Remove(item);
            Debug.Log($"[Character] Карта {item.CardName} удалена из боевой колоды.");
        }

        OnDeckChanged?.Invoke();
    }
}
