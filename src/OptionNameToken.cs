namespace Belmeto.CommandLine
{
    /// <summary>
    /// An option name and the style it was typed in.
    /// </summary>
    internal class OptionNameToken : Token
    {
        public OptionNameToken(string text, string name, OptionStyles optionStyle)
            : base(TokenTypes.OptionNameToken, text)
        {
            Name = name;
            OptionStyle = optionStyle;
        }

        public string Name { get; }

        public OptionStyles OptionStyle { get; }

        public override string ToString()
        {
            return base.ToString() + " => " + Name + " (" + OptionStyle + ")";
        }
    }
}
