using System;
using System.IO;
using System.Linq;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Makes the command line string that the parser reads.
    /// </summary>
    internal static class ParserHelper
    {
        /// <summary>The process's own command line, the executable first.</summary>
        public static string GetCommandLineString()
        {
            return GetCommandLineString(Environment.GetCommandLineArgs());
        }

        /// <summary>
        /// Joins the arguments with blanks. An argument that is empty or holds a blank or a quote
        /// is quoted, with its quotes and backslashes escaped, so that the lexer reads back the
        /// same arguments.
        /// </summary>
        public static string GetCommandLineString(string[] args)
        {
            if (args == null)
                throw new ArgumentNullException("args");
            return string.Join(" ", args.Select(a =>
                a.Length > 0 && !a.Any(c => char.IsWhiteSpace(c) || c == '"' || c == '\'')
                    ? a
                    : "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""));
        }

        /// <summary>The whole text of the reader.</summary>
        public static string GetCommandLineString(TextReader input)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            return input.ReadToEnd();
        }
    }
}
