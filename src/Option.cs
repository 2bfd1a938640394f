/*
 * Binds one attribute-declared option to a field or property of a manager object, and converts
 * values into that member. The constructor derives several settings from the option attribute, the
 * manager attribute and the option group: the value type, the occurrence limit, the numeric
 * bounds, the group and the explicit-assignment rule. Setting Value first runs ConvertValue. It
 * then stores the item, or appends it to an array or List member, and raises SetCount.
 * SetDefaultValue follows the same path with the attribute's DefaultAssignmentValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// An option declared by a <see cref="CommandLineOptionAttribute"/> on a field or property of
    /// the manager; setting its value converts the text and stores it in that member.
    /// </summary>
    internal class Option : IOption
    {
        /// <summary>
        /// Only these eight types count as integral. Char, bool and enums are not numerical here,
        /// so they get no MinValue or MaxValue.
        /// </summary>
        private static readonly Type[] IntegralTypes =
        {
            typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong)
        };

        private readonly List<string> _aliases = new List<string>();
        private readonly CommandLineOptionAttribute _attribute;

        /// <summary>The element type of a collection member; null for other members.</summary>
        private readonly Type _elementType;

        private readonly bool _isCaseSensitive;
        private readonly object _manager;
        private readonly MemberInfo _member;
        private readonly Type _memberType;
        private readonly NumberFormatInfo _numberFormatInfo;

        /// <summary>The type of one value: the element type of a collection, without Nullable.</summary>
        private readonly Type _valueType;

        public Option(CommandLineOptionAttribute attribute, MemberInfo member, object manager, SortedSet<OptionGroup> optionGroups, NumberFormatInfo numberFormatInfo)
        {
            _attribute = attribute;
            _member = member;
            _manager = manager;
            _numberFormatInfo = numberFormatInfo;
            // Any member that is not a FieldInfo is cast to PropertyInfo, so the member must be
            // one of the two.
            _memberType = (member as FieldInfo)?.FieldType ?? ((PropertyInfo) member).PropertyType;
            // Only arrays and List<T> are collections. Any other type, such as HashSet<int>, keeps
            // a null element type and is handled as a single value.
            if (_memberType.IsArray)
                _elementType = _memberType.GetElementType();
            else if (_memberType.IsGenericType && _memberType.GetGenericTypeDefinition() == typeof(List<>))
                _elementType = _memberType.GetGenericArguments()[0];
            var valueType = _elementType ?? _memberType;
            // Nullable is removed after the element step, so int?[] and List<int?> both give int
            // and get the numeric checks.
            _valueType = Nullable.GetUnderlyingType(valueType) ?? valueType;

            // A remaining option without a name gets one that no typed option name can match.
            Name = attribute.Name ?? (attribute.IsRemainingOption ? "\0" : "") + member.Name;
            // An attribute MaxOccurs of 0 means unset. A collection then gets -1 (no limit) and
            // any other member gets 1.
            MaxOccurs = attribute.MaxOccurs != 0 ? attribute.MaxOccurs : _elementType != null ? -1 : 1;
            if (IsNumericalType)
            {
                // Bounds given in the attribute are converted with the invariant culture, so
                // MinValue = 1 on an int member becomes the int 1. Absent bounds come from the
                // type's static MinValue and MaxValue fields, such as int.MinValue.
                MinValue = attribute.MinValue != null
                    ? Convert.ChangeType(attribute.MinValue, _valueType, CultureInfo.InvariantCulture)
                    : _valueType.GetField("MinValue").GetValue(null);
                MaxValue = attribute.MaxValue != null
                    ? Convert.ChangeType(attribute.MaxValue, _valueType, CultureInfo.InvariantCulture)
                    : _valueType.GetField("MaxValue").GetValue(null);
            }

            // The manager's case rule serves both to match the group id here and to match
            // enumeration names in ConvertValue.
            var managerAttribute = AttributeCollector.GetCommandLineManagerAttribute(manager);
            _isCaseSensitive = managerAttribute.IsCaseSensitive;
            // The GroupId must name an existing group under that case rule. Otherwise building the
            // option throws AttributeException.
            if (attribute.GroupId != null)
            {
                var comparer = new OptionNameComparer(_isCaseSensitive);
                Group = optionGroups.FirstOrDefault(g => comparer.Equals(g.Id, attribute.GroupId));
                if (Group == null)
                    throw new AttributeException(typeof(CommandLineOptionAttribute), member,
                        string.Format(CultureInfo.CurrentUICulture, "Undefined option group \"{0}\"", attribute.GroupId));
                Group.Options.Add(Name, this);
            }
            // The option's own true setting always wins. Otherwise the group's setting decides,
            // and the manager's applies only to options without a group.
            RequireExplicitAssignment = attribute.RequireExplicitAssignment ||
                                        (Group?.RequireExplicitAssignment ?? managerAttribute.RequireExplicitAssignment);
        }

        /// <summary>
        /// Only a bool whose BoolFunction is None takes a value. With the default TrueIfPresent, a
        /// bool member is a switch.
        /// </summary>
        public bool AcceptsValue => !(IsBooleanType && BoolFunction != BoolFunction.None);

        /// <summary>Gets the aliases of the option.</summary>
        public IEnumerable<string> Aliases => _aliases;

        public BoolFunction BoolFunction => _attribute.BoolFunction;

        public Option DefiningOption => this;

        public string Description => _attribute.Description;

        /// <summary>
        /// Removes the leading '\0' that an unnamed remaining option gets, so the member name
        /// shows.
        /// </summary>
        public string DisplayName => Name.TrimStart('\0');

        /// <summary>Gets the option group that the option belongs to, or null.</summary>
        public OptionGroup Group { get; }

        public bool HasDefaultValue => _attribute.DefaultAssignmentValue != null;

        public bool IsAlias => false;

        public bool IsBooleanType => _valueType == typeof(bool);

        public bool IsDecimalType => _valueType == typeof(decimal);

        public bool IsFloatingPointType => _valueType == typeof(float) || _valueType == typeof(double);

        public bool IsIntegralType => IntegralTypes.Contains(_valueType);

        public bool IsNumericalType => IsIntegralType || IsDecimalType || IsFloatingPointType;

        public bool IsRemainingOption => _attribute.IsRemainingOption;

        public int MaxOccurs { get; }

        public object MaxValue { get; }

        public int MinOccurs => _attribute.MinOccurs;

        public object MinValue { get; }

        public string Name { get; }

        public ICollection<Option> ProhibitedBy { get; } = new List<Option>();

        public int RemainIndex => _attribute.RemainIndex;

        public bool RequireExplicitAssignment { get; }

        public bool RequiresValue => AcceptsValue;

        public int SetCount { get; set; }

        public IEnumerable<string> ValidEnumerationValues => _valueType.IsEnum ? Enum.GetNames(_valueType) : new string[0];

        /// <summary>
        /// Gets the member's value, or converts the value and stores it in the member, adding it
        /// to a collection, and counts it.
        /// </summary>
        /// <exception cref="FormatException">The text is no value of the member's type.</exception>
        /// <exception cref="OverflowException">The number is outside MinValue and MaxValue.</exception>
        /// <exception cref="InvalidEnumerationValueException">The text names no member of the enumeration.</exception>
        public object Value
        {
            get
            {
                var fieldInfo = _member as FieldInfo;
                return fieldInfo != null ? fieldInfo.GetValue(_manager) : ((PropertyInfo) _member).GetValue(_manager);
            }
            set
            {
                // Conversion runs before anything is stored, so a value that throws leaves the
                // member and SetCount unchanged.
                var item = ConvertValue(value);
                var fieldInfo = _member as FieldInfo;
                var memberValue = _elementType != null ? Append(item) : item;
                if (fieldInfo != null)
                    fieldInfo.SetValue(_manager, memberValue);
                else
                    ((PropertyInfo) _member).SetValue(_manager, memberValue);
                // Each stored value counts, so every element given to a collection option raises
                // SetCount by one.
                SetCount++;
            }
        }

        public void AddAlias(string name)
        {
            _aliases.Add(name);
        }

        /// <summary>
        /// The default goes through the Value setter, so it is converted, appended to a collection
        /// and counted like a typed value.
        /// </summary>
        public void SetDefaultValue()
        {
            Value = _attribute.DefaultAssignmentValue;
        }

        /// <summary>The member's collection with the item added: a new array, or the list, made when null.</summary>
        private object Append(object item)
        {
            if (_memberType.IsArray)
            {
                // Each value builds a new array one longer and copies the old items into it. A
                // null member starts as an empty array, and adding 7 to {1, 2} gives {1, 2, 7}.
                var old = (Array) Value ?? Array.CreateInstance(_elementType, 0);
                var array = Array.CreateInstance(_elementType, old.Length + 1);
                old.CopyTo(array, 0);
                array.SetValue(item, old.Length);
                return array;
            }
            // A List member is added to in place. When the member is null, a new list of the
            // member's type is created, and the setter stores it.
            var list = (IList) Value ?? (IList) Activator.CreateInstance(_memberType);
            list.Add(item);
            return list;
        }

        private object ConvertValue(object value)
        {
            var text = value as string;
            // Values other than strings, such as a DefaultAssignmentValue, are kept as they are
            // when already of the value type, and converted with the number format otherwise. They
            // skip the enumeration lookup and the range check.
            if (text == null)
                return _valueType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, _valueType, _numberFormatInfo);
            if (_valueType.IsEnum)
            {
                // The text must equal a member name, ignoring case unless the manager is case
                // sensitive. Numeric text such as "1" matches no name and throws.
                var name = Enum.GetNames(_valueType).FirstOrDefault(n => string.Equals(n, text,
                    _isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
                if (name == null)
                    throw new InvalidEnumerationValueException(string.Format("\"{0}\" is no value of {1}", text, _valueType.Name));
                return Enum.Parse(_valueType, name);
            }
            var result = Convert.ChangeType(text, _valueType, _numberFormatInfo);
            // The bounds are checked after conversion. With MinValue 1 and MaxValue 5, "7"
            // converts to 7, compares above 5 and throws.
            if (IsNumericalType && (Comparer.Default.Compare(result, MinValue) < 0 || Comparer.Default.Compare(result, MaxValue) > 0))
                throw new OverflowException();
            return result;
        }
    }
}
