using System;
using System.Runtime.Serialization;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Thrown when a command line cannot be parsed at all.
    /// </summary>
    public class ParseException : Exception
    {
        /// <inheritdoc />
        public ParseException()
        {
        }

        /// <inheritdoc />
        public ParseException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public ParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <inheritdoc />
        protected ParseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
