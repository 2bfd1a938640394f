namespace Belmeto.CommandLine
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Defines an option group registered with another object as context.
    /// </summary>
    /// <remarks>
    /// The configured instance of this class, is exposed to the <see cref="CommandLineOptionAttribute"/>,
    /// which injects the <see cref="Option"/>s into this instance's <see cref="Options"/>
    /// property.
    /// </remarks>
    internal class OptionGroup
    {
        /// <summary>Initializes a new instance of the <see cref="OptionGroup" /> class.</summary>
        /// <param name="id">Unique identifier for this option group.</param>
        /// <param name="name">The name of the option group.</param>
        /// <param name="description">The description for this option group.</param>
        /// <param name="require">The require option flag.</param>
        /// <param name="requireExplicitAssignment">if set to <c>true</c> requires explicit option assignment.</param>
        /// <param name="keyComparer">The option key equality comparer.</param>
        public OptionGroup(string id, string name, string description, OptionGroupRequirement require, bool requireExplicitAssignment, IEqualityComparer<string> keyComparer)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Require = require;

            // The supplied comparer decides whether keys that differ only in case are the same
            // option. A null comparer makes Dictionary use the default, case-sensitive one. Adding
            // a duplicate key throws ArgumentException.
            this.Options = new Dictionary<string, Option>(keyComparer);
            this.RequireExplicitAssignment = requireExplicitAssignment;
        }

        /// <summary>Gets or sets the description.  </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets the unique identifier for this option group.
        /// </summary>
        /// <value>The id.</value>
        public string Id { get; }

        /// <summary>
        /// Gets the option group name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>Gets the collection of <see cref="Option"/>s.</summary>
        /// <value>The options.</value>
        public IDictionary<string, Option> Options { get; }

        /// <summary>Gets the option group selection requirements.</summary>
        /// <value>The require.</value>
        public OptionGroupRequirement Require { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="OptionGroup" /> requires explicit option assignment.
        /// </summary>
        /// <remarks>
        /// This requires that the actual options be explicitly assigned, as opposed to assuming
        /// the next definition is a value for the previous option is true. This changes the parser
        /// to a more explicit mode, basically no syntax checking.
        /// <para>
        /// This is generally used for htpassword encoded passwords, but can affect normal options.
        /// </para>
        /// </remarks>
        /// <value><c>true</c> if requires explicit assignment; otherwise, <c>false</c>.</value>
        public bool RequireExplicitAssignment { get; }

        /// <summary>
        /// Lists every option key in quotes, separated by a comma and a space. Keys "host" and
        /// "port" give "host", "port", and an empty group gives an empty string. Order follows
        /// dictionary enumeration, which is not guaranteed to be insertion order.
        /// </summary>
        public string GetOptionNamesAsString()
        {
            StringBuilder newStr = new StringBuilder();
            // Keeps the separator out in front of the first key only.
            bool first = true;
            foreach (var option in Options)
            {
                if (!first)
                {
                    newStr.Append(", ");
                }
                else
                {
                    first = false;
                }
                newStr.Append('"');
                newStr.Append(option.Key);
                newStr.Append('"');
            }

            return newStr.ToString();
        }
    }
}
