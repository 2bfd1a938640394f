namespace Belmeto.CommandLine
{
    /// <summary>
    /// Thrown by the lexer when a quoted value has no closing quote.
    /// </summary>
    internal class MissingClosingQuoteException : ParseException
    {
        public MissingClosingQuoteException(string message)
            : base(message)
        {
        }
    }
}
