/*
 * Parses a command line against the option definitions that AttributeCollector gathers from a
 * manager object, and records the tokens it used, the leftover arguments, the verbs and the errors
 * on the instance. Every public Parse overload turns its input into a string and passes it to
 * ParseEx. ParseEx resets the per-run results, builds a new lexer stack and error list, and runs
 * ParseOptions. Unless this is a dry run, it then checks minimum occurrences and group rules, and
 * runs validations only if no error was reported. ParseOptions reads tokens through a single
 * look-ahead slot (LA1) that GetNextToken clears, so each token is taken exactly once. Static
 * helpers choose among several managers by verb through VerbFactory, or test one manager with a
 * dry parse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Belmeto.CommandLine.Diagnostics;
using Belmeto.CommandLine.Sys;
using Belmeto.CommandLine.Utils;
using Belmeto.CommandLine.Properties;
using NullGuard;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// CommandLine Parser.
    /// </summary>
    public class CommandLineParser
    {
        /// <summary>
        /// Controls the debugging of parser.
        /// </summary>
        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public static bool DebugParser = false;

        /// <summary>
        /// Read once in the constructor from the manager object; it supplies case sensitivity and
        /// the per-manager debug switch.
        /// </summary>
        private readonly CommandLineManagerAttribute _managerAttribute;
        private readonly object _manager;
        private readonly ParserSettings _settings;
        /// <summary>
        /// Verb attributes in the order AttributeCollector returns them; ParseOptions picks the
        /// first one that matches the input.
        /// </summary>
        private readonly CommandLineVerbAttribute[] _verbs;

        /// <summary>
        /// Created on first use of Info and then kept for the life of this parser instance.
        /// </summary>
        private AttributeCollector _info;
        /// <summary>
        /// The whole input of the last parse, read at once so it can be dumped for debugging and
        /// wrapped in an InputReader.
        /// </summary>
        private string _inputString;
        /// <summary>
        /// Replaced with a new list at the start of each parse and null before the first one, so
        /// BulkParsedTokens and ParsedTokens need a parse to have run.
        /// </summary>
        private List<Token> _parsedTokens;
        /// <summary>
        /// Bare value tokens in the order they were met; like the token list, it is rebuilt by
        /// every parse.
        /// </summary>
        private List<string> _remainingArguments;
        private UsageInfo _usageInfo;
        /// <summary>
        /// Backing field for Verbs; each parse sets it to an empty array, and it is filled only
        /// when a verb attribute matches.
        /// </summary>
        private string[] verbs;

        /// <summary>
        /// CommandLineParser cotr
        /// </summary>
        /// <param name="optionManager">Manager object that contains the Option attribute definitions.</param>
        public CommandLineParser(object optionManager)
            : this(optionManager, new ParserSettings()) 
        {
        }

        /// <summary>
        /// CommandLineParser cotr
        /// </summary>
        /// <param name="optionManager">Manager object that contains the Option attribute definitions</param>
        /// <param name="settings"></param>
        public CommandLineParser(object optionManager, ParserSettings settings)
        {
            // Both arguments are dereferenced below or during parsing, so null is rejected here.
            if (optionManager == null)
                throw new ArgumentNullException("optionManager");
            if (settings == null)
                throw new ArgumentNullException("settings");
            this._manager = optionManager;
            this._settings = settings;
            var man = AttributeCollector.GetCommandLineManagerAttribute(optionManager);
            // A debug setting given explicitly on the manager attribute wins over the static
            // DebugParser. The value is fixed at construction, because IsDebugEnabled has no
            // setter.
            if (man.IsDebugEnabledSpecified)
                this.IsDebugEnabled = man.IsDebugEnabled;
            else
                this.IsDebugEnabled = DebugParser;
            this._managerAttribute = man;
            // Verbs are compared ordinally, whatever the culture. A case-sensitive manager keeps case;
            // otherwise case is ignored.
            this.ComparisonType = this.ManagerAttribute.IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            
            // ContainsVerb becomes true as soon as the manager declares at least one verb, and the
            // private ParseEx uses it as the default verb mode.
            this._verbs = AttributeCollector.GetCommandLineManagerVerbs(optionManager);
            this.ContainsVerb = this.SupportedVerbs.Any();
        }

        /// <summary>
        /// The actual verb attribute what was parsed
        /// </summary>
        public CommandLineVerbAttribute ActualVerbAttribute { get; private set; }

        /// <summary>
        /// String contains the parsed tokens, Seperated by ';'.
        /// </summary>
        public string BulkParsedTokens
        {
            // Writes each parsed token as TokenType:Text and joins them with ';', so two tokens
            // give the form "ValueToken:x;OptionNameToken:y".
            get
            {
                return string.Join(";", _parsedTokens.Select(t => string.Format("{0}:{1}", t.TokenType, t.Text))) ??
                       "";
            }
        }

        /// <summary>
        /// Command-line executable path
        /// </summary>
        [AllowNull]
        public string ExecutablePath { get; private set; }

        /// <summary>
        /// Has error during parsing of command-line
        /// </summary>
        public bool HasErrors
        {
            // Errors is replaced by every parse, so this reports only the most recent run.
            get { return this.Errors.Items.Any(); }
        }

        /// <summary>
        /// Manager attribute display current settings on parser.
        /// </summary>
        public CommandLineManagerAttribute ManagerAttribute
        {
            get { return _managerAttribute; }
        }

        /// <summary>
        /// Manager object display current settings on parser.
        /// </summary>
        public object ManagerObject
        {
            get { return _manager; }
        }

        /// <summary>
        /// List of un-parsed argument on command line.
        /// </summary>
        public string[] RemainingArguments
        {
            // Returns a new array, so callers cannot change the internal list.
            get { return this._remainingArguments.ToArray(); }
        }

        /// <summary>
        /// List of parser settings. -- property readonly
        /// </summary>
        public ParserSettings Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// All of the verb atributes. -- property readonly
        /// </summary>
        public CommandLineVerbAttribute[] SupportedVerbs
        {
            get { return _verbs; }
        }

        /// <summary>
        /// The help we give you to fins errors. -- property readonly
        /// </summary>
        public UsageInfo UsageInfo
        {
            // Built on first access from the collected options and the manager's enabled option
            // styles, then cached on the instance.
            get { return _usageInfo ?? (_usageInfo = new UsageInfo(Info.Options, Info.ManagerAttribute.EnabledOptionStyles, this)); }
        }

        /// <summary>
        /// The verbs parsed from the command line.
        /// </summary>
        public string[] Verbs
        {
            get { return verbs; }
            private set { verbs = value; }
        }

        /// <summary>
        /// Set once in the constructor: Ordinal for a case-sensitive manager, OrdinalIgnoreCase
        /// otherwise. CheckVerb uses it to compare verbs.
        /// </summary>
        internal StringComparison ComparisonType { get; }

        internal bool ContainsVerb { get; set; }

        internal Lexer CurrentLexer
        {
            // The lexer on top of the stack. ParseOptions loops while this is non-null.
            get { return this.LexerStack.CurrentLexer; }
        }

        internal Errors Errors { get; private set; }

        /// <summary>
        /// Lazily creates the collector from the manager object and settings. ParseEx touches it
        /// before VerifyMinOccurs reads _info directly.
        /// </summary>
        internal AttributeCollector Info
        {
            get
            {
                if (_info == null)
                    _info = new AttributeCollector(this.ManagerObject, this.Settings);
                return _info;
            }
        }

        internal bool IsDebugEnabled { get; }

        internal LexerStack LexerStack { get; private set; }

        /// <summary>
        /// A read-only wrapper over the live list, so it shows later changes instead of a snapshot.
        /// </summary>
        internal ReadOnlyCollection<Token> ParsedTokens
        {
            get { return _parsedTokens.AsReadOnly(); }
        }

        /// <summary>
        /// One-token look-ahead. The current lexer is read only when the slot on the lexer stack is
        /// empty, so repeated reads return the same token until GetNextToken clears it. A missing
        /// closing quote or an empty option name is reported as a parse error instead of
        /// propagating.
        /// </summary>
        private Token LA1
        {
            get
            {
                try
                {
                    if (LA1Token == null)
                    {
                        LA1Token = this.CurrentLexer.GetNextToken();
                    }
                }
                catch (MissingClosingQuoteException)
                {
                    Errors.ReportError(ParseErrorCodes.MissingClosingQuote,
                        "Missing closing quote for quoted value");
                }
                catch (MissingOptionNameException)
                {
                    Errors.ReportError(
                        ParseErrorCodes.EmptyOptionName,
                        "Empty option name is not allowed");
                    if (LA1 == null)
                        return null;
                }

                return LA1Token;
            }
        }


        /// <summary>
        /// The look-ahead slot lives on LexerStack, so creating a new stack in ParseEx also
        /// discards any token buffered by an earlier parse.
        /// </summary>
        private Token LA1Token
        {
            get { return this.LexerStack.LA1Token; }
            set { this.LexerStack.LA1Token = value; }
        }

        /// <summary>
        /// Finds the manager object by arguments.
        /// </summary>
        /// <param name="verbCommandLineManagers">Can containt verbs.</param>
        /// <returns></returns>
        public static object FindManagerObjectByVerb(object[] verbCommandLineManagers)
        {
            if (verbCommandLineManagers == null)
                throw new ArgumentNullException("verbCommandLineManagers");
            // Uses the process's own command line, which includes the executable, so
            // containsExecutable is passed as true.
            return FindManagerObjectByVerb(verbCommandLineManagers, ParserHelper.GetCommandLineString(), null, true);
        }

        /// <summary>
        /// Finds the manager object by arguments.
        /// </summary>
        /// <param name="verbCommandLineManagers">can containt verbs.</param>
        /// <param name="args">The args.</param>
        /// <param name="settings">Parser settings</param>
        /// <param name="containsExecutable"></param>
        /// <returns></returns>
        public static object FindManagerObjectByVerb(object[] verbCommandLineManagers,
            string[] args, ParserSettings settings, bool containsExecutable = false)
        {
            if (verbCommandLineManagers == null)
                throw new ArgumentNullException("verbCommandLineManagers");
            // Joins the argument array into one command line string with ParserHelper before the
            // verb search.
            return FindManagerObjectByVerb(verbCommandLineManagers, ParserHelper.GetCommandLineString(args), settings, containsExecutable);
        }

        /// <summary>
        /// Finds the manager object by arguments.
        /// </summary>
        /// <param name="input">The input command line string.</param>
        /// <param name="containsExecutable"></param>
        /// <param name="verbCommandLineManagers">can containt verbs.</param>
        /// <returns></returns>
        public static object FindManagerObjectByVerb(string input, bool containsExecutable = true, params object[] verbCommandLineManagers)
        {
            // Always uses default ParserSettings, and treats the first element as the executable
            // unless told otherwise.
            return FindManagerObjectByVerb(verbCommandLineManagers, input, new ParserSettings(), containsExecutable);
        }

        /// <summary>
        /// Finds the manager object by arguments.
        /// </summary>
        /// <param name="verbCommandLineManagers">Can containt verbs.</param>
        /// <param name="input">The input command line string.</param>
        /// <param name="containsExecutable"></param>
        /// <returns></returns>
        public static object FindManagerObjectByVerb(object[] verbCommandLineManagers, string input, ParserSettings settings, bool containsExecutable = true)
        {
            if (verbCommandLineManagers == null)
                throw new ArgumentNullException("verbCommandLineManagers");
            // VerbFactory does the work of matching the input to one of the managers; null
            // settings are replaced with defaults.
            VerbFactory factory = new VerbFactory(verbCommandLineManagers);
            return factory.Find(input, settings ?? new ParserSettings(), containsExecutable);
        }

        /// <summary>
        /// Parses command line in dry mode to see if the command line is valid for specified manager object.
        /// Useful when multiple managers can be specified on a single command line by differentiating the sub command.
        /// It does not throw; it returns only true or false depending on whether the command line can be parsed or not.
        /// </summary>
        /// <param name="manager">The option manager object.</param>
        /// <param name="commandLine">The command line.</param>
        /// <param name="settings">Parser settings</param>
        /// <param name="containsExecutable">Defines if this is a command line without the executable name.</param>
        /// <returns>true if parsing is successful, false otherwise.</returns>
        public static bool IsDryParseSuccess(object manager, string commandLine, ParserSettings settings, bool containsExecutable = true)
        {
            // Runs a dry parse with verb detection decided by the manager's own verbs. Because a
            // dry run skips the min-occurs and group checks, a missing required option does not
            // make it fail; only errors found while matching tokens do.
            var parser = new CommandLineParser(manager, settings);
            using (StringReader sr = new StringReader(commandLine))
            {
                parser.ParseEx(sr, containsExecutable, parser.ContainsVerb, true);
                return !parser.HasErrors;
            }
        }

        /// <summary>
        /// Parses all the managers in dry run mode and return all the parsers.
        /// If errors, they are not reported. Doesn't run validations.
        /// Function used to determine the verb manager to use before the actual run.
        /// </summary>
        /// <param name="verbCommandLineManagers">Can containt verbs.</param>
        /// <param name="input">The input command line string.</param>
        /// <param name="containsExecutable"></param>
        /// <returns>Array of parsers.</returns>
        public static CommandLineParser[] ParseDryAllManagerObjectByVerb(object[] verbCommandLineManagers, string input, ParserSettings settings, bool containsExecutable = true)
        {
            if (verbCommandLineManagers == null)
                throw new ArgumentNullException("verbCommandLineManagers");
            // Each manager gets its own dry parse through VerbFactory; null settings become
            // defaults.
            VerbFactory factory = new VerbFactory(verbCommandLineManagers);
            return factory.ParseDryAll(input, settings ?? new ParserSettings(), containsExecutable);
        }

        /// <summary>
        /// Parse a command line. Leading blanks are skipped. If we are at the end of the line CurrentToken=null.
        /// </summary>
        public void Parse(bool containsExecutable = true)
        {
            // Reads the process's command line, so by default the first token is taken as the
            // executable path.
            this.Parse(ParserHelper.GetCommandLineString(), containsExecutable);
        }

        /// <summary>
        /// Parses the specified command line.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <param name="containsExecutable">
        ///  true if the first element on the command line is the executable name.
        ///  for example a "c:\windows\app.exe -o file.out"
        ///  false the that there is no exe name element in the command line. 
        ///  for example a: "-o file.out"
        ///  </param>
        public void Parse(string commandLine, bool containsExecutable = true)
        {
            // The string is wrapped in a StringReader so that every overload reaches ParseEx
            // through a TextReader.
            using (StringReader sr = new StringReader(commandLine))
            {
                ParseEx(sr, containsExecutable);
            }
        }

        /// <summary>
        /// Parses the specified command line by commandLine arguments.
        /// </summary>
        /// <param name="args">The argument of the command line.</param>
        /// ///  <param name="containsExecutable">
        ///  true if the first element on the command line is the executable name.
        ///  for example a "c:\windows\app.exe -o file.out"
        ///  false the that there is no exe name element in the command line. 
        ///  for example a: "-o file.out"
        ///  </param>
        public void Parse(string[] args, bool containsExecutable = false)
        {
            // Argument arrays normally lack the executable name, so containsExecutable defaults to
            // false here.
            Parse(ParserHelper.GetCommandLineString(args), containsExecutable);
        }

        public void Parse(TextReader input, bool containsExecutable = true)
        {
            // The reader is converted to a command line string by ParserHelper and then re-read
            // through the string overload.
            Parse(ParserHelper.GetCommandLineString(input), containsExecutable);
        }

        /// <summary>
        /// A function that parses a command line string.
        /// </summary>
        /// <param name="input">A command line.</param>
        public void ParseDry(TextReader input, bool containsExecutable, bool containsVerb)
        {
            // Unlike IsDryParseSuccess, the caller chooses verb handling. No option values are set
            // and no post-parse checks run.
            ParseEx(input, containsExecutable, containsVerb, true);
        }

        /// <summary>
        /// Consumes the look-ahead: returns the current LA1 and empties the slot, so the next LA1
        /// read fetches a fresh token. Returns null when the current lexer is exhausted.
        /// </summary>
        internal Token GetNextToken()
        {
            var tmp = LA1;
            LA1Token = null;
            return tmp;
        }

        /// <summary>
        /// Every token the parser acts on passes through here, so ParsedTokens and BulkParsedTokens
        /// show exactly what was used. The prefix only labels the debug dump.
        /// </summary>
        private void AddParsedToken(Token token, string debugPrefix)
        {
            if (IsDebugEnabled)
            {
                token.Dump(string.Format("  {0}: ", debugPrefix ?? "Parsed"));
            }
            this._parsedTokens.Add(token);
        }

        /// <summary>
        /// A negative MaxOccurs means no upper limit. SetCount is the number of occurrences already
        /// counted, so with MaxOccurs 2 and SetCount 2 the next occurrence is rejected. A limit of
        /// 1 gets its own message.
        /// </summary>
        private bool CheckMaxOccurs(Token optionNameToken, IOption option)
        {
            if (option.SetCount >= option.MaxOccurs && option.MaxOccurs >= 0)
            {
                if (option.MaxOccurs == 1)
                    Errors.ReportOptionError(ParseErrorCodes.IllegalCardinality, optionNameToken.Text,
                        CommandLineStrings.Option0MustNotBeSpecifiedMultipleTimes, option.DisplayName);
                else
                    Errors.ReportOptionError(ParseErrorCodes.IllegalCardinality, optionNameToken.Text,
                        CommandLineStrings.Option0MustNotBeSpecifiedMoreThan1Times, option.DisplayName, option.MaxOccurs);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tests a verb without consuming input. It reads from a clone of the lexer, skips the
        /// executable token when present, and collects up to VerbCount value tokens. Each one is
        /// compared with VerbList using ComparisonType. For example, VerbList ["remote","add"]
        /// matches "app remote add -x" but not "app remote -x", because the option token stops
        /// collection early.
        /// </summary>
        private bool CheckVerb(CommandLineVerbAttribute verb, Lexer lexer, bool containsExecutable)
        {
            // A verb with no words can never match.
            if (verb.VerbCount < 1)
                return false;
            var state = lexer.SaveState();
            try
            {
                List<ValueToken> tokens = new List<ValueToken>();
                using (InputReader inputReader = new InputReader())
                {
                    var l = lexer.Clone(inputReader);
                    if (containsExecutable)
                        l.GetNextValueToken();
                    for (int i = 0; i < verb.VerbCount; i++)
                    {
                        var vt = l.GetNextToken() as ValueToken;
                        if (vt == null)
                            break;
                        tokens.Add(vt);
                    }
                }
                if (tokens.Count < verb.VerbCount)
                    return false;
                for (int i = 0; i < verb.VerbCount; i++)
                {
                    var t = tokens[i];
                    var s = verb.VerbList[i];
                    // Any single word that differs rejects this verb, and ParseOptions then tries
                    // the next attribute.
                    if (!string.Equals(t.Value, s, ComparisonType))
                        return false;
                }
                return true;
            }
            catch (ParseException)
            {
                // A lexer error while looking ahead only means this verb does not match; the main
                // parse will report the error itself.
                return false;
            }
            finally
            {
                // Restoring the saved state leaves the main lexer at the same position whatever
                // the outcome, so the next verb check and the real parse start from the same
                // point.
                lexer.LoadState(state);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void DebugInput(string input)
        {
            // When debugging is on, the whole input is tokenized by a separate lexer purely for
            // display. The real parse does not depend on it.
            if (IsDebugEnabled)
            {
                input.Dump("Start Parsing: ");
                using (InputReader sr = new InputReader(input))
                {
                    Lexer lexer = new Lexer(sr, this.Settings.EscapeCharacters, this.Settings.Quotations, this.Settings.AssignmentCharacters);
                    "Tokenized result:".Dump(null);
                    Token token;
                    try
                    {
                        do
                        {
                            token = lexer.GetNextToken();
                            if (token != null)
                            {
                                token.Dump("\t");
                            }
                        } while (token != null);
                    }
                    catch (ParseException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Handles a bare value token that does not belong to an option.
        /// </summary>
        private void HandleRemainingOption(bool dryRun)
        {
            ValueToken token = (ValueToken) this.GetNextToken();
            AddParsedToken(token, "RemainingToken");
            // The value is always recorded as a remaining argument, even when a remain option also
            // takes it.
            this._remainingArguments.Add(token.Value);

            // With no remain options declared, the value is kept only in RemainingArguments.
            if (Info.RemainOptions.Length == 0)
            {
                return;
            }

            foreach (IOption remainOption in Info.RemainOptions)
            {
                // The first remain option, in declaration order, that is still unset or has
                // RemainIndex 0 receives the value. It is matched in remain mode, where the value
                // token itself stands in for the option name.
                if (remainOption.SetCount == 0 || remainOption.RemainIndex == 0)
                {
                    MatchOptionNameEx(remainOption, token, dryRun, true);
                    return;
                }
            }
            // Reached only when remain options exist and none of them qualifies.
            throw new ParseException("Remain with index 0 is not defined!");
        }

        private void MatchOptionName(bool dryRun)
        {
            // The name is looked up by Name, not Text, so the prefix style does not affect the
            // lookup.
            OptionNameToken optionNameToken = (OptionNameToken) this.GetNextToken();

            AddParsedToken(optionNameToken, "OptionName");

            IOption option;
            if (!this.Info.Options.TryGetValue(optionNameToken.Name, out option))
            {
                Errors.ReportOptionError(ParseErrorCodes.UnknownOption, optionNameToken.Text,
                    CommandLineStrings.UnknownOption0, optionNameToken.Name);
                // For an unknown option written with an assignment, the assignment and its value
                // are skipped together, so the value is not later taken as a remaining argument.
                if (LA1 != null && LA1.TokenType == Token.TokenTypes.AssignmentToken)
                    this.SkipTokens(2);
                return;
            }
            MatchOptionNameEx(option, optionNameToken, dryRun, false);
        }
        
        /// <summary>
        /// Applies one option occurrence to its option. The steps are ordered: prohibition check,
        /// required assignment, assignment to a non-value option, default value, consuming the
        /// assignment, missing value, boolean functions, and finally value conversion. Each early
        /// return leaves the tokens positioned for the next loop pass in ParseOptions. In remain
        /// mode, optionNameToken is the value token itself.
        /// </summary>
        private void MatchOptionNameEx(IOption option, Token optionNameToken, bool dryRun, bool remainMode)
        {
            if (option == null)
                throw new ArgumentNullException("option");
            // An assignment token is required to match boolean options without default values.
            bool assignmentTokenRequired = !remainMode && option.RequireExplicitAssignment;

            // Only options already set earlier on the command line can prohibit this one, because
            // SetCount is updated as tokens are processed in order.
            foreach (Option prohibitingOption in option.ProhibitedBy)
            {
                if (prohibitingOption.SetCount > 0)
                {
                    this.Errors.ReportOptionError(
                        ParseErrorCodes.OptionProhibited, optionNameToken?.Text,
                        CommandLineStrings.Option0MayNotBeSpecifiedTogetherWithOption1, option.DisplayName,
                        prohibitingOption.DisplayName);

                    // Skip any value associated witht the option
                    if (LA1?.TokenType == Token.TokenTypes.AssignmentToken)
                        this.SkipTokens(2);
                    else if (option.AcceptsValue)
                    {
                        if (LA1?.TokenType == Token.TokenTypes.ValueToken)
                            this.SkipTokens(1);
                    }
                    return;
                }
            }

            // For an option that needs an explicit assignment and has no default, a missing
            // assignment is an error. SetCount is still incremented so VerifyMinOccurs does not
            // add a second "missing option" error for the same occurrence.
            if (assignmentTokenRequired && !option.HasDefaultValue)
            {
                if (LA1?.TokenType != Token.TokenTypes.AssignmentToken)
                {
                    this.Errors.ReportOptionError(ParseErrorCodes.MissingValue, optionNameToken.Text,
                            CommandLineStrings.MissingRequiredValueForOption0, option.DisplayName);
                    option.SetCount++;
                    return;
                }
            }

            // An option that takes no value cannot be given one, either by assignment or as a
            // remain target. The next token is skipped after the error.
            if (!option.AcceptsValue && (remainMode || LA1?.TokenType == Token.TokenTypes.AssignmentToken))
            {
                this.Errors.ReportOptionError(ParseErrorCodes.AssignmentToNonValueOption, optionNameToken.Text,
                        CommandLineStrings.Option0DoesNotAcceptAValue, option.DisplayName);
                this.SkipTokens(1);
                return;
            }

            // Reached only when the option has a default value, since the earlier check returned
            // otherwise. With no assignment given, the default applies, except in a dry run, which
            // sets no values.
            if (assignmentTokenRequired && LA1?.TokenType != Token.TokenTypes.AssignmentToken)
            {
                if (!dryRun)
                {
                    option.SetDefaultValue();
                }
                return;
            }

            // The assignment token is consumed and recorded, so LA1 now holds the value that
            // follows it.
            if (LA1?.TokenType == Token.TokenTypes.AssignmentToken)
            {
                AddParsedToken(GetNextToken(), "SkipAssignment");
            }

            // As in the assignment case, SetCount is incremented after the error so the occurrence
            // is not also reported as missing.
            if (option.RequiresValue && !remainMode && LA1?.TokenType != Token.TokenTypes.ValueToken)
            {
                this.Errors.ReportOptionError(ParseErrorCodes.MissingValue, optionNameToken.Text,
                        CommandLineStrings.MissingRequiredValueForOption0, option.DisplayName);
                option.SetCount++;
                return;
            }

            // Boolean options with a bool function take no value token. The value comes from the
            // function alone, after the max-occurs check.
            if (option.IsBooleanType && option.BoolFunction != BoolFunction.None)
            {
                if (!CheckMaxOccurs(optionNameToken, option))
                    return;

                switch (option.BoolFunction)
                {
                    case BoolFunction.TrueIfPresent:
                        if (!dryRun)
                        {
                            option.Value = true;
                        }
                        break;
                    case BoolFunction.FalseIfPresent:
                        if (!dryRun)
                        {
                            option.Value = false;
                        }
                        break;
                    case BoolFunction.UsePrefix:
                        // Remain-mode tokens are not OptionNameToken, so the manager's enabled
                        // styles are used instead. "+v" sets true, while a '-' or '/' style sets
                        // false.
                        OptionStyles optionStyle = (optionNameToken as OptionNameToken)?.OptionStyle ??
                                                   this.Info.ManagerAttribute.EnabledOptionStyles;
                        if (!dryRun)
                        {
                            option.Value = OptionStyleManager.IsAllEnabled(optionStyle, OptionStyles.Plus);
                        }
                        break;
                    default:
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentUICulture,
                            CommandLineStrings.
                                InternalErrorUnimplementedBoolFunction0UsedInOption1,
                            option.BoolFunction.ToString(), option.DisplayName));
                }
                return;
            }

            // In remain mode the passed token is the value; otherwise the next value token is
            // consumed.
            if (remainMode || LA1?.TokenType == Token.TokenTypes.ValueToken)
            {
                ValueToken valueToken = 
                    remainMode ? (ValueToken) optionNameToken : (ValueToken) this.GetNextToken();

                AddParsedToken(valueToken, "Value");

                // The value token is already consumed and recorded before the limit is checked, so
                // an over-limit value is dropped instead of becoming a remaining argument.
                if (!CheckMaxOccurs(optionNameToken, option))
                    return;

                try
                {
                    try
                    {
                        if (!dryRun)
                        {
                            option.Value = valueToken.Value;
                        }
                    }
                    catch (System.Reflection.TargetInvocationException tie)
                    {
                        // The value setter can throw through reflection wrapped in
                        // TargetInvocationException. These four inner types are unwrapped so the
                        // catch blocks below can report them as user errors; any other exception
                        // is rethrown unchanged.
                        if(tie.InnerException?.GetType() == typeof(System.FormatException) ||
                                    tie.InnerException?.GetType() == typeof(System.OverflowException) ||
                                    tie.InnerException?.GetType() == typeof(InvalidEnumerationValueException) ||
                                    tie.InnerException?.GetType() == typeof(InvalidOptionValueException))
                            throw tie.InnerException;
                        throw;
                    }
                }
                catch (FormatException)
                {
                    Errors.ReportOptionError(ParseErrorCodes.InvalidFormat,
                        option.DisplayName, CommandLineStrings.InvalidValue0ForOption1, valueToken.Value,
                        option.DisplayName);
                }
                catch (OverflowException)
                {
                    // The message includes the option's MinValue and MaxValue along with the
                    // rejected text.
                    Errors.ReportOptionError(ParseErrorCodes.Overflow,
                        option.DisplayName, CommandLineStrings.ValueFor03OutOfRangeExpectedNumericBetween1And2,
                        option.DisplayName,
                        option.MinValue, option.MaxValue, valueToken.Value);
                }
                catch (InvalidEnumerationValueException)
                {   
                    // Lists the valid values: every item but the last is quoted and followed by ",
                    // ", and the last is formatted with LastItemOfExclusiveList. For a, b, c this
                    // gives "\"a\", \"b\", " followed by the formatted c. An empty enumeration
                    // gives an empty list.
                    Option definingOption = option.DefiningOption;
                    StringBuilder sb = new StringBuilder();
                    using (IEnumerator<string> it = definingOption.ValidEnumerationValues.GetEnumerator())
                    {
                        bool hasNext = it.MoveNext();
                        while (hasNext)
                        {
                            string current = it.Current;
                            hasNext = it.MoveNext();
                            if (hasNext)
                            {
                                sb.Append('\"');
                                sb.Append(current);
                                sb.Append("\", ");
                            }
                            else
                                sb.Append(string.Format(CultureInfo.CurrentUICulture, CommandLineStrings.LastItemOfExclusiveList, current));
                        }
                        Errors.ReportOptionError(ParseErrorCodes.InvalidFormat,
                            option.DisplayName, CommandLineStrings.InvalidValue0ForOption1TheValueMustBeOneOf2,
                            valueToken.Value, option.DisplayName, sb.ToString());
                    }
                }
                catch (InvalidOptionValueException ex)
                {
                    // The message holds the default text, the exception message, or both joined by
                    // "; ", depending on IncludeDefaultMessage and whether the message is empty.
                    StringBuilder sb = new StringBuilder();
                    if (ex.IncludeDefaultMessage)
                    {
                        // With IncludeDefaultMessage set and the message "must be positive", the
                        // result reads: The value "x" is not valid for option "n"; must be
                        // positive.
                        sb.Append(string.Format(CultureInfo.CurrentUICulture, "The value \"{0}\" is not valid for option \"{1}\"", valueToken.Value,
                            option.DisplayName));
                    }
                    if(!string.IsNullOrEmpty(ex.Message))
                    {
                        if (ex.IncludeDefaultMessage)
                            sb.Append("; ");
                        sb.Append(ex.Message);
                    }
                    Errors.ReportOptionError(ParseErrorCodes.InvalidValue, option.DisplayName, sb.ToString());
                }
            }
        }

        private void ParseEx(TextReader input, bool containsExecutable)
        {
            // Used by the public Parse overloads: verbs are detected whenever the manager declares
            // any, and values are actually set.
            this.ParseEx(input, containsExecutable, ContainsVerb, false);
        }

        /// <summary>
        /// Runs one complete parse. All per-run state is rebuilt here, so the same parser instance
        /// can be reused.
        /// </summary>
        private void ParseEx(TextReader inputReader, bool containsExecutable, bool containsVerb, bool dryRun)
        {
            // Results of a previous parse are cleared first, so a run that fails early never shows
            // old verbs or paths.
            Verbs = new string[] { };
            ActualVerbAttribute = null;
            ExecutablePath = null;

            // The input is read in full, because both the debug dump and the InputReader need the
            // whole string.
            _inputString = inputReader.ReadToEnd();
            DebugInput(_inputString);
            using (InputReader input = new InputReader(_inputString))
            {
                try
                {
                    // Marks the shared settings as being in use by a parse; the finally block
                    // clears the flag even when parsing throws.
                    this.Settings.IsParsing = true;
                    this.LexerStack = new LexerStack(this.Errors);
                    Lexer lexer = new Lexer(input, this.Settings.EscapeCharacters, this.Settings.Quotations,
                        this.Settings.AssignmentCharacters);
                    this.LexerStack.Push(lexer, null);
                    // A new Errors collection per parse means HasErrors reflects only this run.
                    Errors = new Errors(this, LexerStack);
                    this._remainingArguments = new List<string>();
                    this._parsedTokens = new List<Token>();
                    // The root lexer starts with the option styles the manager enables; an
                    // end-of-options token can later switch them off.
                    CurrentLexer.EnabledOptionStyles = Info.ManagerAttribute.EnabledOptionStyles;
                    this.ParseOptions(containsExecutable, containsVerb, dryRun);
                    // Min-occurs is checked before group requirements, so errors are reported in
                    // that order.
                    // A dry run sets no values and so counts none: it skips both.
                    if (!dryRun)
                    {
                        this.VerifyMinOccurs();
                        this.VerifyGroupRequirements();
                    }
                    if (this.IsDebugEnabled)
                    {
                        Info.DebugString().Dump("Info: ");
                    }
                    // Validations run only on a clean, non-dry parse, so they can assume every
                    // option value has been set.
                    if (!HasErrors && !dryRun)
                        Info.InvokeValidations(this);
                }
                finally
                {
                    this.Settings.IsParsing = false;
                }
            }
        }

        /// <summary>
        /// Consumes tokens in three phases: the executable, the verb words, then options and values
        /// until every lexer on the stack is exhausted.
        /// </summary>
        private void ParseOptions(bool containsExecutable, bool containsVerb, bool dryRun)
        {
            //'Parse the first value on the command line; This is the name of the
            //'executable.
            if (containsExecutable)
            {
                // The first token is read as a value even if it looks like an option.
                // ExecutablePath stays null for empty input.
                ValueToken token = this.CurrentLexer.GetNextValueToken();
                if (token != null)
                    AddParsedToken(token, "Exe");
                ExecutablePath = token?.Value;
            }

            Verbs = new string[] { };
            ActualVerbAttribute = null;
            if (containsVerb)
            {
                try
                {
                    // Asking for verb parsing on a manager without verb attributes is reported
                    // through the same error path as a missing verb.
                    if(SupportedVerbs.Length<1)
                        throw new VerbException(string.Format("{0} not specified but {1} is true!",
                            nameof(CommandLineVerbAttribute),
                            nameof(containsVerb)));
                    // CheckVerb leaves the lexer untouched, so every attribute is tested against
                    // the same position, and the first match in SupportedVerbs order wins.
                    var verb = SupportedVerbs.FirstOrDefault(va => this.CheckVerb(va, this.CurrentLexer, containsExecutable));
                    if (verb == null)
                    {
                        // No verb matched: one token is consumed only to choose a more specific
                        // error message.
                        var token = this.GetNextToken();
                        if (token != null)
                            AddParsedToken(token, "Verb");
                        if(token==null)
                            throw new VerbException("Verb is missing from command line!", SupportedVerbs);
                        if (!(token is ValueToken))
                            throw new VerbException(
                                string.Format("Verb expected the first item in command line, but {0} found!",
                                    token.Text),
                                SupportedVerbs);
                        throw new VerbException("Verb not found!", SupportedVerbs);
                    }
                    ActualVerbAttribute = verb;
                    var list = new List<string>();
                    // The matched verb's words are consumed for real. The casts hold because
                    // CheckVerb has just seen VerbCount value tokens at this position.
                    for (int i = 0; i < this.ActualVerbAttribute.VerbCount; i++)
                    {
                        ValueToken verbToken = (ValueToken) this.GetNextToken();
                        AddParsedToken(verbToken, "Verb");
                        list.Add(verbToken.Value);
                    }
                    Verbs = list.ToArray();
                }
                catch (VerbException vex)
                {
                    // A verb failure is reported as a missing required option. All remaining
                    // tokens on every lexer are then drained so no options are matched. ParseEx
                    // still runs its post-parse checks afterwards.
                    Errors.ReportError(ParseErrorCodes.MissingRequiredOption, vex.Message);

                    while (this.CurrentLexer != null)
                    {
                        if (this.LA1 == null && !LexerStack.Pop())
                            break;
                        while (GetNextToken() != null)
                        {
                        }
                    }
                    return;
                }
            }

            //'Loop through all tokens until the end of the command line is reached -or-
            //'the terminator token (end of options token) is found.
            //'Parse all options on command line.
            while (this.CurrentLexer != null)
            {
                // When the current lexer runs out, the stack is popped to resume the enclosing
                // lexer. Parsing stops only when nothing is left to pop.
                if (LA1 == null && !this.LexerStack.Pop())
                    break;
                Token currentToken = LA1;
                if (this.IsDebugEnabled)
                {
                    currentToken.Dump("Parsing loop: ");
                }
                switch (currentToken.TokenType)
                {
                    case Token.TokenTypes.ValueToken:
                        HandleRemainingOption(dryRun);
                        break;
                    case Token.TokenTypes.AssignmentToken:
                        // An assignment with no option name before it is reported and skipped.
                        Errors.ReportError(ParseErrorCodes.UnexpectedAssignment,
                            "unexpected '{0}' character on command line",
                            ((AssignmentToken) currentToken).AssignmentCharacter);
                        this.SkipTokens(1);
                        break;
                    case Token.TokenTypes.OptionNameToken:
                        MatchOptionName(dryRun);
                        break;
                    case Token.TokenTypes.EndToken:
                        //'Adjust parsing to skip over the "--" that was just received.
                        //'Disable all option styles.
                        CurrentLexer.EnabledOptionStyles = OptionStyles.None;
                        this.SkipTokens(1);
                        break;
                    case Token.TokenTypes.OptionFileToken:
                        // Option-file tokens produce only a console warning and are skipped.
                        ConsoleMessage.Warning.WriteLine("@ modifier not supported yet!");
                        this.SkipTokens(1);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Discards up to count tokens through the look-ahead, stopping early at the end of the
        /// current lexer.
        /// </summary>
        private bool SkipTokens(int count)
        {
            while (count-- > 0 && this.GetNextToken() != null)
            {
            }
            return count == 0;
        }

        private void VerifyGroupRequirements()
        {
            // Each group is checked on its own, so one parse can report errors from several
            // groups.
            foreach (var group in this.Info.OptionGroups)
            {
                int count = 0;

                // Set options are counted only when the group has a requirement, because None
                // needs no count.
                if (group.Require != OptionGroupRequirement.None)
                {
                    foreach (var item in group.Options)
                    {
                        if (item.Value.SetCount > 0)
                            count++;
                    }
                }

                switch (group.Require)
                {
                    case OptionGroupRequirement.AtMostOne:
                        // For example, two set options in an AtMostOne group give count 2, which
                        // is reported.
                        if (count > 1)
                        {
                            Errors.ReportError(ParseErrorCodes.IllegalCardinality,
                                CommandLineStrings.AtMostOneOfTheOptions0MayBeSpecifiedAtOnce,
                                group.GetOptionNamesAsString());
                        }
                        break;

                    case OptionGroupRequirement.AtLeastOne:
                        if (count < 1)
                        {
                            Errors.ReportError(ParseErrorCodes.IllegalCardinality,
                                CommandLineStrings.AtLeastOneOfTheOption0MustBeSpecified,
                                group.GetOptionNamesAsString());
                        }
                        break;

                    case OptionGroupRequirement.ExactlyOne:
                        if (count == 0)
                        {
                            Errors.ReportError(ParseErrorCodes.MissingRequiredOption,
                                CommandLineStrings.OneOfTheOptions0MustBeSpecified,
                                group.GetOptionNamesAsString());
                        }
                        else if (count > 1)
                        {
                            Errors.ReportError(ParseErrorCodes.MissingRequiredOption,
                                CommandLineStrings.OnlyOneOfTheOptions0MayBeSpecified,
                                group.GetOptionNamesAsString());
                        }
                        break;

                    case OptionGroupRequirement.All:
                        // All requires the count of set options to equal the group's total; one
                        // unset member is enough to fail.
                        if (count != group.Options.Count)
                        {
                            Errors.ReportError(ParseErrorCodes.MissingRequiredOption,
                                CommandLineStrings.AllOfTheOptions0MustBeSpecified,
                                group.GetOptionNamesAsString());
                        }
                        break;

                    case OptionGroupRequirement.None:
                        break;

                    default:
                        throw new InvalidOperationException(
                            CommandLineStrings.InternalErrorNonImplementedGroupRequirementSpecified);
                }
            }
        }

        /// <summary>
        /// Reports options used fewer times than MinOccurs. It reads _info directly, which ParseEx
        /// has already created through Info.
        /// </summary>
        private void VerifyMinOccurs()
        {
            foreach (KeyValuePair<string, IOption> item in _info.Options)
            {
                // Aliases share their defining option, so skipping them checks each option only
                // once.
                if (!item.Value.IsAlias)
                {
                    Option o = (Option) item.Value;
                    if (o.MinOccurs > o.SetCount)
                    {
                        // With SetCount 0 the option is reported as missing. With MinOccurs 3,
                        // MaxOccurs 3 and SetCount 1, the "exactly" message is used. With
                        // MinOccurs 2, MaxOccurs 5 and SetCount 1, the "at least" message is used.
                        if (o.SetCount == 0)
                            Errors.ReportOptionError(ParseErrorCodes.MissingRequiredOption, o.DisplayName,
                                CommandLineStrings.MissingRequiredOption0, o.DisplayName);
                        else if (o.MinOccurs == o.MaxOccurs)
                            Errors.ReportOptionError(ParseErrorCodes.IllegalCardinality, o.DisplayName,
                                CommandLineStrings.Only0OccurenceSOfOption1FoundItMustBeSpecifiedExactly2TimeS, o.SetCount,
                                o.DisplayName, o.MinOccurs);
                        else
                            Errors.ReportOptionError(ParseErrorCodes.IllegalCardinality, o.DisplayName,
                                CommandLineStrings.Only0OccurenceSOfOption1FoundItMustBeSpecifiedAtLeast2TimeS, o.SetCount,
                                o.DisplayName, o.MinOccurs);
                    }
                }
            }
        }
    }
}
