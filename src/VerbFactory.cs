using System.IO;
using System.Linq;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Chooses among managers by the verb that a command line names.
    /// </summary>
    internal class VerbFactory
    {
        private readonly object[] _managers;

        public VerbFactory(object[] managers)
        {
            _managers = managers;
        }

        /// <summary>
        /// The manager whose verb the line names; where several match, the one that matches the
        /// most verb words, the first of them on a tie.
        /// </summary>
        /// <exception cref="UnsupportedVerbException">No manager's verb matches.</exception>
        public object Find(string input, ParserSettings settings, bool containsExecutable)
        {
            var parsers = ParseDryAll(input, settings, containsExecutable);
            var found = parsers.Where(p => p.Verbs.Length > 0).OrderByDescending(p => p.Verbs.Length).FirstOrDefault();
            if (found == null)
                throw new UnsupportedVerbException("Unsupported verb!", parsers.SelectMany(p => p.SupportedVerbs).ToArray());
            return found.ManagerObject;
        }

        /// <summary>One parser a manager, in the managers' order, each dry parsed with verbs on.</summary>
        public CommandLineParser[] ParseDryAll(string input, ParserSettings settings, bool containsExecutable)
        {
            return _managers.Select(m =>
            {
                var parser = new CommandLineParser(m, settings);
                using (var reader = new StringReader(input))
                    parser.ParseDry(reader, containsExecutable, true);
                return parser;
            }).ToArray();
        }
    }
}
