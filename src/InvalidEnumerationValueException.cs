namespace Belmeto.CommandLine
{
    /// <summary>
    /// Thrown when a value names no member of an option's enumeration.
    /// </summary>
    internal class InvalidEnumerationValueException : ParseException
    {
        public InvalidEnumerationValueException(string message)
            : base(message)
        {
        }
    }
}
