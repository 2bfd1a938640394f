namespace Belmeto.CommandLine
{
    using System;

    /// <summary>
    /// Identifies types that are targets for
    /// one or more <see cref="CommandLineAutorunMethodAttribute"/> attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CommandLineAutorunTargetAttribute : Attribute
    {
        /// <summary>
        /// The type is stored as given with no null check. Several instances may mark one class,
        /// each naming a different manager type.
        /// </summary>
        public CommandLineAutorunTargetAttribute(Type managerType)
        {
            ManagerType = managerType;
        }

        /// <summary>
        /// Gets the target manager type.
        /// </summary>
        public Type ManagerType { get; }
    }
}
