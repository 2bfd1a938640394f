using System.Collections.Generic;
using System.Globalization;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// The errors that one parse reported.
    /// </summary>
    internal class Errors
    {
        /// <param name="parser">The parser that reports.</param>
        /// <param name="lexerStack">The lexers of the parse; the messages need neither.</param>
        public Errors(CommandLineParser parser, LexerStack lexerStack)
        {
        }

        public List<ErrorInfo> Items { get; } = new List<ErrorInfo>();

        public void ReportError(ParseErrorCodes code, string format, params object[] args)
        {
            ReportOptionError(code, null, format, args);
        }

        /// <summary>
        /// Keeps an error of the option typed as <paramref name="optionText"/>, null for none. A
        /// message without arguments is kept as it is, so that braces in it need no escape.
        /// </summary>
        public void ReportOptionError(ParseErrorCodes code, string optionText, string format, params object[] args)
        {
            var message = args.Length == 0 ? format : string.Format(CultureInfo.CurrentUICulture, format, args);
            Items.Add(new ErrorInfo(code, optionText, message));
        }
    }
}
