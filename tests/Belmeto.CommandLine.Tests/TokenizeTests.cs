/*
 * Tests the tokenizer and parser through small manager classes whose fields carry option
 * attributes. The cases are one line mixing every option style, letter groups with plus and minus
 * prefixes, two-word verbs, lexer faults, argument arrays read back unchanged, and debug output.
 * Each test builds a manager, wraps it in a CommandLineParser and calls Parse. It then checks the
 * manager's fields or the parser's properties. ConsoleCapture.Run wraps calls that print; in the
 * debug test its return value is the captured text.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Belmeto.CommandLine.Tests
{
    public class TokenizeTests
    {
        [CommandLineManager]
        public class StylesManager
        {
            [CommandLineOption(Name = "file")] public string File;
            [CommandLineOption(Name = "v")] public bool V;
            [CommandLineOption(Name = "count")] public int Count;
        }

        [CommandLineManager(EnabledOptionStyles = OptionStyles.ShortUnix | OptionStyles.Plus | OptionStyles.Group)]
        public class GroupManager
        {
            [CommandLineOption(Name = "a")] public bool A;
            [CommandLineOption(Name = "b")] public bool B;
            /// <summary>
            /// With UsePrefix the expected results show that a minus prefix clears the field and a
            /// plus prefix sets it. C starts true so that clearing it by "-c" is visible.
            /// </summary>
            [CommandLineOption(Name = "c", BoolFunction = BoolFunction.UsePrefix)] public bool C = true;
            [CommandLineOption(Name = "d", BoolFunction = BoolFunction.UsePrefix)] public bool D;
        }

        [CommandLineManager]
        [CommandLineVerb("remote")]
        [CommandLineVerb("remote add")]
        public class RemoteManager
        {
            [CommandLineOption(Name = "x")] public bool X;
        }

        /// <summary>
        /// The class inherits all of StylesManager's option fields, so the error theory checks them
        /// here too, now with debug output switched on.
        /// </summary>
        [CommandLineManager(IsDebugEnabled = true)]
        public class DebugManager : StylesManager
        {
        }

        [Fact]
        public void Parse_EachStyle_SetsOptionsAndKeepsRemainingArguments()
        {
            var manager = new StylesManager();
            var parser = new CommandLineParser(manager);

            // Each token uses a different style: slash with colon, short Unix, and long Unix with
            // equals. After "--", "-x" is kept as a plain argument rather than read as an option.
            parser.Parse("app.exe /file:a.txt -v --count=3 \"two words\" -- -x");

            Assert.False(parser.HasErrors);
            Assert.Equal("app.exe", parser.ExecutablePath);
            Assert.Equal(("a.txt", true, 3), (manager.File, manager.V, manager.Count));
            Assert.Equal(new[] { "two words", "-x" }, parser.RemainingArguments);
            // Only the prefix is checked: each token is written as "Kind:text;", so the colon
            // assignment appears as "AssignmentToken::".
            Assert.StartsWith("ValueToken:app.exe;OptionNameToken:/file;AssignmentToken::;ValueToken:a.txt;", parser.BulkParsedTokens);
        }

        [Fact]
        public void Parse_GroupAndPlus_SplitsLettersAndSetsPrefixValue()
        {
            var manager = new GroupManager();
            var parser = new CommandLineParser(manager);

            parser.Parse("-abc +d", false);

            Assert.False(parser.HasErrors);
            // "-abc" is split into a, b and c, and the minus prefix sets c to false; "+d" sets d
            // to true.
            Assert.Equal((true, true, false, true), (manager.A, manager.B, manager.C, manager.D));
        }

        [Fact]
        public void Parse_TwoWordVerb_TakesTheLongerVerbBeforeTheShorter()
        {
            var parser = new CommandLineParser(new RemoteManager());
            // A fresh parser is used for each line. "remote add" must match the two-word verb, not
            // "remote" followed by a stray "add".
            parser.Parse("app.exe remote add -x");
            Assert.Equal(new[] { "remote", "add" }, parser.Verbs);

            parser = new CommandLineParser(new RemoteManager());
            parser.Parse("app.exe remote -x");
            Assert.Equal(new[] { "remote" }, parser.Verbs);
            Assert.False(parser.HasErrors);
        }

        /// <summary>
        /// Each line holds one lexer fault. The message must appear in the usage text with errors,
        /// and options before the fault must still be applied.
        /// </summary>
        [Theory]
        [InlineData(typeof(StylesManager), "-v - --count 2", "Empty option name")]
        [InlineData(typeof(StylesManager), "-v --count 2 \"unclosed", "Missing closing quote")]
        [InlineData(typeof(DebugManager), "-v --count 2 \"unclosed", "Missing closing quote")]
        [InlineData(typeof(AutorunTests.RemoteAddManager), "remote \"my name", "Verb not found")]
        public void Parse_LexerError_IsReportedAndTheRestStillParses(Type managerType, string line, string message)
        {
            var manager = Activator.CreateInstance(managerType);
            var parser = new CommandLineParser(manager);

            ConsoleCapture.Run(() => parser.Parse(line, false));

            Assert.True(parser.HasErrors);
            Assert.Contains(message, parser.UsageInfo.ToString(78, true));
            // DebugManager matches this pattern because it derives from StylesManager;
            // RemoteAddManager skips the field check.
            if (manager is StylesManager styles)
                Assert.Equal((true, 2), (styles.V, styles.Count));
        }

        [Fact]
        public void Parse_Arguments_AreReadBackAsTheyWereGiven()
        {
            // The values hold a space, embedded quotes, an apostrophe, a trailing backslash and an
            // empty string. None starts with an option marker, so all must come back unchanged.
            var args = new[] { "a b", "say \"hi\"", "it's", @"C:\dir\", "" };
            var parser = new CommandLineParser(new StylesManager());

            parser.Parse(args);

            Assert.Equal(args, parser.RemainingArguments);
        }

        [Fact]
        public void Parse_DebugEnabled_WritesInputTokensAndOptions()
        {
            // Run returns the console text written during the parse, which holds the token dump
            // and option details.
            var output = ConsoleCapture.Run(() => new CommandLineParser(new DebugManager()).Parse("app -v"));

            Assert.Contains("Start Parsing: app -v", output);
            Assert.Contains("\tOptionNameToken: -v", output);
            Assert.Contains("OptionName: OptionNameToken: -v", output);
            Assert.Contains("Info: Manager: " + typeof(DebugManager).FullName, output);
            Assert.Contains("Name=v, IsAlias=False", output);
        }
    }
}
