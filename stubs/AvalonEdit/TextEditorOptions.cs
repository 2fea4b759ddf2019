// Stand-in for AvalonEdit's TextEditorOptions. ConvertTabsToSpaces and IndentationSize act on the
// Tab key; the HighlightLayer draws the marks for line ends, spaces and tabs.
namespace ICSharpCode.AvalonEdit
{
    public class TextEditorOptions
    {
        public TextEditorOptions()
        {
            IndentationSize = 4;
        }

        public bool ShowEndOfLine { get; set; }
        public bool ShowSpaces { get; set; }
        public bool ShowTabs { get; set; }
        public bool ConvertTabsToSpaces { get; set; }
        public int IndentationSize { get; set; }
    }
}
