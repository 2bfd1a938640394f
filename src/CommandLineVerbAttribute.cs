namespace Belmeto.CommandLine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// This defines a verb used for CommandLine Parsing.
    /// </summary>
    /// <remarks>
    /// This should be defined as an attribute on a manager class, one with the
    /// <see cref="CommandLineManagerAttribute"/>, in order to control the type of
    /// commandline this CommandLineParser should accept.
    /// </remarks>
    /// <example>
    /// <para>
    /// CommandLine Verb:
    /// <code>
    ///     [CommandLineVerb("tcore dumper tool")]
    /// </code>
    /// Required commandline:
    /// <code>
    ///     TCoreC.exe tcore dumper tool /file:somefilename
    /// </code>
    /// </para>
    /// <para>
    /// CommandLine Verb:
    /// <code>
    ///     [CommandLineVerb("tcore (dump mint)")]
    /// </code>
    /// Required commandlines:
    /// <code>
    ///     TCoreC.exe tcore dump /file:filename
    ///     TCoreC.exe tcore mint /file:filename
    /// </code>
    /// </para>
    /// </example>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class CommandLineVerbAttribute : Attribute
    {
        /// <summary>
        /// The command line verb comparer.
        /// </summary>
        /// <remarks>Implements a distinct comparer that verb comparison.</remarks>
        public static readonly IEqualityComparer<CommandLineVerbAttribute> Comparer = new VerbComparer();

        #region Dynamic Fields

        /// <summary>
        /// The Regular Expression that Validates and verb.
        /// </summary>
        private static readonly Regex RxVerbValidator = new Regex(@"^[0-9a-zA-Z_/#\(\)\{\}]+$");

        #endregion

        /// <summary>
        ///     Initializes a new instance of the <see cref="CommandLineVerbAttribute"/> class.
        /// </summary>
        /// <param name="verb">
        ///     The verb that defines what this commandline should else
        ///     react is.
        /// </param>
        public CommandLineVerbAttribute(string verb)
        {
            if (verb == null)
                throw new ArgumentNullException("verb");
            // A blank or whitespace-only verb is rejected with the same exception type as a null
            // one.
            if (string.IsNullOrWhiteSpace(verb))
                throw new ArgumentNullException("verb");

            // Both '/' and space separate verbs, so "tcore/dump" and "tcore dump" both give
            // ["tcore", "dump"]. Repeated or leading separators give empty entries, and the check
            // below rejects those.
            VerbList = verb.Split('/', ' ').Select(s => s.Trim()).ToArray();
            // Rebuilt with single spaces, so "tcore/dump" becomes "tcore dump". Comparer works on
            // FullVerb, so both spellings count as the same verb, ignoring case.
            FullVerb = string.Join(" ", VerbList);
            IsMultiVerb = VerbList.Length > 1;

            foreach (string v in VerbList)
            {
                // Each part must be non-empty and hold only letters, digits, '_', '/', '#',
                // parentheses or braces. "tcore (dump mint)" splits into "tcore", "(dump" and
                // "mint)", which all pass. "a  b" leaves an empty part and throws
                // AttributeException.
                if (!RxVerbValidator.Match(v).Success)
                    throw new AttributeException(string.Format("Invalid verb chars in {0}!", verb));
            }

            // Always equals VerbList.Length. A single verb gives 1, and IsMultiVerb is then false.
            VerbCount = VerbList.Length;
        }

        /// <summary>
        /// Gets the full verb.
        /// </summary>
        /// <value>
        /// The full verb.
        /// </value>
        public string FullVerb { get; }

        /// <summary>Gets a value indicating whether this instance is a multi verb <see cref="CommandLineVerbAttribute"/>.</summary>
        /// <value>
        /// <c>true</c> if this instance is a multi verb; otherwise, <c>false</c>.
        /// </value>
        public bool IsMultiVerb { get; }

        /// <summary>
        /// Gets the number of verbs in the <see cref="FullVerb"/> property.
        /// </summary>
        /// <value>
        /// The count. This is the number of verbs define in the <see cref="CommandLineVerbAttribute"/>.
        /// </value>
        public int VerbCount { get; }

        /// <summary>
        /// Gets the verb list, for a multi verb <see cref="CommandLineVerbAttribute"/>.
        /// </summary>
        /// <value>
        /// The verb list.
        /// </value>
        public string[] VerbList { get; }

        #region Interface Implementations

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString() => FullVerb;

        #endregion

        #region Nested Classes

        /// <summary>
        /// The verb comparer.
        /// </summary>
        private class VerbComparer : IEqualityComparer<CommandLineVerbAttribute>
        {
            /// <summary>
            /// Indicates whether the specified <see cref="CommandLineVerbAttribute"/> are similar.
            /// </summary>
            /// <param name="x">The <see cref="CommandLineVerbAttribute"/> instance to compare.</param>
            /// <param name="y">The <see cref="CommandLineVerbAttribute"/> instance to compare with.</param>
            /// <returns>true if the specified objects are equal; otherwise, false.</returns>
            public bool Equals(CommandLineVerbAttribute x, CommandLineVerbAttribute y) => string.Equals(x.FullVerb, y.FullVerb, StringComparison.OrdinalIgnoreCase);

            /// <summary>
            /// Returns a hash code for the specified object.
            /// </summary>
            /// <param name="obj">The <see cref="CommandLineVerbAttribute"/> for which a hash code is to be returned.</param>
            /// <returns>A hash code for the specified object.</returns>
            public int GetHashCode(CommandLineVerbAttribute obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(obj.FullVerb);
        }
        #endregion
    }
}
