using System.IO;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// A reader over a string whose position can be read and set, so that a lexer can save and
    /// restore its place.
    /// </summary>
    internal class InputReader : TextReader
    {
        public InputReader()
            : this(string.Empty)
        {
        }

        public InputReader(string text)
        {
            Load(text);
        }

        /// <summary>Gets or sets the index of the next character.</summary>
        public int Position { get; set; }

        /// <summary>Gets the whole text.</summary>
        public string Text { get; private set; }

        /// <summary>Reads <paramref name="text"/> from its start.</summary>
        public void Load(string text)
        {
            Text = text ?? string.Empty;
            Position = 0;
        }

        public override int Peek()
        {
            return Position < Text.Length ? Text[Position] : -1;
        }

        public override int Read()
        {
            return Position < Text.Length ? Text[Position++] : -1;
        }
    }
}
