using System;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// This defines an autorun attribute for commandline discovery.
    /// </summary>
    /// <remarks>
    /// Defines a method or constructor to be an autorun method. Which means
    /// that this method is called after the commandline is parsed without errors.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
    public sealed class CommandLineAutorunMethodAttribute : Attribute
    {
        
        /// <summary>
        ///     Initializes a new instance of the <see cref="CommandLineAutorunMethodAttribute"/> class.
        /// </summary>
        public CommandLineAutorunMethodAttribute()
        {
        }
    }
}
