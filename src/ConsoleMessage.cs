using System;

namespace Belmeto.CommandLine.Sys
{
    /// <summary>
    /// A kind of message for the user, written to standard error.
    /// </summary>
    internal class ConsoleMessage
    {
        /// <summary>Warnings.</summary>
        public static readonly ConsoleMessage Warning = new ConsoleMessage("Warning: ");

        private readonly string _prefix;

        private ConsoleMessage(string prefix)
        {
            _prefix = prefix;
        }

        /// <summary>Writes the text as one message.</summary>
        public void WriteLine(string text)
        {
            Console.Error.WriteLine(_prefix + text);
        }
    }
}
