/*
 * Adds an "upper" markup handler that wraps the marked text in uppercase tags. In Start it
 * registers with the line provider of the nearest DialogueRunner, and on destroy it deregisters if
 * registration succeeded.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Yarn.Markup;
using Yarn.Unity;

/// <summary>
/// Обрабатывает маркер <c>[upper]...[/upper]</c> в линии,
/// оборачивая его содержимое тегом uppercase для вывода в верхнем регистре.
/// </summary>
public sealed class UppercaseMarkerProcessor : ReplacementMarkupHandler
{
    private const string MarkerName = "upper";
    private const string OpeningTag = "<uppercase>";
    private const string ClosingTag = "</uppercase>";

    private LineProviderBehaviour registeredLineProvider;

    /// <summary>
    /// Оборачивает содержимое маркера открывающим и закрывающим тегами uppercase.
    /// </summary>
    public override ReplacementMarkerResult ProcessReplacementMarker(
        MarkupAttribute marker,
        StringBuilder childBuilder,
        List<MarkupAttribute> childAttributes,
        string localeCode)
    {
        // Example: child text "hi" (2 chars) becomes "<uppercase>hi</uppercase>" (25 chars), so
        // the result is given 23, the number of characters this call added.
        var originalLength = childBuilder.Length;

        childBuilder.Insert(0, OpeningTag);
        childBuilder.Append(ClosingTag);

        return new ReplacementMarkerResult(childBuilder.Length - originalLength);
    }

    private void Start()
    {
        var runner = DialogueRunner.FindRunner(this);
        if (runner == null)
        {
            Debug.LogWarning("[UppercaseMarkerProcessor] Не удалось найти DialogueRunner для регистрации тега [upper].", this);
            return;
        }

        // Only a LineProviderBehaviour accepts marker processors; other providers leave this null
        // and the tag unregistered.
        registeredLineProvider = runner.LineProvider as LineProviderBehaviour;
        if (registeredLineProvider == null)
        {
            Debug.LogWarning("[UppercaseMarkerProcessor] У DialogueRunner отсутствует подходящий LineProviderBehaviour.", this);
            return;
        }

        registeredLineProvider.RegisterMarkerProcessor(MarkerName, this);
    }

    private void OnDestroy()
    {
        // Null when Start failed or never ran, in which case there is nothing to deregister.
        registeredLineProvider?.DeregisterMarkerProcessor(MarkerName);
    }
}
