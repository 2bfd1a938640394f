namespace Belmeto.CommandLine
{
    /// <summary>
    /// An "@file" item that names an option file.
    /// </summary>
    internal class OptionFileToken : Token
    {
        public OptionFileToken(string text)
            : base(TokenTypes.OptionFileToken, text)
        {
        }
    }
}
