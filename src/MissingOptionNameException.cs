namespace Belmeto.CommandLine
{
    /// <summary>
    /// Thrown by the lexer when an option prefix has no name after it.
    /// </summary>
    internal class MissingOptionNameException : ParseException
    {
        public MissingOptionNameException(string message)
            : base(message)
        {
        }
    }
}
