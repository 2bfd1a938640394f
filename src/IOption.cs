using System.Collections.Generic;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// An option or an alias of one, as the parser sees it.
    /// </summary>
    internal interface IOption
    {
        bool AcceptsValue { get; }

        BoolFunction BoolFunction { get; }

        /// <summary>Gets the option itself, or the one that an alias names.</summary>
        Option DefiningOption { get; }

        string Description { get; }

        string DisplayName { get; }

        bool HasDefaultValue { get; }

        bool IsAlias { get; }

        bool IsBooleanType { get; }

        bool IsDecimalType { get; }

        bool IsFloatingPointType { get; }

        bool IsIntegralType { get; }

        bool IsNumericalType { get; }

        bool IsRemainingOption { get; }

        /// <summary>Gets how often the option may be given; negative for no limit.</summary>
        int MaxOccurs { get; }

        object MaxValue { get; }

        int MinOccurs { get; }

        object MinValue { get; }

        string Name { get; }

        /// <summary>Gets the options whose presence forbids this one.</summary>
        ICollection<Option> ProhibitedBy { get; }

        int RemainIndex { get; }

        bool RequireExplicitAssignment { get; }

        bool RequiresValue { get; }

        /// <summary>Gets or sets how often the option was given.</summary>
        int SetCount { get; set; }

        /// <summary>Gets the names an enumeration option accepts; empty for other types.</summary>
        IEnumerable<string> ValidEnumerationValues { get; }

        /// <summary>
        /// Gets the member's value, or sets it from the typed text or from the value a switch
        /// gives.
        /// </summary>
        object Value { get; set; }

        void SetDefaultValue();
    }
}
