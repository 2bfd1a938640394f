namespace Belmeto.CommandLine
{
    /// <summary>
    /// One item of the command line, as the lexer read it.
    /// </summary>
    internal abstract class Token
    {
        /// <summary>The kinds of token.</summary>
        public enum TokenTypes
        {
            ValueToken,
            AssignmentToken,
            OptionNameToken,
            EndToken,
            OptionFileToken
        }

        protected Token(TokenTypes tokenType, string text)
        {
            TokenType = tokenType;
            Text = text;
        }

        /// <summary>Gets the item as it was typed.</summary>
        public string Text { get; }

        public TokenTypes TokenType { get; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", TokenType, Text);
        }
    }
}
