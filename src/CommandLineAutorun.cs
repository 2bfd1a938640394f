/*
 * Selects which manager class should handle a command line, parses it with that manager, and runs
 * the manager's autorun method. The public constructors gather the command line and the manager
 * types of the calling assembly. The main constructor dry-parses verb managers first and falls
 * back to non-verb managers. It then either fully parses the single chosen manager or prints a
 * list of verbs to standard error. ManagerObject and Parser stay null when only the verb list is
 * printed. AutorunMethodInfo binds an autorun method or constructor whose parameters may only be
 * the manager type and CommandLineParser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Wraps an autorun method or constructor and records the position at which it expects the
    /// manager and the parser, so it can be invoked with its arguments in the right order.
    /// </summary>
    internal class AutorunMethodInfo
    {
        /// <summary>
        /// When this is a ConstructorInfo and a target type is given, Invoke constructs through it
        /// instead of calling it on an instance.
        /// </summary>
        private readonly MethodBase _methodInfo;

        /// <summary>
        /// Zero-based position of the parameter typed exactly as the manager type, or -1 when the
        /// method has none.
        /// </summary>
        public int ManagerIndex { get; } = -1;

        /// <summary>
        /// Zero-based position of the CommandLineParser parameter, or -1 when the method has none.
        /// </summary>
        public int ParserIndex { get; } = -1;

        public AutorunMethodInfo(MethodBase methodInfo, Type managerType)
        {
	        if (methodInfo == null)
	        {
		        throw new ArgumentNullException("methodInfo");
	        }

            _methodInfo = methodInfo;
            // Qualified method name, used only in the error messages below.
            var methodName = string.Format("{0}.{1}", _methodInfo.DeclaringType.FullName, _methodInfo.Name);

            var parameters = _methodInfo.GetParameters();
            // Each parameter must be either exactly the manager type or CommandLineParser, and
            // each at most once, so an accepted method has at most two parameters. Anything else,
            // including a subclass or base of the manager type, throws AttributeException here.
            for (int i = 0;i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                if (parameter.ParameterType == managerType)
                {
                    if (ManagerIndex != -1)
                    {
                        throw new AttributeException(string.Format("Multiple manager type defined in Autorun method {0}", methodName));
                    }
                    ManagerIndex = i;
                }
                else if (parameter.ParameterType == typeof(CommandLineParser))
                {
                    if (ParserIndex != -1)
                    {
                        throw new AttributeException(string.Format("Multiple parser type defined in Autorun method {0}", methodName));
                    }
                    ParserIndex = i;
                }
                else
                {
                    throw new AttributeException(
                        string.Format(
                            "Unsupported parameter ({0}) defined in Autorun method {1}",
                            parameter.ParameterType.FullName,
                            methodName));
                }
            }
        }

	    /// <summary>
	    /// Invoke stored method.
	    /// </summary>
	    /// <param name="manager">
	    /// The manager to be used as first paramter.
	    /// </param>
	    /// <param name="targetType">
	    /// Type of the manager. Method is a constructor, then use targetType to create an instance.
	    /// </param>
	    /// <param name="parser">
	    /// The parser instance used as either first or second parameter.
	    /// </param>
	    /// <returns>
	    /// The instance of the caller object.
	    /// </returns>
	    public object Invoke(object manager, Type targetType, CommandLineParser parser)
        {
            object calledObject;
            // Arguments are appended in parameter order, slot 0 then slot 1, which covers every
            // method the constructor accepts. For (CommandLineParser p, MyManager m), ParserIndex
            // is 0 and ManagerIndex is 1, giving [parser, manager]. For a parameterless method the
            // array stays empty.
            var arguments = new List<object>();
            if (arguments.Count == 0)
            {
                if (ManagerIndex == 0)
                {
                    arguments.Add(manager);
                }
                if (ParserIndex == 0)
                {
                    arguments.Add(parser);
                }
            }
            if (arguments.Count == 1)
            {
                if (ManagerIndex == 1)
                {
                    arguments.Add(manager);
                }
                if (ParserIndex == 1)
                {
                    arguments.Add(parser);
                }
            }

            var argumentsArray = arguments.ToArray();

            // With a target type, a wrapped constructor creates the returned object directly. A
            // plain method instead runs on a fresh instance made with the parameterless
            // constructor of targetType, so that constructor must exist.
            if (targetType != null)
            {
                var constructor = _methodInfo as ConstructorInfo;
                if (constructor != null)
                {
                    calledObject = constructor.Invoke(argumentsArray);
                }
                else
                {
                    calledObject = Activator.CreateInstance(targetType);
                    _methodInfo.Invoke(calledObject, argumentsArray);
                }
            }
            else
            {
                // Without a target type, the method runs on the given manager, which is also what
                // gets returned.
                calledObject = manager;
                _methodInfo.Invoke(calledObject, argumentsArray);
            }

            return calledObject;
        }
    }

    /// <summary>
    /// The command line autorun.
    /// </summary>
    public class CommandLineAutorun
    {
        /// <summary>
        /// True if debuging.
        /// </summary>
        public static bool IsDebug = false;

        /// <summary>
        /// Written to only when IsDebug is true.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("CommandLineAutorun");

		/// <summary>
		/// Initializes a new instance of the <see cref="CommandLineAutorun"/> class.
		/// </summary>
		/// <param name="containsExecutable">
		/// The commandline string contains executable?
		/// </param>
		/// <exception cref="ParseDevException">
		/// Manager class cannot be found (with Attribute CommandLineManagerAttribute)
		/// </exception>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public CommandLineAutorun(bool containsExecutable = true)
            : this(ParserHelper.GetCommandLineString(), containsExecutable, AttributeCollector.GetManagerTypes(Assembly.GetCallingAssembly()))
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="CommandLineAutorun"/> class.
		/// </summary>
		/// <param name="args">
		/// The args.
		/// </param>
		/// <param name="containsExecutable">
		/// The commandline string contains executable?
		/// </param>
		/// <exception cref="ParseDevException">
		/// Manager class cannot be found (with Attribute CommandLineManagerAttribute)
		/// </exception>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public CommandLineAutorun(string[] args, bool containsExecutable = false)
            : this(ParserHelper.GetCommandLineString(args), containsExecutable, AttributeCollector.GetManagerTypes(Assembly.GetCallingAssembly()))
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="CommandLineAutorun"/> class.
		/// </summary>
		/// <param name="input">
		/// The input.
		/// </param>
		/// <param name="containsExecutable">
		/// The commandline string contains executable?
		/// </param>
		/// <exception cref="ParseDevException">
		/// Manager class cannot be found (with Attribute CommandLineManagerAttribute)
		/// </exception>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public CommandLineAutorun(TextReader input, bool containsExecutable = true)
            : this(ParserHelper.GetCommandLineString(input), containsExecutable,
                   AttributeCollector.GetManagerTypes(Assembly.GetCallingAssembly()))
        {
        }
        
		/// <summary>
		/// Initializes a new instance of the <see cref="CommandLineAutorun"/> class.
		/// </summary>
		/// <param name="commandLine">
		/// The command line.
		/// </param>
		/// <param name="containsExecutable">
		/// The commandline string contains executable?
		/// </param>
		/// <exception cref="ParseDevException">
		/// Manager class cannot be found (with Attribute CommandLineManagerAttribute)
		/// </exception>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public CommandLineAutorun(string commandLine, bool containsExecutable = true)
            : this(commandLine, containsExecutable, AttributeCollector.GetManagerTypes(Assembly.GetCallingAssembly()))
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="CommandLineAutorun"/> class.
		/// </summary>
		/// <param name="commandLine">
		/// The command line.
		/// </param>
		/// <param name="containsExecutable">
		/// The contains executable.
		/// </param>
		/// <param name="managerTypes">
		/// The manager types.
		/// </param>
		/// <exception cref="ParseDevException">
		/// Manager class cannot be found (with Attribute CommandLineManagerAttribute)
		/// </exception>
		public CommandLineAutorun(string commandLine, bool containsExecutable, Type[] managerTypes)
        {
            // Every debug trace in this constructor is emitted only while the static IsDebug flag
            // is set.
            if (IsDebug) Log.Debug($"CommandLine: {commandLine}");
            if (IsDebug) Log.Debug($"ContainsExecutable: {containsExecutable}");

            if (managerTypes == null)
            {
                throw new ArgumentNullException(nameof(managerTypes));
            }

            if (IsDebug) Log.Debug("Create default settings...");
            var settings = new ParserSettings();
            // Types in the given array that are not manager types are dropped silently, rather
            // than rejected.
            managerTypes = managerTypes.Where(AttributeCollector.IsManagerType).ToArray();
            if (IsDebug) Log.Debug(string.Format("Manager types: {0}", string.Join(", ", managerTypes.Select(t => t.FullName))));

            // An empty set after filtering is treated as a setup error and throws
            // ParseDevException, which is a ParseException.
            if (!managerTypes.Any())
                throw new ParseDevException(
                    string.Format("No class found with {0} attribute!", nameof(CommandLineManagerAttribute)));

            // Types carrying CommandLineVerbAttribute are tried first by verb matching. The
            // remaining types are dry-parsed only when no verb manager was selected.
            var verbManagerTypes = managerTypes.Where(t => t.GetAttributes<CommandLineVerbAttribute>(true).Any()).ToList();
            var nonVerbManagerTypes = managerTypes.Where(t => !t.GetAttributes<CommandLineVerbAttribute>(true).Any()).ToList();
            if (IsDebug) Log.Debug(string.Format("Verb Managers: {0}", string.Join(", ", verbManagerTypes.Select(t => t.FullName))));
            if (IsDebug) Log.Debug(string.Format("Non Verb Managers: {0}", string.Join(", ", nonVerbManagerTypes.Select(t => t.FullName))));

            if (IsDebug) Log.Debug("Create Manager Instances...");
            // All verb managers are instantiated up front through their parameterless
            // constructors, because both the verb dry parse and the verb help listing need
            // instances.
            var verbManagers = verbManagerTypes.Select(Activator.CreateInstance).ToArray();
            var managersFound = new List<object>();

            if (verbManagers.Any())
            {
                try
                {
                    if (IsDebug) Log.Debug("Find manager by verb...");
                    // Dry-parses every verb manager, then keeps only the parsers that matched at
                    // least one verb.
                    var parsers = CommandLineParser.ParseDryAllManagerObjectByVerb(verbManagers, commandLine, settings, containsExecutable);
                    parsers = parsers.Where(p => p.Verbs.Length != 0).ToArray();

                    // One match wins outright. Otherwise a single error-free parse wins.
                    // Otherwise, among error-free parses, the unique one with the most matched
                    // verbs wins. If none parsed cleanly, the unique one with the most matched
                    // verbs overall wins. Any tie adds several managers, which leads to the
                    // ambiguity handling further down.
                    if (parsers.Length == 1)
                    {
                        if (IsDebug) Log.Debug("  Only ONE manager found for verb command line");
                        managersFound.Add(parsers.First().ManagerObject);
                    }
                    else if (parsers.Length > 0)
                    {
                        var successParsers = parsers.Where(p => p.HasErrors == false).ToList();
                        if (successParsers.Count == 1)
                        {
                            if (IsDebug) Log.Debug($@"  Found {parsers.Length} parsers but Only ONE manager parsed successfully");
                            managersFound.Add(successParsers.First().ManagerObject);
                        }
                        else if (successParsers.Count > 1)
                        {
                            // Example: clean parses with 2, 2 and 1 matched verbs group as key 2
                            // with two parsers and key 1 with one. The top group has two members,
                            // so the case is ambiguous.
                            var successBestMatched = successParsers.GroupBy(p => p.Verbs.Length).OrderByDescending(g => g.Key).ToList().First();
                            if (successBestMatched.Count() == 1)
                            {
                                if (IsDebug) Log.Debug(
                                        $@"  Found {parsers.Length} parsers and {successParsers.Count} manager parsed successfully, but only one is the most used verbs");
                                managersFound.Add(successBestMatched.First().ManagerObject);
                            }
                            else
                            {
                                if (IsDebug) Log.Debug(
                                        $@"  Found {parsers.Length} parsers and {successParsers.Count} manager parsed successfully -> ambigous");
                                // On ambiguity, the managers of all verb-matching parsers are
                                // added, including those whose parse failed.
                                managersFound.AddRange(parsers.Select(p => p.ManagerObject));
                            }
                        }
                        else
                        {
                            if (IsDebug)
                            {
                                foreach (var p in parsers)
                                {
                                    Log.Debug(string.Format("Parser: {0} - {1}", p.ManagerObject.GetType().FullName, p.ManagerObject));
                                }
                            }

                            // Example: failed parses with 3, 1 and 1 matched verbs give a top
                            // group, key 3, with one member. That manager is still chosen, and its
                            // parse errors are reported after the real parse.
                            var grouped = parsers.GroupBy(p => p.Verbs.Length).OrderByDescending(g => g.Key).ToList();
                            var parserBestMatched = grouped.First();
                            if (parserBestMatched.Count() == 1)
                            {
                                if (IsDebug)
                                {
                                    Log.Debug(
                                        $@"  Found {parsers.Length} parsers and 1 of {parsers.Length} is the most used verbs");

                                    Log.Debug($@"  {parsers.First().ManagerObject.GetType().FullName}");
                                }
                                managersFound.Add(parserBestMatched.First().ManagerObject);
                            }
                            else
                            {
                                if (IsDebug)
                                {
                                    Log.Debug($@"  Found {parsers.Length} parsers {grouped.Count} or {parsers.Length} -> ambigous");    
                                }
                                managersFound.AddRange(parsers.Select(p => p.ManagerObject));
                            }
                        }
                            
                    }
                }
                catch (UnsupportedVerbException)
                {
                }

            }

            // An UnsupportedVerbException from the verb dry parse is swallowed above, which leaves
            // the list empty so that non-verb managers are tried next.
            if (IsDebug) Log.Debug($"FoundManagers: {managersFound.Count}...");
            if (!managersFound.Any())
            {
                if (IsDebug) Log.Debug("No managers found. Search non verb managers...");
                // Keeps the first non-verb manager created, so there is still a manager to parse
                // and report usage for when no dry parse succeeds.
                object firstManagerNotSupported = null;
                foreach (var managerType in nonVerbManagerTypes)
                {
                    var manager = Activator.CreateInstance(managerType);
                    firstManagerNotSupported = firstManagerNotSupported ?? manager;

                    // Every non-verb manager that dry-parses cleanly is kept, so two succeeding
                    // managers lead into the ambiguity branch below.
                    if (CommandLineParser.IsDryParseSuccess(manager, commandLine, settings, containsExecutable))
                    {
                        if (IsDebug) Log.Debug($"Manger {manager.GetType().FullName} dry parse is success.");
                        managersFound.Add(manager);
                    }
                    else
                    {
                        if (IsDebug) Log.Debug($"Manger {manager.GetType().FullName} dry parse is failed.");
                    }
                }

                if (!managersFound.Any() && firstManagerNotSupported != null)
                    managersFound.Add(firstManagerNotSupported);
            }

            if (!managersFound.Any() && managerTypes.Any())
            {
                // When verb managers exist but none was selected, only the verb list is printed
                // and the constructor returns. ManagerObject and Parser stay null, so Success
                // evaluates null == false, which is false.
                if (verbManagerTypes.Any())
                {
                    // display verbs from classes
                    if (IsDebug) Log.Debug("No managers found. Verb managers exist. Show Verb Help:");
                    ShowVerbsUsage(verbManagers, settings);
                    return;
                }
                if (IsDebug) Log.Debug("No managers found. Display help for first manager...");
                // Falls back to a fresh instance of the first filtered manager type.
                var manager = Activator.CreateInstance(managerTypes.First());
                managersFound.Add(manager);

            }

            if (!managersFound.Any())
            {
                throw new ParseDevException("No managers found!");
            }

            // With several candidates, any that support verbs have their verb list printed and the
            // constructor returns without a parser. Otherwise ParseException is thrown, naming the
            // candidate types.
            if (managersFound.Count > 1)
            {
                var typeString = string.Join(",", managersFound.Select(m => m.GetType().Name));
                var supportedManagers =
                    managersFound.Select(m => new CommandLineParser(m, settings)).ToList().Where(p => p.SupportedVerbs.Length != 0).ToList();
                if (supportedManagers.Count > 0)
                {
                    ShowVerbsUsage(supportedManagers.Select(p => p.ManagerObject).ToArray(), settings);
                    return;
                }

                throw new ParseException(string.Format("Ambigous managers found ({0}) for for command line: ", typeString) + commandLine);
            }

            var managerToParse = managersFound.First();
            if (IsDebug) Log.Debug($"Parse {managerToParse.GetType().FullName}...");
            ManagerObject = managerToParse;
            // The chosen manager is now parsed for real; the dry parses above served only to
            // select it.
            Parser = new CommandLineParser(managerToParse, settings);
            Parser.Parse(commandLine, containsExecutable);

            // On errors, usage is written to standard error wrapped at 78 columns and the autorun
            // method is skipped. On success, the autorun method runs only when one is declared.
            if (Parser.HasErrors)
            {
                Console.Error.WriteLine(Parser.UsageInfo.ToString(78, true));
            }
            else
            {
                if (Parser.Info.AutorunMethod != null)
                {
                    Parser.Info.InvokeAutoRun(Parser);
                }
            }
        }

        /// <summary>
        /// Gets the manager object.
        /// </summary>
        /// <value>
        /// The manager object.
        /// </value>
        public object ManagerObject { get; }

        /// <summary>
        /// Gets the parser.
        /// </summary>
        /// <value>
        /// The parser.
        /// </value>
        public CommandLineParser Parser { get; }

        /// <summary>
        /// Gets a value indicating whether success.
        /// </summary>
        public bool Success => Parser?.HasErrors == false;

        /// <summary>
        /// Prints a header built from the first manager's enabled option styles. Then, for each
        /// manager, it parses an empty command line and lists each supported verb next to the
        /// application name. It needs at least one manager, since First throws on an empty array.
        /// </summary>
        private void ShowVerbsUsage(object[] managers, ParserSettings settings)
        {
            var parsers = managers.Select(m => new CommandLineParser(m, settings)).ToList();
            var firstParser = parsers.First();
            var verbUsageInfo = new UsageInfo(new List<KeyValuePair<string, IOption>>(), firstParser.Info.ManagerAttribute.EnabledOptionStyles, firstParser);
            verbUsageInfo.ApplicationInfo = new ApplicationInfo();
            Console.Error.WriteLine(verbUsageInfo.GetHeaderAsString(78));

            Console.Error.WriteLine("Commands:");
            Console.Error.WriteLine();
            foreach (var parser in parsers)
            {
                parser.Parse(string.Empty, false);
                parser.UsageInfo.ToString(78, false);
                foreach (var verb in parser.SupportedVerbs)
                {
                    // A verb whose FullVerb is add prints as two spaces, add left-aligned in 15
                    // columns, a space, and then the application name.
                    var verbCommand = $"  {verb.FullVerb,-15} {parser.UsageInfo.ApplicationInfo.ApplicationName}";
                    Console.Error.WriteLine(verbCommand);
                }

                Console.Error.WriteLine();
            }
        }
    }
}
