// Stand-in for AvalonEdit's highlighting definitions: IHighlightingDefinition, HighlightingColor,
// and a definition made of named colours with keyword, regular-expression and span rules, which the
// program builds in code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        /// <summary>Rules matched inside a line.</summary>
        IList<HighlightingRule> Rules { get; }

        /// <summary>Spans from a begin match to an end match, which may cross lines.</summary>
        IList<HighlightingSpan> Spans { get; }
    }

    /// <summary>How a highlighted piece of text looks; a null value leaves the text's own.</summary>
    public class HighlightingColor
    {
        public string Name { get; set; }
        public Color? Foreground { get; set; }
        public FontWeight? FontWeight { get; set; }
    }

    public class HighlightingRule
    {
        public Regex Regex { get; set; }
        public HighlightingColor Color { get; set; }
    }

    public class HighlightingSpan
    {
        public Regex Begin { get; set; }
        public Regex End { get; set; }
        public HighlightingColor Color { get; set; }
    }

    /// <summary>
    /// A definition built in code. From the start of the text, the earliest match among the spans
    /// and the rules is highlighted (at the same place spans come first, then the rules in the order
    /// they were added), and matching goes on after it.
    /// </summary>
    public class HighlightingDefinition : IHighlightingDefinition
    {
        public HighlightingDefinition()
        {
            Rules = new List<HighlightingRule>();
            Spans = new List<HighlightingSpan>();
        }

        public IList<HighlightingRule> Rules { get; private set; }
        public IList<HighlightingSpan> Spans { get; private set; }

        private static Regex Create(string pattern)
        {
            return new Regex(pattern, RegexOptions.CultureInvariant);
        }

        public void AddRule(string pattern, HighlightingColor color)
        {
            Rules.Add(new HighlightingRule { Regex = Create(pattern), Color = color });
        }

        /// <summary>One rule for whole words out of words; nothing when the list is empty.</summary>
        public void AddKeywords(IEnumerable<string> words, HighlightingColor color)
        {
            string[] list = words.Where(w => string.IsNullOrEmpty(w) == false).Distinct()
                .OrderByDescending(w => w.Length).Select(Regex.Escape).ToArray();
            if (list.Length > 0)
                AddRule(@"\b(?:" + string.Join("|", list) + @")\b", color);
        }

        public void AddSpan(string beginPattern, string endPattern, HighlightingColor color)
        {
            Spans.Add(new HighlightingSpan { Begin = Create(beginPattern), End = Create(endPattern), Color = color });
        }
    }
}
