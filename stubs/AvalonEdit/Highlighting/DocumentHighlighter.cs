// Stand-in for AvalonEdit's DocumentHighlighter, HighlightedLine and HighlightedSection: the
// highlighted pieces of a document line, computed from the text by a highlighting definition.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public class HighlightedSection
    {
        /// <summary>Offset in the document.</summary>
        public int Offset { get; set; }
        public int Length { get; set; }
        public HighlightingColor Color { get; set; }
    }

    public class HighlightedLine
    {
        public HighlightedLine()
        {
            Sections = new List<HighlightedSection>();
        }

        public IList<HighlightedSection> Sections { get; private set; }
    }

    public class DocumentHighlighter
    {
        private readonly TextDocument document;
        private readonly IHighlightingDefinition definition;
        private string highlightedText;
        private List<HighlightedSection> sections;

        public DocumentHighlighter(TextDocument document, IHighlightingDefinition definition)
        {
            this.document = document;
            this.definition = definition;
        }

        /// <summary>The sections on the line, cut to the line's text (its line break left out).</summary>
        public HighlightedLine HighlightLine(DocumentLine line)
        {
            if (ReferenceEquals(highlightedText, document.Text) == false)
            {
                highlightedText = document.Text;
                sections = Highlight(highlightedText);
            }
            HighlightedLine result = new HighlightedLine();
            // the sections are in order and apart: find the first that ends after the line start
            int low = 0, high = sections.Count;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (sections[mid].Offset + sections[mid].Length <= line.Offset)
                    low = mid + 1;
                else
                    high = mid;
            }
            for (int i = low; i < sections.Count && sections[i].Offset < line.EndOffset; i++)
            {
                int start = Math.Max(sections[i].Offset, line.Offset);
                int end = Math.Min(sections[i].Offset + sections[i].Length, line.EndOffset);
                if (end > start)
                    result.Sections.Add(new HighlightedSection { Offset = start, Length = end - start, Color = sections[i].Color });
            }
            return result;
        }

        private List<HighlightedSection> Highlight(string text)
        {
            List<HighlightedSection> result = new List<HighlightedSection>();
            int spanCount = definition.Spans.Count;
            int count = spanCount + definition.Rules.Count;
            Match[] next = new Match[count];
            int position = 0;
            while (position < text.Length)
            {
                int best = -1;
                for (int i = 0; i < count; i++)
                {
                    if (next[i] == null || (next[i].Success && next[i].Index < position))
                    {
                        Regex regex = i < spanCount ? definition.Spans[i].Begin : definition.Rules[i - spanCount].Regex;
                        // Rules and span begins are matched against the whole text here, so a
                        // pattern can run across line breaks; AvalonEdit matches them within one
                        // line at a time, and only spans carry over to later lines.
                        next[i] = regex.Match(text, position);
                    }
                    if (next[i].Success && (best < 0 || next[i].Index < next[best].Index))
                        best = i;
                }
                if (best < 0)
                    break;
                int start = next[best].Index;
                int end = start + next[best].Length;
                HighlightingColor color;
                if (best < spanCount)
                {
                    Match endMatch = definition.Spans[best].End.Match(text, end);
                    end = endMatch.Success ? endMatch.Index + endMatch.Length : text.Length;
                    color = definition.Spans[best].Color;
                }
                else
                {
                    color = definition.Rules[best - spanCount].Color;
                }
                if (end > start)
                    result.Add(new HighlightedSection { Offset = start, Length = end - start, Color = color });
                position = Math.Max(end, start + 1);
            }
            return result;
        }
    }
}
