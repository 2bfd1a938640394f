using System;
namespace Belmeto.CommandLine
{
    /// <summary>
    /// Defines a validation method for option group value combinations.
    /// </summary>
    /// <remarks>
    /// This defines a command line validate method. Methods with this attribute
    /// are defined in the manager class. These methods are called after a
    /// parse without errors and check for missing required options in the OptionGroups. It is quite
    /// flexible so these functions can be and maybe should be used to implement more advanced
    /// validation routines.
    /// <para>
    /// This is an example:
    /// </para>
    /// <example>
    /// <code>
    ///    [CommandLineValidation]
    ///    private bool ValidateNoCredentialArgs()
    ///    {
    ///        const string vname = "valName";
    ///        const string vhost = "valHost";
    ///        const string vport = "valPort";
    ///        return !Options.All(o => o.Key == vname || o.Key == vhost || o.Key == vport); // One of the tree must be set.
    ///    }
    /// </code>
    /// </example>
    /// <para>
    /// This rule defines a set of options where one must be present, because no other
    /// parameters are allowed. An example what can be done with Validation.
    /// </para>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    public sealed class CommandLineValidationAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="CommandLineValidationAttribute"/> class.</summary>
        /// <remarks>
        /// Constructor
        /// </remarks>
        public CommandLineValidationAttribute()
        {
        }
    }
}
