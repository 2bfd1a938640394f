using System;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Declares a field or property of a manager as a command line option.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class CommandLineOptionAttribute : Attribute
    {
        /// <summary>Gets or sets other names of the option, separated by space, comma or semicolon.</summary>
        public string Aliases { get; set; }

        /// <summary>
        /// Gets or sets how a boolean option gets its value; TrueIfPresent by default, so that a
        /// bool member is a switch.
        /// </summary>
        public BoolFunction BoolFunction { get; set; } = BoolFunction.TrueIfPresent;

        /// <summary>Gets or sets the value that the option takes when it is given without one.</summary>
        public object DefaultAssignmentValue { get; set; }

        /// <summary>Gets or sets the description shown in the usage text.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the id of the option group that the option belongs to.</summary>
        public string GroupId { get; set; }

        /// <summary>Gets or sets a value indicating whether the option is a remaining option, which takes the values that no option takes.</summary>
        public bool IsRemainingOption { get; set; }

        /// <summary>
        /// Gets or sets how often the option may be given: 0 (the default) for once, or any
        /// number of times for a collection; a negative number for no limit.
        /// </summary>
        public int MaxOccurs { get; set; }

        /// <summary>Gets or sets the largest value of a numerical option; the type's own by default.</summary>
        public object MaxValue { get; set; }

        /// <summary>Gets or sets how often the option must be given at least.</summary>
        public int MinOccurs { get; set; }

        /// <summary>Gets or sets the smallest value of a numerical option; the type's own by default.</summary>
        public object MinValue { get; set; }

        /// <summary>Gets or sets the option name; the member's name by default.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets names of options that may not be given with this one, separated by space, comma or semicolon.</summary>
        public string Prohibits { get; set; }

        /// <summary>
        /// Gets or sets the position of a remaining option among the others: the values go to
        /// the indexes 1, 2, … in turn, and the option with index 0 takes the rest.
        /// </summary>
        public int RemainIndex { get; set; }

        /// <summary>Gets or sets a value indicating whether the value must be joined to the option by an assignment character.</summary>
        public bool RequireExplicitAssignment { get; set; }
    }
}
