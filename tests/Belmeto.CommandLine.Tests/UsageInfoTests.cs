/*
 * Checks the usage text built after a parse that hits an unknown option. The text must hold the
 * application name header, option rows, the group heading and description, the alias-and-value
 * form and the error list. Every line must also fit in 60 columns.
 */
using System.Linq;
using Xunit;

namespace Belmeto.CommandLine.Tests
{
    public class UsageInfoTests
    {
        [CommandLineManager(ApplicationName = "Copier", EnabledOptionStyles = OptionStyles.ShortUnix | OptionStyles.LongUnix)]
        [CommandLineOptionGroup("out", Name = "Output", Description = "Where the copies go.")]
        public class CopyManager
        {
            /// <summary>
            /// The long description must wrap, because every usage line is checked against the
            /// 60-column limit.
            /// </summary>
            [CommandLineOption(Name = "target", Aliases = "t", GroupId = "out",
                Description = "The folder that receives the copies; it is made when it does not exist yet, with its parents.")]
            public string Target;

            [CommandLineOption(Name = "force", Description = "Overwrite files.")] public bool Force;

            /// <summary>
            /// This field collects the leftover "a" and "b" and is listed by its field name,
            /// "Files".
            /// </summary>
            [CommandLineOption(IsRemainingOption = true, Description = "The files to copy.")] public string[] Files;
        }

        [Fact]
        public void ToString_AfterABadLine_ListsHeaderOptionsGroupsAndErrors()
        {
            var parser = new CommandLineParser(new CopyManager());
            parser.Parse("--bogus a b", false);

            var usage = parser.UsageInfo.ToString(60, true);

            Assert.StartsWith("Copier ", usage);
            Assert.Contains("  --force                 Overwrite files.", usage);
            Assert.Contains("  Files                   The files to copy.", usage);
            Assert.Contains("Output: Where the copies go.", usage);
            Assert.Contains("  --target, -t <value>", usage);
            // Removing "\r" lets the check hold with either line ending.
            Assert.Contains("Errors:\n  * Unknown option \"bogus\"", usage.Replace("\r", ""));
            Assert.Equal(new[] { "a", "b" }, ((CopyManager) parser.ManagerObject).Files);
            Assert.All(usage.Split('\n'), line => Assert.True(line.TrimEnd().Length <= 60, line));
            // Passing false leaves out the errors section.
            Assert.DoesNotContain("Errors:", parser.UsageInfo.ToString(60, false));
        }
    }
}
