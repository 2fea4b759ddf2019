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
            set { EndOffset = StartOffset + value; }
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
        internal DocumentLine(int lineNumber, int offset, int length, int delimiterLength)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
            DelimiterLength = delimiterLength;
        }

        public int LineNumber { get; private set; }
        public int Offset { get; private set; }
        public int Length { get; private set; }
        public int DelimiterLength { get; private set; }

        public int EndOffset
        {
            get { return Offset + Length; }
        }

        public int TotalLength
        {
            get { return Length + DelimiterLength; }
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

        public override string ToString()
        {
            return string.Format("(Line {0} Col {1})", Line, Column);
        }
    }
}
