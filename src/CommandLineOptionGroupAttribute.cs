namespace Belmeto.CommandLine
{
    using System;

    /// <summary>
    /// Defines an option group and the settings required or suggested for the
    /// linked <see cref="CommandLineOptionAttribute"/>s.
    /// </summary>
    /// <remarks>
    /// Collect related <see cref="CommandLineOptionAttribute"/>s into a group, and mark it as
    /// required or suggested using this attribute. Assign the group's <see cref="Id"/>
    /// property to the <see cref="CommandLineOptionAttribute.GroupId"/> properties in this group.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class CommandLineOptionGroupAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="CommandLineOptionGroupAttribute"/> class.</summary>
        /// <param name="id">The unique option group id.</param>
        public CommandLineOptionGroupAttribute(string id)
        {
            // The id is stored unchecked, so null or empty is kept as given. Options join the
            // group when their GroupId matches this value. Several groups may be declared on
            // one class. If Require is never set it holds the zero value of
            // OptionGroupRequirement. RequireExplicitAssignment uses null to mean unset, apart
            // from an explicit false. OptionGroup takes a plain bool, so null must be resolved
            // before a group is built.
            Id = id;
        }

        /// <summary>
        /// Gets or sets the description for this option group/section. This is
        /// automatically generated if not specified.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>Gets the option group unique identifier. This is a required parameter.</summary>
        /// <value>The option group id.</value>
        public string Id { get; }

        /// <summary>Gets or sets a friendly name for this option group.</summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the group requirement value. This indicates the required number of
        /// options that must be supplied for each <see cref="CommandLineOptionAttribute"/> in this group.
        /// </summary>
        /// <value>The require.</value>
        public OptionGroupRequirement Require { get; set; }

        /// <summary>Gets or sets a value indicating whether this option group requires an explicit assignment.</summary>
        /// <remarks>
        /// Normally, the capturer is used to selectively collect primary values for a
        /// supplied <see cref="CommandLineOptionAttribute"/>. This requires that the value be explicitly
        /// tied to its option. This is true for everything except non-standard options
        /// such as htpassword.
        /// </remarks>
        /// <value><c>true</c> if requires explicit assignment; otherwise, <c>false</c>.</value>
        public bool? RequireExplicitAssignment { get; set; }   
    }
}
