/*
 * Displays one playable card with its icon and cost, shows a tooltip on hover and plays the card
 * on left click. Setup must be called first. It stores the card and its owning character and, when
 * cost validation is on, tints the cost text by whether that character's current energy covers the
 * cost, re-tinting on every energy change. A click checks with the scene's BattleManager that it
 * is the caster's turn, then picks a target and plays the card on it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("Settings")]
    [SerializeField] bool _showCostValidation;

    [Header("Visual Elements")]
    [SerializeField] TextMeshProUGUI _costText;
    [SerializeField] Image _cardArt;

    PlayableCard _cardData;
    Character _caster;

    [Header("Colors")]
    [SerializeField] Color _enoughEnergyColor = Color.green;
    [SerializeField] Color _notEnoughEnergyColor = Color.red;
    [SerializeField] Color _defaultColor = Color.white;

    public void Setup(PlayableCard card, Character caster = null)
    {
        _cardData = card;
        _caster = caster;

        if (_cardArt != null && _cardData.CardIcon != null)
        {
            _cardArt.sprite = _cardData.CardIcon;
        }

        if (_costText != null)
        {
            _costText.text = _cardData.StaminaCost.ToString();
        }

        if (_showCostValidation)
        {
            if (_caster != null)
            {
                // Removing before adding keeps a single subscription when Setup is called again
                // for the same caster.
                _caster.OnEnergyChanged -= UpdateManaColor;
                _caster.OnEnergyChanged += UpdateManaColor;

                // Applies the initial color now instead of waiting for the next energy change.
                UpdateManaColor(_caster, _caster.Stats.CurrentEnergy);
            }
            else
            {
                Debug.LogError($"[CardUI] На карте {_cardData.CardName} включена валидация, но персонаж (caster) не передан!");
            }
        }
        else
        {
            if (_costText != null)
            {
                _costText.color = _defaultColor;
            }
        }
    }

    void UpdateManaColor(Character character, int currentEnergy)
    {
        if (_cardData == null || _costText == null) return;

        // With a cost of 3, 3 current energy is enough (green by default) and 2 is not (red).
        bool hasEnoughMana = character.Stats.HasEnoughEnergy(_cardData.StaminaCost);

        _costText.color = hasEnoughMana ? _enoughEnergyColor : _notEnoughEnergyColor;
    }

    private void OnDestroy()
    {
        if (_caster != null)
        {
            _caster.OnEnergyChanged -= UpdateManaColor;
        }

        // Hides the card tooltip so it does not stay open after the card is destroyed under the
        // pointer.
        if (TooltipManager.Instance != null)
        {
            TooltipManager.Instance.HideCardTooltip();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (TooltipManager.Instance != null && _cardData != null)
        {
            TooltipManager.Instance.ShowCardTooltip(_cardData, transform.position);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (TooltipManager.Instance != null)
        {
            TooltipManager.Instance.HideCardTooltip();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            TryUseCard();
        }
    }

    void TryUseCard()
    {
        // A card set up without a caster can only be viewed and never played.
        if (_cardData == null || _caster == null) return;

        BattleManager battle = FindFirstObjectByType<BattleManager>();
        if (battle == null || battle.CurrentActiveCharacter != _caster)
        {
            Debug.LogWarning("Сейчас не ваш ход! Карту разыграть нельзя.");
            return;
        }

        if (!_cardData.CanPlay(_caster))
        {
            Debug.LogWarning("Недостаточно терпения!");
            return;
        }

        Character target = null;

        // Items always target their own caster, and any other card needs an enemy currently
        // selected through EnemyInteractable.
        if (_cardData is Item)
        {
            target = _caster;
        }
        else if (EnemyInteractable.CurrentSelected != null)
        {
            target = EnemyInteractable.CurrentSelected.CharacterData;
        }

        if (target != null)
        {
            if (TooltipManager.Instance != null)
            {
                TooltipManager.Instance.HideCardTooltip();
            }

            // The card is played on a one-element target array, and then the battle is told which
            // card was used.
            _cardData.Play(_caster, new Character[] { target });
            battle.OnCardUsed(_cardData);

            Debug.Log($"Карта {_cardData.CardName} активирована!");
        }
        else
        {
            Debug.LogWarning("Нужно выбрать врага перед использованием этой карты!");
        }
    }
}
