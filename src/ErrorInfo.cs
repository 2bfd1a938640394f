namespace Belmeto.CommandLine
{
    /// <summary>
    /// One error of a parse.
    /// </summary>
    internal class ErrorInfo
    {
        public ErrorInfo(ParseErrorCodes code, string optionText, string message)
        {
            Code = code;
            OptionText = optionText;
            Message = message;
        }

        public ParseErrorCodes Code { get; }

        public string Message { get; }

        /// <summary>Gets the option as typed, or null where the error concerns none.</summary>
        public string OptionText { get; }

        public override string ToString()
        {
            return Message;
        }
    }
}
