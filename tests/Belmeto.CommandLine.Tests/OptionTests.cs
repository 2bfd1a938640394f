/*
 * Tests the parsing of a manager's members of many kinds. FullManager holds options for each type,
 * boolean function, limit, prohibition and group requirement. The tests check that a good line
 * sets every member and that each wrong line leaves its message in the usage text. ExplicitManager
 * covers options that take a value only through an assignment character, and the last tests cover
 * an undefined group and a dry parse.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Belmeto.CommandLine.Tests
{
    public class OptionTests
    {
        public enum Color
        {
            Red,
            Green,
            Blue
        }

        /// <summary>
        /// Windows style is off here, so only the "-n", "--name" and "+p" forms are read.
        /// </summary>
        [CommandLineManager(EnabledOptionStyles = OptionStyles.ShortUnix | OptionStyles.LongUnix | OptionStyles.Plus)]
        [CommandLineOptionGroup("out", Require = OptionGroupRequirement.ExactlyOne)]
        [CommandLineOptionGroup("any", Require = OptionGroupRequirement.AtLeastOne)]
        [CommandLineOptionGroup("most", Require = OptionGroupRequirement.AtMostOne)]
        [CommandLineOptionGroup("all", Require = OptionGroupRequirement.All)]
        public class FullManager
        {
            /// <summary>
            /// A MinOccurs of 1 makes the option required, and "-n" is the same option under its
            /// alias.
            /// </summary>
            [CommandLineOption(Name = "name", Aliases = "n", MinOccurs = 1)] public string Name;
            /// <summary>
            /// The range check also covers a number too large for an int, which is reported with
            /// the same range message.
            /// </summary>
            [CommandLineOption(Name = "count", MinValue = 1, MaxValue = 10)] public int Count;
            [CommandLineOption(Name = "ratio")] public double Ratio;
            [CommandLineOption(Name = "color")] public Color Color;
            [CommandLineOption(Name = "on")] public bool On;
            /// <summary>
            /// The field starts true, and FalseIfPresent makes "--off" set it to false.
            /// </summary>
            [CommandLineOption(Name = "off", BoolFunction = BoolFunction.FalseIfPresent)] public bool Off = true;
            /// <summary>
            /// UsePrefix reads "+p" as true and "-p" as false.
            /// </summary>
            [CommandLineOption(Name = "p", BoolFunction = BoolFunction.UsePrefix)] public bool P;
            /// <summary>
            /// With no boolean function the option needs a value, as in "--flag true".
            /// </summary>
            [CommandLineOption(Name = "flag", BoolFunction = BoolFunction.None)] public bool Flag;
            [CommandLineOption(Name = "tag")] public List<string> Tags;
            /// <summary>
            /// The prohibition is declared on one side only, yet both orders are errors, each
            /// naming the option given second.
            /// </summary>
            [CommandLineOption(Name = "quiet", Prohibits = "verbose")] public bool Quiet;
            [CommandLineOption(Name = "verbose")] public bool Verbose;
            [CommandLineOption(Name = "text", GroupId = "out")] public bool Text;
            [CommandLineOption(Name = "json", GroupId = "out")] public bool Json;
            [CommandLineOption(Name = "any1", GroupId = "any")] public bool Any1;
            [CommandLineOption(Name = "most1", GroupId = "most")] public bool Most1;
            [CommandLineOption(Name = "most2", GroupId = "most")] public bool Most2;
            [CommandLineOption(Name = "all1", GroupId = "all")] public bool All1;
            [CommandLineOption(Name = "all2", GroupId = "all")] public bool All2;
            /// <summary>
            /// Free values go to the remaining options: "src" to Source and the later ones to Rest.
            /// </summary>
            [CommandLineOption(IsRemainingOption = true, RemainIndex = 1)] public string Source;
            [CommandLineOption(IsRemainingOption = true)] public List<string> Rest;

            private int _even;

            /// <summary>
            /// A setter that throws InvalidOptionValueException has its message placed at the end
            /// of a parse error, as the "--even 3" case shows.
            /// </summary>
            [CommandLineOption(Name = "even")]
            public int Even
            {
                get { return _even; }
                set
                {
                    if (value % 2 != 0)
                        throw new InvalidOptionValueException("it must be even");
                    _even = value;
                }
            }
        }

        /// <summary>
        /// Values come only after ':' or '='; "/level" alone takes DefaultAssignmentValue.
        /// </summary>
        [CommandLineManager(RequireExplicitAssignment = true)]
        public class ExplicitManager
        {
            [CommandLineOption(Name = "level", DefaultAssignmentValue = 5)] public int Level;
            [CommandLineOption(Name = "name")] public string Name;
        }

        [CommandLineManager]
        public class UnknownGroupManager
        {
            [CommandLineOption(Name = "x", GroupId = "nowhere")] public bool X;
        }

        /// <summary>
        /// This line meets the required name and every group, so each wrong line fails only for the
        /// part it adds.
        /// </summary>
        private const string Required = " --name x --text --any1 --all1 --all2";

        [Fact]
        public void Parse_GoodLine_SetsEveryMember()
        {
            var manager = new FullManager();
            var parser = new CommandLineParser(manager);

            // The line covers an alias, values of each type, every boolean function, a repeated
            // list option, a grouped set and three free values.
            parser.Parse("-n x --count 3 --ratio 2.5 --color green --on --off +p --flag true --tag a --tag b --quiet" +
                         " --text --any1 --all1 --all2 --even 4 src r1 r2", false);

            // On failure, the assertion message shows the usage with its errors.
            Assert.False(parser.HasErrors, parser.UsageInfo.ToString(78, true));
            Assert.Equal(("x", 3, 2.5, Color.Green), (manager.Name, manager.Count, manager.Ratio, manager.Color));
            Assert.Equal((true, false, true, true, true), (manager.On, manager.Off, manager.P, manager.Flag, manager.Quiet));
            Assert.Equal(new[] { "a", "b" }, manager.Tags);
            Assert.Equal(4, manager.Even);
            Assert.Equal("src", manager.Source);
            Assert.Equal(new[] { "r1", "r2" }, manager.Rest);
        }

        [Theory]
        [InlineData(Required + " --bogus", "Unknown option \"bogus\"")]
        [InlineData(Required + " --count", "Missing required value for option \"count\"")]
        [InlineData(Required + " --count 11", "Value for option \"count\" of \"11\" is out of range; expected a number between 1 and 10")]
        [InlineData(Required + " --count 99999999999", "expected a number between 1 and 10")]
        [InlineData(Required + " --ratio abc", "Invalid value \"abc\" for option \"ratio\"")]
        [InlineData(Required + " --color pink", "the value must be one of \"Red\", \"Green\", or \"Blue\"")]
        [InlineData(Required + " -n y", "Option \"name\" must not be specified multiple times")]
        [InlineData(Required + " --on=1", "Option \"on\" does not accept a value")]
        [InlineData(Required + " --quiet --verbose", "Option \"verbose\" may not be specified together with option \"quiet\"")]
        [InlineData(Required + " --verbose --quiet", "Option \"quiet\" may not be specified together with option \"verbose\"")]
        [InlineData(Required + " --json", "Only one of the options \"text\", \"json\" may be specified")]
        [InlineData(Required + " --most1 --most2", "At most one of the options \"most1\", \"most2\" may be specified at once")]
        [InlineData("--name x --text --all1 --all2", "At least one of the options \"any1\" must be specified")]
        [InlineData("--name x --any1 --all1 --all2", "One of the options \"text\", \"json\" must be specified")]
        [InlineData("--name x --text --any1 --all1", "All of the options \"all1\", \"all2\" must be specified")]
        [InlineData("--text --any1 --all1 --all2", "Missing required option \"name\"")]
        [InlineData(Required + " --even 3", "The value \"3\" is not valid for option \"even\"; it must be even")]
        public void Parse_WrongLine_ReportsTheErrorInTheUsage(string line, string message)
        {
            var parser = new CommandLineParser(new FullManager());

            parser.Parse(line, false);

            Assert.True(parser.HasErrors);
            // A width of 200 keeps each error message on one line, so Contains matches the whole
            // phrase.
            Assert.Contains(message, parser.UsageInfo.ToString(200, true));
        }

        [Fact]
        public void Parse_RemainingOptionName_IsNeverMatchedByATypedName()
        {
            var parser = new CommandLineParser(new FullManager());

            // A remaining option's own name starts with "\0", so a typed "--Source" is unknown.
            parser.Parse(Required + " --Source s", false);

            Assert.Contains("Unknown option \"Source\"", parser.UsageInfo.ToString(200, true));
        }

        [Theory]
        [InlineData("/level", 5, null, false)]
        [InlineData("/level:7 /name=x", 7, "x", false)]
        [InlineData("/name x", 0, null, true)]
        public void Parse_ExplicitAssignment_TakesTheDefaultOrTheAssignedValue(string line, int level, string name, bool hasErrors)
        {
            var manager = new ExplicitManager();
            var parser = new CommandLineParser(manager);

            parser.Parse(line, false);

            Assert.Equal((level, name, hasErrors), (manager.Level, manager.Name, parser.HasErrors));
        }

        [Fact]
        public void Parse_UnknownGroupId_IsADefinitionError()
        {
            // Wrapping both construction and Parse lets the test hold whichever of them throws.
            var error = Assert.ThrowsAny<Exception>(() => new CommandLineParser(new UnknownGroupManager()).Parse("", false));
            Assert.Contains("Undefined option group \"nowhere\"", error.Message);
        }

        [Fact]
        public void IsDryParseSuccess_RequiredOptionGiven_IsTrue()
        {
            Assert.True(CommandLineParser.IsDryParseSuccess(new FullManager(), Required, new ParserSettings(), false));
        }
    }
}
