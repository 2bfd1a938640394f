namespace Belmeto.CommandLine
{
    /// <summary>
    /// The "--" that ends the options; what follows is read as values.
    /// </summary>
    internal class EndToken : Token
    {
        public EndToken(string text)
            : base(TokenTypes.EndToken, text)
        {
        }
    }
}
