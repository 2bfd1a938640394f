/*
 * Marks setup failures, such as finding no class with CommandLineManagerAttribute, as a distinct
 * ParseException subtype. Every constructor passes straight through to the base.
 */
using System;
using System.Runtime.Serialization;

namespace Belmeto.CommandLine
{
    public class ParseDevException : ParseException
    {
        /// <inheritdoc />
        public ParseDevException()
        {
        }

        /// <inheritdoc />
        public ParseDevException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public ParseDevException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <inheritdoc />
        protected ParseDevException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
