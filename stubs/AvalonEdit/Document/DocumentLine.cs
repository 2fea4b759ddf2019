// Stand-in for AvalonEdit's segments and lines: ISegment, TextSegment, DocumentLine and TextLocation.
namespace ICSharpCode.AvalonEdit.Document
{
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    /// <summary>
    /// A range of the text from StartOffset up to (not including) EndOffset.
    /// </summary>
    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }
        public int EndOffset { get; set; }

        public int Length
        {
            get { return EndOffset - StartOffset; }
        }

        int ISegment.Offset
        {
            get { return StartOffset; }
        }
    }

    /// <summary>
    /// One line of a document as it was when the lines were last split: the segment is the
    /// line's text without its line break.
    /// </summary>
    public class DocumentLine : ISegment
    {
        internal DocumentLine(int lineNumber, int offset, int length)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
        }

        public int LineNumber { get; private set; }
        public int Offset { get; private set; }
        public int Length { get; private set; }

        public int EndOffset
        {
            get { return Offset + Length; }
        }
    }

    /// <summary>
    /// A line and column, both counted from 1.
    /// </summary>
    public struct TextLocation
    {
        public TextLocation(int line, int column) : this()
        {
            Line = line;
            Column = column;
        }

        public int Line { get; private set; }
        public int Column { get; private set; }
    }
}
