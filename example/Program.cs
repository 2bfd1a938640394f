/*
 * Defines two verbs, "add" and "greet", whose options the library fills from the command line.
 * Main passes the arguments to CommandLineAutorun. AddCommand carries its own autorun method.
 * Greeter is an autorun target for GreetCommand and receives the filled command through its
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belmeto.CommandLine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The exit code is 0 when Success is true and 1 otherwise.
            return new CommandLineAutorun(args).Success ? 0 : 1;
        }
    }

    /// <summary>"add 2 3 4": prints the sum of the numbers; --negate prints its negation.</summary>
    [CommandLineManager(ApplicationName = "Adds numbers")]
    [CommandLineVerb("add")]
    public class AddCommand
    {
        /// <summary>
        /// Numbers is a List, so its MaxOccurs of 0 becomes -1 (no limit). "add 2 3 4" fills it
        /// with 2, 3 and 4.
        /// </summary>
        [CommandLineOption(IsRemainingOption = true, MinOccurs = 1, Description = "The numbers to add.")]
        public List<int> Numbers;

        /// <summary>
        /// A bool keeps the default BoolFunction TrueIfPresent, so "--negate" or "-n" is a switch
        /// and takes no value.
        /// </summary>
        [CommandLineOption(Name = "negate", Aliases = "n", Description = "Print the negated sum.")]
        public bool Negate;

        [CommandLineAutorunMethod]
        public void Run()
        {
            // For "add 2 3 4 --negate" the sum is 9, so this prints -9.
            Console.WriteLine(Negate ? -Numbers.Sum() : Numbers.Sum());
        }
    }

    /// <summary>"greet --name Ann --times 2": greets Ann twice.</summary>
    [CommandLineManager(ApplicationName = "Greets someone")]
    [CommandLineVerb("greet")]
    public class GreetCommand
    {
        [CommandLineOption(Name = "name", MinOccurs = 1, Description = "Who to greet.")]
        public string Name;

        /// <summary>
        /// The initializer keeps 1 when the option is absent. A typed value outside 1 to 5 makes
        /// the option's conversion throw an OverflowException.
        /// </summary>
        [CommandLineOption(Name = "times", MinValue = 1, MaxValue = 5, Description = "How many times, 1 to 5.")]
        public int Times = 1;
    }

    [CommandLineAutorunTarget(typeof(GreetCommand))]
    public class Greeter
    {
        [CommandLineAutorunMethod]
        public Greeter(GreetCommand command)
        {
            // The greeting is repeated Times times and joined with spaces, so Ann with 2 prints
            // "Hello, Ann! Hello, Ann!".
            Console.WriteLine(string.Join(" ", Enumerable.Repeat("Hello, " + command.Name + "!", command.Times)));
        }
    }
}
