using System;

namespace Belmeto.CommandLine.Diagnostics
{
    /// <summary>
    /// Writes values to the console while the parser is debugged.
    /// </summary>
    internal static class DumpExtensions
    {
        /// <summary>Writes the prefix and the value on one line.</summary>
        public static void Dump(this object value, string prefix)
        {
            Console.WriteLine("{0}{1}", prefix, value);
        }
    }
}
