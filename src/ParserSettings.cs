using System.Globalization;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// The characters and number format that the parser reads a command line with.
    /// </summary>
    public class ParserSettings
    {
        /// <summary>Gets or sets the characters that join a value to its option, as in "/file:name" or "--count=3".</summary>
        public char[] AssignmentCharacters { get; set; } = { ':', '=' };

        /// <summary>Gets or sets the characters that, inside quotes, make the next quote or escape character literal.</summary>
        public char[] EscapeCharacters { get; set; } = { '\\' };

        /// <summary>Gets a value indicating whether a parse is running with these settings.</summary>
        public bool IsParsing { get; internal set; }

        /// <summary>Gets or sets the format of numerical values; the invariant culture's by default.</summary>
        public NumberFormatInfo NumberFormatInfo { get; set; } = CultureInfo.InvariantCulture.NumberFormat;

        /// <summary>Gets or sets the characters that quote a value holding blanks.</summary>
        public char[] Quotations { get; set; } = { '"', '\'' };
    }
}
