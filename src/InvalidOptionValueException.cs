using System;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Thrown by a manager's property setter to refuse a value; the parser reports the message as
    /// an error of the option.
    /// </summary>
    public class InvalidOptionValueException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="InvalidOptionValueException"/> class.</summary>
        /// <param name="message">Why the value is refused.</param>
        /// <param name="includeDefaultMessage">Whether the report starts with the parser's own "value is not valid" text.</param>
        public InvalidOptionValueException(string message, bool includeDefaultMessage = true)
            : base(message)
        {
            IncludeDefaultMessage = includeDefaultMessage;
        }

        /// <summary>Gets a value indicating whether the report starts with the parser's own text.</summary>
        public bool IncludeDefaultMessage { get; }
    }
}
