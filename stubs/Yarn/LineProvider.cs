// Stand-in for Yarn Spinner for Unity, written for this project's headless build.
// Line provider and markup: turns a parsed line into a LocalizedLine, handing [name]...[/name]
// markers to the ReplacementMarkupHandler registered under that name.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Yarn.Markup;

namespace Yarn.Markup
{
    /// <summary>A marker found in a line: its name and where its text sits in the result.</summary>
    public struct MarkupAttribute
    {
        public MarkupAttribute(int position, int length, string name)
        {
            Position = position;
            Length = length;
            Name = name;
        }

        public int Position { get; }
        public int Length { get; }
        public string Name { get; }
    }
}

namespace Yarn.Unity
{
    public struct ReplacementMarkerResult
    {
        public ReplacementMarkerResult(int invisibleCharacters) { }
    }

    /// <summary>Rewrites the text of a marker; registered on a LineProviderBehaviour by name.</summary>
    public abstract class ReplacementMarkupHandler : MonoBehaviour
    {
        public abstract ReplacementMarkerResult ProcessReplacementMarker(
            MarkupAttribute marker,
            StringBuilder childBuilder,
            List<MarkupAttribute> childAttributes,
            string localeCode);
    }

    public class LineProviderBehaviour : MonoBehaviour
    {
        [SerializeField]
        private string localeCode = "en";

        private readonly Dictionary<string, ReplacementMarkupHandler> markerProcessors = new Dictionary<string, ReplacementMarkupHandler>(StringComparer.Ordinal);

        /// <summary>Registering a name again replaces its processor.</summary>
        public void RegisterMarkerProcessor(string attributeName, ReplacementMarkupHandler markerProcessor)
        {
            if (string.IsNullOrEmpty(attributeName) || markerProcessor == null)
            {
                Debug.LogError("[LineProviderBehaviour] A marker processor needs a name and a handler.", this);
                return;
            }

            markerProcessors[attributeName] = markerProcessor;
        }

        public void DeregisterMarkerProcessor(string attributeName)
        {
            if (attributeName != null)
            {
                markerProcessors.Remove(attributeName);
            }
        }

        /// <summary>
        /// Builds the line the presenters get. <paramref name="rawText"/> is the source line
        /// without its tags: an optional "Speaker:" prefix, then text with markers.
        /// </summary>
        public virtual LocalizedLine GetLocalizedLine(string rawText, string[] metadata)
        {
            rawText ??= string.Empty;
            string characterName = null;
            string body = rawText;

            // A speaker is whatever precedes the first ':' as long as no marker starts before it.
            int colon = rawText.IndexOf(':');
            int bracket = rawText.IndexOf('[');
            if (colon > 0 && (bracket < 0 || colon < bracket))
            {
                string name = rawText.Substring(0, colon).Trim();
                if (name.Length > 0)
                {
                    characterName = name;
                    body = rawText.Substring(colon + 1).TrimStart();
                }
            }

            int index = 0;
            string text = ProcessMarkup(body, ref index, null, null);

            return new LocalizedLine
            {
                Text = characterName != null ? characterName + ": " + text : text,
                Metadata = metadata ?? Array.Empty<string>(),
            };
        }

        // Reads text from index until [/closingName] (or the end), replacing nested markers; the
        // markers found are added to attributes, which an enclosing marker's processor is handed.
        private string ProcessMarkup(string source, ref int index, string closingName, List<MarkupAttribute> attributes)
        {
            var builder = new StringBuilder();
            while (index < source.Length)
            {
                char c = source[index];
                int close = c == '[' ? source.IndexOf(']', index) : -1;
                if (close < 0)
                {
                    builder.Append(c);
                    index++;
                    continue;
                }

                string inside = source.Substring(index + 1, close - index - 1).Trim();
                if (inside.StartsWith("/", StringComparison.Ordinal))
                {
                    index = close + 1;
                    string name = inside.Substring(1).Trim();
                    if (closingName != null && (name.Length == 0 || name == closingName))
                    {
                        return builder.ToString();
                    }

                    // A stray closing marker is dropped.
                    continue;
                }

                string markerName = ReadName(inside);
                if (markerName == null)
                {
                    builder.Append(c);
                    index++;
                    continue;
                }

                index = close + 1;
                int start = builder.Length;
                var childAttributes = new List<MarkupAttribute>();
                string inner = ProcessMarkup(source, ref index, markerName, childAttributes);
                builder.Append(ApplyMarker(markerName, start, inner, childAttributes));
                attributes?.Add(new MarkupAttribute(start, builder.Length - start, markerName));
                foreach (var child in childAttributes)
                {
                    attributes?.Add(new MarkupAttribute(child.Position + start, child.Length, child.Name));
                }
            }

            return builder.ToString();
        }

        private string ApplyMarker(string markerName, int position, string inner, List<MarkupAttribute> childAttributes)
        {
            if (!markerProcessors.TryGetValue(markerName, out var processor) || processor == null)
            {
                return inner;
            }

            var childBuilder = new StringBuilder(inner);
            try
            {
                processor.ProcessReplacementMarker(new MarkupAttribute(position, inner.Length, markerName), childBuilder, childAttributes, localeCode);
                return childBuilder.ToString();
            }
            catch (Exception exception)
            {
                Debug.LogError($"[LineProviderBehaviour] Marker processor for [{markerName}] failed: {exception}", this);
                return inner;
            }
        }

        // The marker's name is its first word: letters, digits, '_' or '-'.
        private static string ReadName(string inside)
        {
            int end = 0;
            while (end < inside.Length && (char.IsLetterOrDigit(inside[end]) || inside[end] == '_' || inside[end] == '-'))
            {
                end++;
            }

            if (end == 0 || (end < inside.Length && !char.IsWhiteSpace(inside[end]) && inside[end] != '='))
            {
                return null;
            }

            return inside.Substring(0, end);
        }
    }
}
