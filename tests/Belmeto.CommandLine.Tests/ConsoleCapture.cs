using System;
using System.IO;
using Xunit;

// The tests redirect the console, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belmeto.CommandLine.Tests
{
    /// <summary>Collects what an action writes to standard output and standard error.</summary>
    internal static class ConsoleCapture
    {
        public static string Run(Action action)
        {
            var oldOut = Console.Out;
            var oldError = Console.Error;
            var writer = new StringWriter();
            Console.SetOut(writer);
            Console.SetError(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
            return writer.ToString();
        }
    }
}
