// Stand-in for AvalonEdit's HighlightedInlineBuilder: turns the text of a line and its highlighted
// ranges into WPF Runs (used to print the text in colour).
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public class HighlightedInlineBuilder
    {
        private readonly string text;
        private readonly HighlightingColor[] colors;

        public HighlightedInlineBuilder(string text)
        {
            this.text = text;
            colors = new HighlightingColor[text.Length];
        }

        /// <summary>Gives the characters from offset (in this text) on the colour; a later call wins.</summary>
        public void SetHighlighting(int offset, int length, HighlightingColor color)
        {
            for (int i = offset; i < offset + length; i++)
                colors[i] = color;
        }

        /// <summary>One Run for each stretch of characters with the same colour.</summary>
        public Run[] CreateRuns()
        {
            List<Run> runs = new List<Run>();
            int start = 0;
            for (int i = 1; i <= text.Length; i++)
            {
                if (i < text.Length && colors[i] == colors[start])
                    continue;
                Run run = new Run(text.Substring(start, i - start));
                HighlightingColor color = colors[start];
                if (color != null)
                {
                    if (color.Foreground.HasValue)
                        run.Foreground = new SolidColorBrush(color.Foreground.Value);
                    if (color.FontWeight.HasValue)
                        run.FontWeight = color.FontWeight.Value;
                }
                runs.Add(run);
                start = i;
            }
            return runs.ToArray();
        }
    }
}
