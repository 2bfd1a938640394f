/*
 * Reads the command-line setup declared by attributes on an option-manager object and builds the
 * option table a parser works from. The constructor runs a fixed sequence. It reads the manager
 * attribute first, because its case setting fixes the name comparer that later collections use. It
 * then gathers autorun and validation methods, and then option groups, which each option needs
 * when it is created. Next it turns each attributed member into an option with alias entries and
 * prohibition links, and it resolves those links last, once every name exists. Static caches keep
 * one lazily loaded type list per assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Belmeto.CommandLine.Utils;
namespace Belmeto.CommandLine
{
    internal class AttributeCollector
    {
        #region Public

        #region Methods

        /// <summary>
        /// Returns the concrete autorun target types of the assembly, filtered from the shared
        /// per-assembly type cache.
        /// </summary>
        public static Type[] GetAutorunTypes(Assembly assembly)
        {
            return GetTypes(AutorunTypes, assembly, IsAutorunType);
        }

        /// <summary>
        /// Reads attributes through the class hierarchy (inherit true). Exactly one manager
        /// attribute must be present; none or several throw AttributeException.
        /// </summary>
        public static CommandLineManagerAttribute GetCommandLineManagerAttribute(object optionManager)
        {
            if (optionManager == null)
                throw new ArgumentNullException("optionManager");

            var attrList = optionManager.GetType().GetCustomAttributes(true).OfType<CommandLineManagerAttribute>().ToList();

            if (!attrList.Any())
                throw new AttributeException(String.Format("{0} not specified!", typeof(CommandLineManagerAttribute).Name));
            if (attrList.Count > 1)
                throw new AttributeException(String.Format("Too many {0} specified!", typeof(CommandLineManagerAttribute).Name));

            return attrList.First();
        }

        /// <summary>
        /// Only checks that at least one manager attribute exists. It then returns the verb
        /// attributes, with duplicates removed by the verb comparer, so a higher VerbCount comes
        /// first and ties are ordered by FullVerb.
        /// </summary>
        public static CommandLineVerbAttribute[] GetCommandLineManagerVerbs(object optionManager)
        {
            if (optionManager == null)
                throw new ArgumentNullException("optionManager");

            var customAttributes = optionManager.GetType().GetCustomAttributes(true);

            var attrList = customAttributes.OfType<CommandLineManagerAttribute>().ToList();

            if (!attrList.Any())
                throw new AttributeException(String.Format("{0} not specified!", typeof(CommandLineManagerAttribute).Name));

            return
                customAttributes.OfType<CommandLineVerbAttribute>()
                    .Distinct(CommandLineVerbAttribute.Comparer)
                    .OrderByDescending(v => v.VerbCount)
                    .ThenBy(v => v.FullVerb)
                    .ToArray();
        }

        public static Type[] GetManagerTypes(Assembly assembly)
        {
            return GetTypes(ManagerTypes, assembly, IsManagerType);
        }

        /// <summary>
        /// The first call for an assembly stores a Lazy that wraps Assembly.GetTypes, so the scan
        /// runs at most once per cache and assembly. If GetOrAdd races, the Lazy that loses is
        /// never evaluated. The cache holds all types, and the predicate is applied again on every
        /// call. A failure from GetTypes is cached by the Lazy and rethrown on later calls.
        /// </summary>
        public static Type[] GetTypes(ConcurrentDictionary<Assembly, Lazy<Type[]>> cacheDictionary, Assembly assembly, Func<Type, bool> predicate)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

// ReSharper disable UseIndexedProperty
            return cacheDictionary.GetOrAdd(assembly, key => new Lazy<Type[]>(() => key.GetTypes())).Value.Where(predicate).ToArray();
// ReSharper restore UseIndexedProperty
        }

        /// <summary>
        /// Builds a multi-line diagnostic dump of the manager type, every entry in Options (aliases
        /// included, in key order), the number of remaining options and the autorun target type.
        /// </summary>
        public string DebugString()
        {
            var res = new StringBuilder();
            res.AppendLine(String.Format("Manager: {0}", _optionManager.GetType().FullName));
            res.AppendLine(String.Format("Options: [{0}]", Options.Count));

            foreach (var o in Options)
            {
                var opt = o.Value;
                // Remaining-option names begin with a NUL character, so they are printed as
                // {remain:rest}; for example "\0files" shows as {remain:files}.
                var name = opt.Name.StartsWith('\0') ? "{remain:" + opt.Name.Substring(1) + "}" : opt.Name;
                var details = String.Format("Name={0}, IsAlias={1}, IsRemaininigOption={2}, AcceptsValue={3}, HasDefaultValue={4},",
                                         name, opt.IsAlias, opt.IsRemainingOption, opt.AcceptsValue, opt.HasDefaultValue) +
                            String.Format("\n\t\tDescription={0}, MinOccurs={1}, MaxOccurs={2}, MinValue={3}, MaxValue={4}, IsBooleanType={5}, ",
                                          opt.Description, opt.MinOccurs, opt.MaxOccurs, opt.MinValue, opt.MaxValue, opt.IsBooleanType) +
                            String.Format("\n\t\tIsNumericalType={0}, IsIntegralType={1}, IsDecimalType={2}, IsFloatingPointType={3}",
                                          opt.IsNumericalType, opt.IsIntegralType, opt.IsDecimalType, opt.IsFloatingPointType) +
                            String.Format("\n\t\tUsageCount: {0}",
                                          opt.SetCount);
                res.AppendLine(String.Format("{0}: {1} ", opt.GetType().Name, details));
            }

            res.AppendLine(String.Format("RemainOptions: {0}", RemainOptions.Length));
            // Prints an empty value when no external autorun type supplied the autorun member.
            res.AppendLine(String.Format("AutorunTargetType: {0}", AutorunTargetType?.FullName));
            return res.ToString();
        }

        /// <summary>
        /// Invokes the single collected autorun member on the manager, passing the target type so
        /// that a constructor or method of an external autorun type can be reached. A second call
        /// throws. The flag is set only after Invoke returns, so if the autorun throws, a later
        /// call still runs it.
        /// </summary>
        public object InvokeAutoRun(CommandLineParser parser)
        {
            if (AutorunInvoked)
                throw new Exception("Multiple autorun invoke not supported!");

            var res = AutorunMethod.Invoke(_optionManager, AutorunTargetType, parser);
            AutorunInvoked = true;
            return res;
        }

        /// <summary>
        /// Runs the manager's validation methods one by one, in the order reflection returned them;
        /// the null and empty checks only skip the loop.
        /// </summary>
        public void InvokeValidations(CommandLineParser parser)
        {
            if (ValidationMethods == null)
                return;
            if (ValidationMethods.Length == 0)
                return;

            foreach (var method in ValidationMethods)
                InvokeValidation(parser, _optionManager, method);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Becomes true only after InvokeAutoRun has returned without throwing.
        /// </summary>
        public bool AutorunInvoked { get; private set; }

        /// <summary>
        /// Null when neither the manager nor any matching autorun type declares an autorun member.
        /// </summary>
        public AutorunMethodInfo AutorunMethod { get; private set; }

        public CommandLineManagerAttribute ManagerAttribute { get; private set; }

        /// <summary>
        /// Ordered and deduplicated by group Id through OptionNameComparer.
        /// </summary>
        public SortedSet<OptionGroup> OptionGroups { get; private set; }

        public OptionNameComparer OptionNameComparer { get; private set; }

        /// <summary>
        /// Holds real options and alias entries together, keyed by name under the manager's case
        /// rule; IsAlias tells them apart.
        /// </summary>
        public SortedDictionary<string, IOption> Options { get; private set; }

        /// <summary>
        /// Non-alias remaining options ordered by RemainIndex, with index 0 placed after all the
        /// others.
        /// </summary>
        public IOption[] RemainOptions { get; private set; }

        public MethodBase[] ValidationMethods { get; private set; }

        #endregion

        #endregion

        #region Internal

        #region Methods

        internal static bool IsAutorunMethod(MethodBase arg)
        {
            return arg.GetCustomAttributes(typeof(CommandLineAutorunMethodAttribute), true).Any();
        }

        /// <summary>
        /// Abstract types are excluded; the attribute may come from the type itself or, with
        /// inherit true, from a base class.
        /// </summary>
        internal static bool IsAutorunType(Type arg)
        {
            return !arg.IsAbstract && arg.GetCustomAttributes(typeof(CommandLineAutorunTargetAttribute), true).Any();
        }

        internal static bool IsManagerType(Type arg)
        {
            return !arg.IsAbstract && arg.GetCustomAttributes(typeof(CommandLineManagerAttribute), true).Any();
        }

        internal static bool IsValidationMethod(MethodBase arg)
        {
            return arg.GetCustomAttributes(typeof(CommandLineValidationAttribute), true).Any();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only when the first autorun member found belongs to an external autorun type; it
        /// stays null when the manager supplies the member.
        /// </summary>
        private Type AutorunTargetType { get; set; }

        #endregion

        #endregion

        #region Protected

        #region Fields

        /// <summary>
        /// One cache per kind of lookup, shared by all instances and threads, keyed by assembly and
        /// never cleared.
        /// </summary>
        protected static ConcurrentDictionary<Assembly, Lazy<Type[]>> AutorunTypes = new ConcurrentDictionary<Assembly, Lazy<Type[]>>();
        protected static ConcurrentDictionary<Assembly, Lazy<Type[]>> ManagerTypes = new ConcurrentDictionary<Assembly, Lazy<Type[]>>();

        #endregion

        #endregion

        #region Private

        #region Constructors

        /// <summary>
        /// If any step throws, IsParsing on the settings is left unchanged, because it is set only
        /// after every collection step succeeds.
        /// </summary>
        public AttributeCollector(object optionManager, ParserSettings parserSettings)
        {
            #region Checks & Set Properties

            if (optionManager == null)
                throw new ArgumentNullException("optionManager");
            if (parserSettings == null)
                throw new ArgumentNullException("parserSettings");
            
            _optionManager = optionManager;
            _numberFormatInfo = parserSettings.NumberFormatInfo;

            #endregion

            _managerType = optionManager.GetType();
            _classAttributes = _managerType.GetCustomAttributes(true);

            CollectManagerAttribute();
            // Created only here, because OptionNameComparer is still null until
            // CollectManagerAttribute has run.
            _prohibitions = new Dictionary<string, SortedSet<string>>(OptionNameComparer);
            CollectAutoRunMethods();
            CollectValidationMethods();
            // Groups must exist before HandleMembers, since each Option receives OptionGroups when
            // it is created.
            CollectOptionGroupAttribute();
            HandleMembers();
            // Runs last so that every option and alias named in a prohibition is already in
            // Options.
            EnforceProhibits();

            parserSettings.IsParsing = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Candidates are the manager's instance methods of any visibility, plus the public
        /// constructors and public methods of each autorun type in the manager's assembly whose
        /// target attribute names this manager type. The result holds at most one member: a total
        /// above one throws.
        /// </summary>
        private void CollectAutoRunMethods()
        {
            var applicationAssembly = _optionManager.GetType().Assembly;

            var autorunMethods = new List<MethodBase>();

            // collect autorun methods of manager execution type
            var managerAutorunMethods = _managerType
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(IsAutorunMethod)
                    .ToArray();
            autorunMethods.AddRange(managerAutorunMethods);

            // Assigned only while the candidate list is still empty, so it records the type of the
            // first external candidate and stays null when the manager has one.
            Type autorunTargetType = null;

            var autorunTypes = GetAutorunTypes(applicationAssembly);
            foreach (var autorunType in autorunTypes)
            {
                // A type may carry several target attributes. A match requires ManagerType to
                // equal the manager's exact runtime type, so a target bound to a base class does
                // not match a derived manager.
                var commandLineAutorunTargetAttribute = autorunType.GetAttributes<CommandLineAutorunTargetAttribute>(true).FirstOrDefault(a => a.ManagerType == _managerType);
                if (commandLineAutorunTargetAttribute != null)
                {
                    // collect autorun constructors in execution class
                    var execTypesCtors = autorunType
                        .GetConstructors()
                        .Where(IsAutorunMethod)
                        .ToArray();
                    if (execTypesCtors.Any())
                    {
                        if (!autorunMethods.Any())
                            autorunTargetType = autorunType;

                        autorunMethods.AddRange(execTypesCtors);
                    }

                    // collect autorun methods in execution class
                    var execTypesMethods = autorunType
                        .GetMethods()
                        .Where(IsAutorunMethod)
                        .ToArray();
                    if (execTypesMethods.Any())
                    {
                        if (!autorunMethods.Any())
                            autorunTargetType = autorunType;

                        autorunMethods.AddRange(execTypesMethods);
                    }
                }
            }

            // For example, one marked method on the manager plus one marked constructor on a
            // target type gives two candidates, and construction fails here.
            if (autorunMethods.Count > 1)
                throw new AttributeException(String.Format("Multiple Autorun Attribute Detection for type {0}", _managerType.FullName));

            AutorunMethod = autorunMethods.Any() ? new AutorunMethodInfo(autorunMethods.First(), _managerType) : null;
            AutorunTargetType = autorunTargetType;
        }

        private void CollectManagerAttribute()
        {
            // Throws unless exactly one manager attribute exists, which stops construction before
            // anything else is collected.
            ManagerAttribute = GetCommandLineManagerAttribute(_optionManager);

            // The attribute's IsCaseSensitive decides how option names, alias names, group Ids and
            // forward prohibition keys compare from here on.
            OptionNameComparer = new OptionNameComparer(ManagerAttribute.IsCaseSensitive);
        }

        /// <summary>
        /// Each option attribute on a member yields its own option, so a member with two attributes
        /// becomes two options. The option is registered before its aliases so they can point to
        /// it.
        /// </summary>
        private void CollectOptionAttribute(MemberInfo member, CommandLineOptionAttribute optionAttr)
        {
            var option = CreateOption(member, optionAttr);
            HandleBoolFunction(member, optionAttr, option);
            HandleAliases(member, optionAttr, option);
            CreateProhibits(optionAttr, option);
        }

        private void CollectOptionGroupAttribute()
        {
            var attributes = _classAttributes.OfType<CommandLineOptionGroupAttribute>().ToList();
            // Ids are checked first because the group set is ordered and compared by Id.
            if (attributes.Any(a => String.IsNullOrEmpty(a.Id)))
                throw new AttributeException(typeof(CommandLineOptionGroupAttribute), _managerType, "invalid Id of group; Id must not be null or empty");

            // A group whose RequireExplicitAssignment is null inherits the manager attribute's
            // value.
            var groups = attributes.Select(g => new OptionGroup(g.Id, g.Name, g.Description, g.Require, g.RequireExplicitAssignment ?? ManagerAttribute.RequireExplicitAssignment, OptionNameComparer)).ToList();
            OptionGroups = new SortedSet<OptionGroup>(OptionNameComparer);
            foreach (var group in groups)
            {
                // Add returns false for an Id equal under the comparer, such as "io" and "IO" with
                // case-insensitive names, and that is reported as a redefinition.
                if (!OptionGroups.Add(group))
                    throw new AttributeException(
                        typeof(CommandLineOptionGroupAttribute), _managerType,
                        string.Format(CultureInfo.CurrentUICulture,
                            "Redefinition of group with id \"{0}\"({1})", 
                            group.Id,
                            OptionNameComparer.IsCaseSensitive ? "using case sensitive names" : "using case insensitive names")
                            );
            }
        }

        /// <summary>
        /// Searches only the manager's own instance methods of any visibility; unlike autorun
        /// collection, no other types are scanned.
        /// </summary>
        private void CollectValidationMethods()
        {
            var validationMethods = new List<MethodBase>();

            // collect validation methods of manager type
            var managerValidationMethods = _managerType
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(IsValidationMethod)
                    .ToArray();
            validationMethods.AddRange(managerValidationMethods);

            ValidationMethods = validationMethods.ToArray();
        }

        /// <summary>
        /// Registers the option under option.Name. A name equal under the comparer to one already
        /// present, alias or real, throws.
        /// </summary>
        private Option CreateOption(MemberInfo member, CommandLineOptionAttribute optionAttr)
        {
            var option = new Option(optionAttr, member, _optionManager, OptionGroups, _numberFormatInfo);
            if (Options.ContainsKey(option.Name))
                throw new AttributeException(
                        typeof(CommandLineOptionGroupAttribute), _managerType,
                        string.Format(CultureInfo.CurrentUICulture,
                            "Redefinition of command line option with parameter name \"{0}\" ({1})",
                            option.DisplayName,
                            OptionNameComparer.IsCaseSensitive ? "using case sensitive names" : "using case insensitive names")
                            );
            Options.Add(option.Name, option);
            return option;
        }

        /// <summary>
        /// Splits Prohibits on spaces, commas and semicolons, so "a, b;c" gives a, b and c. It then
        /// records the link both ways: option x with Prohibits "y" yields x→{y} and y→{x}. Names
        /// are not checked against Options until EnforceProhibits.
        /// </summary>
        private void CreateProhibits(CommandLineOptionAttribute optionAttr, Option option)
        {
            if (optionAttr.Prohibits != null)
            {
                var prohibitions = optionAttr.Prohibits
                                    .Split(Separators, StringSplitOptions.RemoveEmptyEntries)
                                    .Select(s => s.Trim())
                                    .Where(s => !String.IsNullOrEmpty(s))
                                    .ToArray();

                if (!_prohibitions.ContainsKey(option.Name))
                    _prohibitions.Add(option.Name, new SortedSet<string>(OptionNameComparer));

                // Adding to a SortedSet ignores existing entries; the Contains check makes that
                // explicit.
                var p = _prohibitions[option.Name];
                foreach (var prohibition in prohibitions)
                    if (!p.Contains(prohibition))
                        p.Add(prohibition);

                foreach (var prohibition in prohibitions)
                {
                    if (!_prohibitions.ContainsKey(prohibition))
                        _prohibitions.Add(prohibition, new SortedSet<string>());

                    _prohibitions[prohibition].Add(option.Name);
                }
            }
        }

        /// <summary>
        /// For each key with a non-empty set, resolves the key to its real option and adds that
        /// option to the ProhibitedBy list of each named option, also resolved through aliases.
        /// Since both directions were recorded, a single Prohibits "y" on x puts x into
        /// y.ProhibitedBy and y into x.ProhibitedBy.
        /// </summary>
        private void EnforceProhibits()
        {
            // Build inverse prohibitions so that when we call IsProhibited in the validation,
            //  the other options prohibited names are in the prohibitions.
            foreach (var optionProhibitions in _prohibitions)
            {
                if ((optionProhibitions.Value != null) && (optionProhibitions.Value.Count > 0))
                {
                    IOption option;
                    if (!Options.TryGetValue(optionProhibitions.Key, out option))  // If we don't find the option, throw an internal error.
                        throw new InvalidOperationException("Internal error; option specified in prohibition does not exist");

                    Option opt;
                    if (option.IsAlias)
                        opt = option.DefiningOption;
                    else
                        opt = (Option)option;

                    foreach (var prohibitedOptionName in optionProhibitions.Value)
                    {
                        IOption prohibitedOption;
                        if (!Options.TryGetValue(prohibitedOptionName, out prohibitedOption))
                            throw new AttributeException(
                                String.Format(CultureInfo.CurrentUICulture,
                                    "Undefined option \"{0}\" referenced from prohibition section of option \"{1}\"",
                                    prohibitedOptionName,
                                    opt.DisplayName));

                        // Aliases collapse to their defining option, so ProhibitedBy holds only
                        // real options. The Contains check keeps a pair from being added twice
                        // when several names lead to it.
                        if (prohibitedOption.IsAlias)
                            prohibitedOption = prohibitedOption.DefiningOption;

                        if (!prohibitedOption.ProhibitedBy.Contains(opt))
                            prohibitedOption.ProhibitedBy.Add(opt);
                    }
                }
            }
        }

        /// <summary>
        /// Each alias from the separated list becomes an OptionAlias entry in Options that points
        /// at the option, and is recorded on the option as well. A name already used by any option
        /// or alias throws.
        /// </summary>
        private void HandleAliases(MemberInfo member, CommandLineOptionAttribute optionAttr, Option option)
        {
            if (optionAttr.Aliases != null)
                foreach (var a in optionAttr.Aliases.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (Options.ContainsKey(a))
                        throw new AttributeException(
                            typeof(CommandLineOptionAttribute), member,
                            String.Format(CultureInfo.CurrentUICulture,
                                "Alias name \"{0}\" is already in use by another option", a)
                                );

                    // With UsePrefix and the Group style both active, only single-character
                    // aliases are allowed; "v" passes and "vv" throws.
                    if ((option.BoolFunction == BoolFunction.UsePrefix) && OptionStyleManager.IsAllEnabled(ManagerAttribute.EnabledOptionStyles, OptionStyles.Group) && a.Length > 1)
                    {
                        throw new AttributeException(
                            typeof(CommandLineOptionAttribute), member,
                            String.Format(CultureInfo.CurrentUICulture,
                                "Alias \"{0}\" is invalid for option \"{1}\"; BoolFunction is set to {2} and the {3} option style is enabled which prohibits any name longer than one character",
                                a, option.DisplayName, option.BoolFunction, OptionStyles.Group)
                                );
                    }

                    Options.Add(a, new OptionAlias(a, option));
                    option.AddAlias(a);
                }
        }

        /// <summary>
        /// UsePrefix requires the Plus style and forbids the Windows style. Under the Group style
        /// it also limits the option name to one character, so "verbose" throws while "v" passes.
        /// Other BoolFunction values are not checked.
        /// </summary>
        private void HandleBoolFunction(MemberInfo member, CommandLineOptionAttribute optionAttr, Option option)
        {
            if (optionAttr.BoolFunction == BoolFunction.UsePrefix)
            {
                if (!OptionStyleManager.IsAllEnabled(ManagerAttribute.EnabledOptionStyles, OptionStyles.Plus))
                    throw new AttributeException(
                        typeof(CommandLineOptionAttribute), member,
                        String.Format(CultureInfo.CurrentUICulture,
                            "BoolFunction may not be set to '{0}' when option style '{1}' is not specified in the {2} attribute",
                            BoolFunction.UsePrefix.ToString(),
                            OptionStyles.Plus.ToString(),
                            typeof(CommandLineManagerAttribute).Name));
                if (OptionStyleManager.IsAllEnabled(ManagerAttribute.EnabledOptionStyles, OptionStyles.Windows))
                    throw new AttributeException(
                        typeof(CommandLineOptionAttribute), member,
                        String.Format(CultureInfo.CurrentUICulture,
                            "BoolFunction may not be set to '{0}' when option style '{1}' is specified in the {2} attribute",
                            BoolFunction.UsePrefix.ToString(),
                            OptionStyles.Windows.ToString(),
                            typeof(CommandLineManagerAttribute).Name));
                if (OptionStyleManager.IsAllEnabled(ManagerAttribute.EnabledOptionStyles, OptionStyles.Group))
                {
                    if ((option.Name != null) && (option.Name.Length > 1))
                    {
                        throw new AttributeException(
                            typeof(CommandLineOptionAttribute), member,
                            String.Format(CultureInfo.CurrentUICulture,
                                "BoolFunction can not be set to '{0}' for option with a name longer than one character when option style '{1}' is specified in the {2} attribute",
                                BoolFunction.UsePrefix.ToString(),
                                OptionStyles.Group.ToString(),
                                typeof(CommandLineManagerAttribute).Name));
                    }
                }
            }
        }

        /// <summary>
        /// Scans every instance member of any visibility, including fields, properties and methods,
        /// and creates options in reflection order. Options is created fresh here, so this must run
        /// after the comparer and groups exist.
        /// </summary>
        private void HandleMembers()
        {
            var memberInfos = _managerType.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Options = new SortedDictionary<string, IOption>(OptionNameComparer);

            foreach (var m in memberInfos)
            {
                var attributes = m.GetAttributes<CommandLineOptionAttribute>(true).ToArray();
                foreach (var attr in attributes)
                    CollectOptionAttribute(m, attr);
            }

            // Groups non-alias remaining options by RemainIndex. Two options sharing an index,
            // such as both 1 or both 0, throw.
            if ((from p in Options where !p.Value.IsAlias && p.Value.IsRemainingOption group p by new { remain = p.Value.IsRemainingOption, i = p.Value.RemainIndex } into g where g.Count() > 1 select g).Any())
                throw new AttributeException(String.Format("Duplicate {0} with same {1} is not allowed!", "IsRemainingOption", "RemainIndex"));

            // The sort key maps index 0 to int.MaxValue, so indices 2, 0, 1 come out in the order
            // 1, 2, 0.
            RemainOptions = (from p in Options where !p.Value.IsAlias && p.Value.IsRemainingOption orderby p.Value.RemainIndex == 0 ? int.MaxValue : p.Value.RemainIndex select p.Value).ToArray();
        }

        /// <summary>
        /// Reuses the autorun wrapper, keyed to the manager's runtime type with no target type, and
        /// discards the result.
        /// </summary>
        private void InvokeMethod(MethodBase method, CommandLineParser parser, object manager)
        {
            var autorunMethod = new AutorunMethodInfo(method, manager.GetType());
            autorunMethod.Invoke(manager, null, parser);
        }

        private void InvokeValidation(CommandLineParser parser, object optionManager, MethodBase validationMethod)
        {
            InvokeMethod(validationMethod, parser, optionManager);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Attributes of the manager type, inherited ones included, read once in the constructor
        /// and reused for group collection.
        /// </summary>
        private readonly object[] _classAttributes;

        private readonly Type _managerType;

        private readonly NumberFormatInfo _numberFormatInfo;

        private readonly object _optionManager;

        /// <summary>
        /// Maps an option name to the names it prohibits, plus reverse entries from each prohibited
        /// name back to the options that prohibit it.
        /// </summary>
        private readonly Dictionary<string, SortedSet<string>> _prohibitions;
        /// <summary>
        /// Shared by the Prohibits and Aliases lists, so "a b,c;d" splits into four names.
        /// </summary>
        private static readonly char[] Separators = new[] { ' ', ',', ';' };

        #endregion

        #endregion
    }
}
