/*
 * Shows a character's current and maximum health and energy as text, and refreshes them on the
 * character's change events. Start subscribes and draws once, and OnDestroy unsubscribes so the
 * destroyed panel is no longer called.
 */
using UnityEngine;
using TMPro;

public class BaseStatsPanelUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] Character _character;

    [Header("UI Elements")]
    [SerializeField] TextMeshProUGUI _hpText;
    [SerializeField] TextMeshProUGUI _energyText;

    void Start()
    {
        if (_character != null)
        {
            _character.OnHealthChanged += UpdateHealthUI;
            _character.OnEnergyChanged += UpdateEnergyUI;

            ShowStats();
        }
    }

    /// <summary>
    /// Requires _character to be assigned, because it is not null-checked here.
    /// </summary>
    public void ShowStats()
    {
        UpdateHealthUI(_character, _character.Stats.CurrentHealth);
        UpdateEnergyUI(_character, _character.Stats.CurrentEnergy);
    }

    void UpdateHealthUI(Character character, int currentHealth)
    {
        // The maximum is read from the character passed by the event, so 25 of 30 health shows as
        // 25/30.
        _hpText.text = $"Здоровье: {currentHealth}/{character.Stats.Health}";
    }

    void UpdateEnergyUI(Character character, int currentEnergy)
    {
        _energyText.text = $"Терпение: {currentEnergy}/{character.Stats.Energy}";
    }

    void OnDestroy()
    {
        if (_character != null)
        {
            _character.OnHealthChanged -= UpdateHealthUI;
            _character.OnEnergyChanged -= UpdateEnergyUI;
        }
    }
}
