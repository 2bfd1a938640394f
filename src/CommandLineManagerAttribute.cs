using System;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Marks a class as a manager whose fields and properties receive the command line options.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandLineManagerAttribute : Attribute
    {
        /// <summary>The option styles of a manager that sets none, and of a new lexer.</summary>
        internal const OptionStyles DefaultEnabledOptionStyles = OptionStyles.Windows | OptionStyles.ShortUnix | OptionStyles.LongUnix;

        private bool _isDebugEnabled;

        /// <summary>
        /// Gets or sets the application name shown in the usage text; the entry assembly's name
        /// when not given.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets the option styles that the command line may use. Windows, ShortUnix and
        /// LongUnix by default.
        /// </summary>
        public OptionStyles EnabledOptionStyles { get; set; } = DefaultEnabledOptionStyles;

        /// <summary>
        /// Gets or sets a value indicating whether option names and verbs are case sensitive.
        /// </summary>
        public bool IsCaseSensitive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the parser writes its input, tokens and options
        /// to the console. Setting it overrides <see cref="CommandLineParser.DebugParser"/>.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return _isDebugEnabled; }
            set
            {
                _isDebugEnabled = value;
                IsDebugEnabledSpecified = true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="IsDebugEnabled"/> was set.
        /// </summary>
        public bool IsDebugEnabledSpecified { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether option values must be joined to their option
        /// by an assignment character, as in "/name:value".
        /// </summary>
        public bool RequireExplicitAssignment { get; set; }
    }
}
