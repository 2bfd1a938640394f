/*
 * Tests that CommandLineAutorun picks a manager class by the verb on the line, or by a dry parse
 * when no verb matches. It then parses into that manager and runs its validation method and then
 * its autorun method. On a bad line it prints the usage or the command list instead. Manager,
 * runner and validation methods record what they saw in the static Calls list, and each test
 * compares that list with the calls it expects.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Belmeto.CommandLine.Tests
{
    public class AutorunTests
    {
        /// <summary>
        /// This is static because the library creates the managers and runners, so their methods
        /// can reach only shared state. The tests run one at a time, so no two tests write the list
        /// at once.
        /// </summary>
        private static readonly List<string> Calls = new List<string>();

        public AutorunTests()
        {
            // xUnit builds a new instance for each test, so every test starts with an empty list.
            Calls.Clear();
        }

        [CommandLineManager(ApplicationName = "Adder")]
        [CommandLineVerb("add")]
        public class AddManager
        {
            [CommandLineOption(Name = "n", MinOccurs = 1)] public int N;

            [CommandLineAutorunMethod]
            public void Run(CommandLineParser parser, AddManager manager)
            {
                // The comparison with this checks that the method is called on the same manager
                // the parser filled in.
                Calls.Add("add " + manager.N + " " + (parser.ManagerObject == this));
            }

            /// <summary>
            /// The method is private yet still run, and it runs before the autorun method, as the
            /// first test's expected order shows.
            /// </summary>
            [CommandLineValidation]
            private void Validate()
            {
                Calls.Add("validate " + N);
            }
        }

        [CommandLineManager(ApplicationName = "Remote")]
        [CommandLineVerb("remote")]
        public class RemoteManager
        {
            [CommandLineOption(Name = "x")] public bool X;
        }

        [CommandLineManager]
        [CommandLineVerb("remote add")]
        public class RemoteAddManager
        {
            [CommandLineOption(Name = "x")] public bool X;
        }

        /// <summary>
        /// One runner serves two managers; its autorun method reads from the parser which manager
        /// was chosen.
        /// </summary>
        [CommandLineAutorunTarget(typeof(RemoteManager))]
        [CommandLineAutorunTarget(typeof(RemoteAddManager))]
        public class RemoteRunner
        {
            [CommandLineAutorunMethod]
            public void Run(CommandLineParser parser)
            {
                Calls.Add(parser.ManagerObject.GetType().Name + " " + string.Join(" ", parser.Verbs));
            }
        }

        [CommandLineManager]
        public class AlphaManager
        {
            [CommandLineOption(Name = "alpha")] public bool Alpha;
        }

        [CommandLineManager]
        public class BetaManager
        {
            [CommandLineOption(Name = "beta")] public bool Beta;
        }

        [CommandLineAutorunTarget(typeof(BetaManager))]
        public class BetaRunner
        {
            /// <summary>
            /// A constructor can be the autorun method; it receives the parsed manager.
            /// </summary>
            [CommandLineAutorunMethod]
            public BetaRunner(BetaManager manager)
            {
                Calls.Add("beta " + manager.Beta);
            }
        }

        private static readonly Type[] VerbManagers = { typeof(AddManager), typeof(RemoteManager), typeof(RemoteAddManager) };

        [Fact]
        public void Autorun_Verb_ValidatesThenRunsTheManagersMethod()
        {
            var autorun = new CommandLineAutorun("add -n 3", false, VerbManagers);

            Assert.True(autorun.Success);
            Assert.IsType<AddManager>(autorun.ManagerObject);
            Assert.Equal(new[] { "validate 3", "add 3 True" }, Calls);
        }

        [Fact]
        public void Autorun_OneTargetClassForTwoManagers_RunsForEachByOneOrTwoVerbWords()
        {
            // True means the line starts with the executable, so "app" is skipped. "remote add"
            // then matches both managers' verbs, and RemoteAddManager wins with two verb words
            // against one.
            new CommandLineAutorun("app remote add -x", true, VerbManagers);
            new CommandLineAutorun("app remote -x", true, VerbManagers);

            Assert.Equal(new[] { "RemoteAddManager remote add", "RemoteManager remote" }, Calls);
        }

        [Fact]
        public void Autorun_NoVerbMatches_RunsTheManagerWithoutVerbsThatDryParses()
        {
            // No manager's verb matches here: AddManager needs "add" and AlphaManager does not
            // know --beta. BetaManager alone dry parses, so its runner is the one run.
            var autorun = new CommandLineAutorun("--beta", false, new[] { typeof(AddManager), typeof(AlphaManager), typeof(BetaManager) });

            Assert.True(autorun.Success);
            Assert.Equal(new[] { "beta True" }, Calls);
        }

        [Fact]
        public void Autorun_BadLine_PrintsUsageAndRunsNothing()
        {
            CommandLineAutorun autorun = null;
            // The int option given "x" fails the parse, so neither the validation method nor the
            // autorun method runs.
            var output = ConsoleCapture.Run(() => autorun = new CommandLineAutorun("add -n x", false, VerbManagers));

            Assert.False(autorun.Success);
            Assert.Contains("Invalid value \"x\" for option \"n\"", output);
            Assert.Empty(Calls);
        }

        [Theory]
        [InlineData("fly")]
        [InlineData("")]
        [InlineData("\"push")]
        public void Autorun_UnknownOrMissingVerb_PrintsTheCommandList(string line)
        {
            CommandLineAutorun autorun = null;
            var output = ConsoleCapture.Run(() => autorun = new CommandLineAutorun(line, false, new[] { typeof(AddManager), typeof(RemoteManager) }));

            Assert.False(autorun.Success);
            Assert.Contains("Commands:", output);
            // Each verb is padded to a column and followed by its manager's ApplicationName.
            Assert.Contains("  add             Adder", output);
            Assert.Contains("  remote          Remote", output);
        }

        [Fact]
        public void Autorun_NoManagerClass_Throws()
        {
            // A type with no manager attribute is a definition error and throws, instead of being
            // reported as a parse error.
            Assert.Throws<ParseDevException>(() => new CommandLineAutorun("", false, new[] { typeof(string) }));
        }

        [Fact]
        public void FindManagerObjectByVerb_ChoosesByVerbOrListsTheVerbs()
        {
            var managers = new object[] { new RemoteManager(), new RemoteAddManager() };

            Assert.Same(managers[1], CommandLineParser.FindManagerObjectByVerb(managers, new[] { "remote", "add" }, null));
            var error = Assert.ThrowsAny<ParseException>(() => CommandLineParser.FindManagerObjectByVerb(managers, new[] { "fly" }, null));
            Assert.Contains("Available verbs are remote, remote add", error.Message);
        }
    }
}
