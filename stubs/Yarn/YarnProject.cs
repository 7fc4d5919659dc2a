// Stand-in for Yarn Spinner for Unity, written for this project's headless build.
// A YarnProject holds the nodes read from .yarn text, in this plain subset:
//   title: Name        (header lines, up to ---)
//   ---
//   Speaker: Text with [marker]text[/marker] #tag1 #tag2
//   <<command arg1 arg2>>
//   ===
// Blank lines and // comments are skipped.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Yarn.Unity
{
    public class YarnProject : ScriptableObject
    {
        private readonly Dictionary<string, YarnNode> nodes = new Dictionary<string, YarnNode>(StringComparer.Ordinal);

        /// <summary>Makes a project from the text of one or more .yarn files.</summary>
        public static YarnProject FromSource(params string[] yarnSources)
        {
            var project = CreateInstance<YarnProject>();
            project.name = "YarnProject";
            foreach (var source in yarnSources ?? Array.Empty<string>())
            {
                project.AddSource(source);
            }

            return project;
        }

        internal YarnNode GetNode(string nodeName) => nodeName != null && nodes.TryGetValue(nodeName, out var node) ? node : null;

        /// <summary>Adds the nodes of one .yarn text. A node whose title is taken is dropped with an error.</summary>
        private void AddSource(string yarnText)
        {
            var lines = (yarnText ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            int i = 0;
            while (i < lines.Length)
            {
                // Header: up to ---
                string title = null;
                bool sawHeader = false;
                for (; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();
                    if (line.Length == 0 || line.StartsWith("//", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    sawHeader = true;
                    if (line == "---")
                    {
                        i++;
                        break;
                    }

                    int colon = line.IndexOf(':');
                    if (colon > 0 && line.Substring(0, colon).Trim() == "title")
                    {
                        title = line.Substring(colon + 1).Trim();
                    }
                }

                if (!sawHeader)
                {
                    break;
                }

                // Body: up to ===
                var node = new YarnNode(title);
                for (; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();
                    if (line == "===")
                    {
                        i++;
                        break;
                    }

                    if (line.Length == 0 || line.StartsWith("//", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    node.Statements.Add(ParseStatement(line));
                }

                if (string.IsNullOrEmpty(title))
                {
                    Debug.LogError("[YarnProject] A node has no title: it is skipped.");
                }
                else if (nodes.ContainsKey(title))
                {
                    // A duplicate node title is a compile error in Yarn Spinner; this stub keeps
                    // the first node and reads on.
                    Debug.LogError($"[YarnProject] Duplicate node '{title}': the later one is skipped.");
                }
                else
                {
                    nodes.Add(title, node);
                }
            }
        }

        private static YarnStatement ParseStatement(string line)
        {
            // A line starting with -> is kept as an ordinary text line, unlike Yarn Spinner, which
            // presents it as an option.
            if (line.StartsWith("<<", StringComparison.Ordinal) && line.EndsWith(">>", StringComparison.Ordinal) && line.Length >= 4)
            {
                var words = line.Substring(2, line.Length - 4).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                return new YarnStatement
                {
                    IsCommand = true,
                    CommandName = words.Length > 0 ? words[0] : string.Empty,
                    Arguments = words.Skip(1).ToArray(),
                };
            }

            // Trailing #tags: cut whole words starting with '#' from the end.
            var tags = new List<string>();
            string text = line;
            while (true)
            {
                string trimmed = text.TrimEnd();
                int space = trimmed.LastIndexOfAny(new[] { ' ', '\t' });
                string lastWord = trimmed.Substring(space + 1);
                if (space < 0 || !lastWord.StartsWith("#", StringComparison.Ordinal) || lastWord.Length < 2)
                {
                    break;
                }

                tags.Insert(0, lastWord.Substring(1));
                text = trimmed.Substring(0, space);
            }

            return new YarnStatement { Text = text.TrimEnd(), Tags = tags.ToArray() };
        }
    }

    internal sealed class YarnNode
    {
        public YarnNode(string title) { Title = title; }

        public string Title { get; }
        public List<YarnStatement> Statements { get; } = new List<YarnStatement>();
    }

    internal sealed class YarnStatement
    {
        public bool IsCommand;
        public string CommandName;
        public string[] Arguments;
        public string Text;
        public string[] Tags;
    }
}
