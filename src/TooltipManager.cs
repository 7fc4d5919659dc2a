/*
 * A scene singleton reached through Instance: the last one to Awake takes the slot, and it clears
 * the slot on destroy only if it still holds it. ShowCardTooltip activates the panel, fills the
 * assigned text fields from the card and moves the panel to the given position. HideCardTooltip
 * deactivates the panel.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Scene singleton that shows a card's name, description and cost in a tooltip panel.
/// </summary>
public class TooltipManager : MonoBehaviour
{
    public static TooltipManager Instance { get; private set; }

    [Header("UI Elements")]
    [SerializeField] private GameObject _tooltipPanel;
    [SerializeField] private TextMeshProUGUI _nameText;
    [SerializeField] private TextMeshProUGUI _descriptionText;
    [SerializeField] private TextMeshProUGUI _costText;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public void ShowCardTooltip(PlayableCard card, Vector3 position)
    {
        // With no panel or no card nothing changes, so a tooltip already shown stays as it was.
        if (_tooltipPanel == null || card == null)
            return;

        _tooltipPanel.SetActive(true);

        if (_nameText != null)
            _nameText.text = card.CardName;

        if (_descriptionText != null)
            _descriptionText.text = card.CardDescription;

        if (_costText != null)
            _costText.text = card.StaminaCost.ToString();

        _tooltipPanel.transform.position = position;
    }

    public void HideCardTooltip()
    {
        if (_tooltipPanel != null)
            _tooltipPanel.SetActive(false);
    }
}
