/*
 * Gives an option a second name: every member but Name and IsAlias reads or writes the wrapped
 * Option. A value, set count or default set through the alias therefore lands on the same Option
 * that its own name reaches. DefiningOption hands back that Option, which lets the usage text drop
 * aliases and list each option once.
 */
using System.Collections.Generic;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Another name of an option; everything but the name is the option's.
    /// </summary>
    internal class OptionAlias : IOption
    {
        /// <summary>
        /// The option this name stands for; it is set once in the constructor.
        /// </summary>
        private readonly Option _option;

        public OptionAlias(string name, Option option)
        {
            Name = name;
            _option = option;
        }

        public bool AcceptsValue => _option.AcceptsValue;

        public BoolFunction BoolFunction => _option.BoolFunction;

        public Option DefiningOption => _option;

        public string Description => _option.Description;

        public string DisplayName => _option.DisplayName;

        public bool HasDefaultValue => _option.HasDefaultValue;

        /// <summary>
        /// Always true here; this is the one member that tells an alias apart from its option.
        /// </summary>
        public bool IsAlias => true;

        public bool IsBooleanType => _option.IsBooleanType;

        public bool IsDecimalType => _option.IsDecimalType;

        public bool IsFloatingPointType => _option.IsFloatingPointType;

        public bool IsIntegralType => _option.IsIntegralType;

        public bool IsNumericalType => _option.IsNumericalType;

        public bool IsRemainingOption => _option.IsRemainingOption;

        public int MaxOccurs => _option.MaxOccurs;

        public object MaxValue => _option.MaxValue;

        public int MinOccurs => _option.MinOccurs;

        public object MinValue => _option.MinValue;

        public string Name { get; }

        public ICollection<Option> ProhibitedBy => _option.ProhibitedBy;

        public int RemainIndex => _option.RemainIndex;

        public bool RequireExplicitAssignment => _option.RequireExplicitAssignment;

        public bool RequiresValue => _option.RequiresValue;

        /// <summary>
        /// The count is shared with the option, so "--name x -n y" counts as two occurrences of
        /// "name" and is reported as given more than once.
        /// </summary>
        public int SetCount
        {
            get => _option.SetCount;
            set => _option.SetCount = value;
        }

        public IEnumerable<string> ValidEnumerationValues => _option.ValidEnumerationValues;

        public object Value
        {
            get => _option.Value;
            set => _option.Value = value;
        }

        public void SetDefaultValue()
        {
            _option.SetDefaultValue();
        }
    }
}
