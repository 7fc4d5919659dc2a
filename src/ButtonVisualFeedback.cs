using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows a button's label as "> label <" while the pointer is over it and restores it when the
/// pointer leaves.
/// </summary>
public class ButtonVisualFeedback : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private const string HoverPrefix = "> ";
    private const string HoverSuffix = " <";

    [SerializeField] private TextMeshProUGUI _label;

    private string _originalText;
    private bool _isHovered;

    private void Awake()
    {
        if (_label == null)
        {
            _label = GetComponentInChildren<TextMeshProUGUI>();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_label == null || _isHovered)
            return;

        // The baseline is taken on enter, so text changed while not hovered is never lost.
        _originalText = StripHoverForm(_label.text);
        _isHovered = true;
        _label.text = HoverPrefix + _originalText + HoverSuffix;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (_label == null || !_isHovered)
            return;

        _isHovered = false;
        _label.text = _originalText;
    }

    /// <summary>
    /// Takes the label's current text as the new baseline; while hovered the hover form of the new
    /// text stays shown.
    /// </summary>
    public void RefreshOriginalText()
    {
        if (_label == null)
            return;

        _originalText = StripHoverForm(_label.text);

        if (_isHovered)
        {
            _label.text = HoverPrefix + _originalText + HoverSuffix;
        }
    }

    private string StripHoverForm(string text)
    {
        if (text == null)
            return string.Empty;

        // Only the text shown while hovered carries the hover form; e.g. "> <u>English</u> <"
        // gives "<u>English</u>".
        if (_isHovered && text.StartsWith(HoverPrefix) && text.EndsWith(HoverSuffix)
            && text.Length >= HoverPrefix.Length + HoverSuffix.Length)
        {
            return text.Substring(HoverPrefix.Length, text.Length - HoverPrefix.Length - HoverSuffix.Length);
        }

        return text;
    }
}
