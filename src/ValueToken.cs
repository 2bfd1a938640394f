namespace Belmeto.CommandLine
{
    /// <summary>
    /// A value: its text with the quotes removed and the escapes resolved.
    /// </summary>
    internal class ValueToken : Token
    {
        public ValueToken(string text, string value)
            : base(TokenTypes.ValueToken, text)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString()
        {
            return base.ToString() + " => " + Value;
        }
    }
}
