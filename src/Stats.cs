/*
 * Keeps a character's base stats and a current copy of each that battle changes. Health and energy
 * stay between zero and their base values, while strength, dexterity and the two resistances are
 * floored at zero with no upper cap. ResetToBase copies every base value into its current
 * counterpart, and ResetEnergy does the same for energy alone. Character reads the current values
 * for combat and the base values as maximums.
 */
using UnityEngine;

[System.Serializable]
public class Stats
{
    [Header("Base Stats")]
    [SerializeField] int _health;
    [SerializeField] int _energy;
    [SerializeField] int _strength;
    [SerializeField] int _dexterity;
    [SerializeField] int _physicResist;
    [SerializeField] int _magicResist;

    [Space]
    [Header("Current Stats")]
    [SerializeField] int _currentHealth;
    [SerializeField] int _currentEnergy;
    [SerializeField] int _currentStrength;
    [SerializeField] int _currentDexterity;
    [SerializeField] int _currentPhysicResist;
    [SerializeField] int _currentMagicResist;

    public int Health => _health;
    public int Energy => _energy;
    public int Strength => _strength;
    public int Dexterity => _dexterity;
    public int PhysicResist => _physicResist;
    public int MagicResist => _magicResist;

    public int CurrentHealth => _currentHealth;
    public int CurrentEnergy => _currentEnergy;
    public int CurrentStrength => _currentStrength;
    public int CurrentDexterity => _currentDexterity;
    public int CurrentPhysicResist => _currentPhysicResist;
    public int CurrentMagicResist => _currentMagicResist;

    /// <summary>
    /// Builds stats in code, with every current value starting equal to its base.
    /// </summary>
    public Stats(int hp, int sta, int str, int dex, int pr, int mr)
    {
        _health = hp;
        _energy = sta;
        _strength = str;
        _dexterity = dex;
        _physicResist = pr;
        _magicResist = mr;

        _currentHealth = _health;
        _currentEnergy = _energy;
        _currentStrength = _strength;
        _currentDexterity = _dexterity;
        _currentPhysicResist = _physicResist;
        _currentMagicResist = _magicResist;

    }

    public void ResetToBase()
    {
        _currentHealth = _health;
        _currentEnergy = _energy;
        _currentStrength = _strength;
        _currentDexterity = _dexterity;
        _currentPhysicResist = _physicResist;
        _currentMagicResist = _magicResist;
    }

    /// <summary>
    /// Refills energy to its base maximum without touching other stats.
    /// </summary>
    public void ResetEnergy()
    {
        _currentEnergy = _energy;
    }

    public bool HasEnoughEnergy(int value)
    {
        // A cost equal to the current energy counts as enough.
        return _currentEnergy >= value;
    }

    public bool IsAlive()
    {
        // A character at exactly zero health counts as dead.
        return _currentHealth > 0;
    }

    public void SetCurrentHealth(int value)
    {
        // Clamps to the range 0 through base Health: with base 30, a value of 45 sets 30 and -5
        // sets 0.
        _currentHealth = Mathf.Clamp(value, 0, _health);
    }

    public void SetCurrentEnergy(int value)
    {
        _currentEnergy = Mathf.Clamp(value, 0, _energy);
    }

    public void SetCurrentStrength(int value)
    {
        // Only a lower bound of 0 is applied; there is no maximum.
        _currentStrength = Mathf.Max(0, value);
    }

    public void SetCurrentDexterity(int value)
    {
        _currentDexterity = Mathf.Max(0, value);
    }

    public void SetCurrentPhysicResist(int value)
    {
        _currentPhysicResist = Mathf.Max(0, value);
    }

    public void SetCurrentMagicResist(int value)
    {
        _currentMagicResist = Mathf.Max(0, value);
    }

    public void AddCurrentHealth(int amount)
    {
        // With base 30 and current 25, adding 10 gives 30; a negative amount lowers health but not
        // below 0.
        _currentHealth = Mathf.Clamp(_currentHealth + amount, 0, _health);
    }

    public void AddCurrentEnergy(int amount)
    {
        _currentEnergy = Mathf.Clamp(_currentEnergy + amount, 0, _energy);
    }

    public void AddCurrentStrength(int amount)
    {
        // There is no upper cap, so current strength may exceed its base: base 5 plus 3 gives 8.
        _currentStrength = Mathf.Max(0, _currentStrength + amount);
    }

    public void AddCurrentDexterity(int amount)
    {
        _currentDexterity = Mathf.Max(0, _currentDexterity + amount);
    }

    public void AddCurrentPhysicResist(int amount)
    {
        _currentPhysicResist = Mathf.Max(0, _currentPhysicResist + amount);
    }

    public void AddCurrentMagicResist(int amount)
    {
        _currentMagicResist = Mathf.Max(0, _currentMagicResist + amount);
    }

    public void SubtractCurrentHealth(int amount)
    {
        // Subtracting 40 from 25 health gives 0, never a negative value.
        _currentHealth = Mathf.Clamp(_currentHealth - amount, 0, _health);
    }

    public void SubtractCurrentEnergy(int amount)
    {
        // Energy spending is floored the same way, so spending 5 of 3 leaves 0.
        _currentEnergy = Mathf.Clamp(_currentEnergy - amount, 0, _energy);
    }

    public void SubtractCurrentStrength(int amount)
    {
        _currentStrength = Mathf.Max(0, _currentStrength - amount);
    }

    public void SubtractCurrentDexterity(int amount)
    {
        _currentDexterity = Mathf.Max(0, _currentDexterity - amount);
    }

    public void SubtractCurrentPhysicResist(int amount)
    {
        _currentPhysicResist = Mathf.Max(0, _currentPhysicResist - amount);
    }

    public void SubtractCurrentMagicResist(int amount)
    {
        _currentMagicResist = Mathf.Max(0, _currentMagicResist - amount);
    }

    public override string ToString()
    {
        // Formats each stat as current/base, for example "HP: 25/30".
        return $"HP: {_currentHealth}/{_health}, STA: {_currentEnergy}/{_energy}, " +
               $"STR: {_currentStrength}/{_strength}, DEX: {_currentDexterity}/{_dexterity}, " +
               $"PR: {_currentPhysicResist}/{_physicResist}, MR: {_currentMagicResist}/{_magicResist}";
    }

    /// <summary>
    /// Returns base values, not current ones; an unknown StatType gives 0.
    /// </summary>
    public int GetStat(StatType type)
    {
        switch (type)
        {
            case StatType.Health: return _health;
            case StatType.Energy: return _energy;
            case StatType.Strength: return _strength;
            case StatType.PhysicalResist: return _physicResist;
            case StatType.MagicResist: return _magicResist;
            case StatType.Dexterity: return _dexterity;
            default: return 0;
        }
    }
}
