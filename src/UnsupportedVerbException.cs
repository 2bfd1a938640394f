/*
 * A VerbException subtype for a verb that cannot be handled. CommandLineAutorun catches it around
 * verb dry parsing and then tries non-verb managers.
 */
using System.Runtime.Serialization;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// The constructor taking available verbs gets its expected-verbs sentence appended through
    /// VerbException.
    /// </summary>
    internal class UnsupportedVerbException : VerbException
    {
        /// <inheritdoc />
        public UnsupportedVerbException()
        {
        }

        /// <inheritdoc />
        public UnsupportedVerbException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public UnsupportedVerbException(string message, CommandLineVerbAttribute[] availableVerbs)
            : base(message, availableVerbs)
        {
        }

        /// <inheritdoc />
        public UnsupportedVerbException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        /// <inheritdoc />
        protected UnsupportedVerbException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
