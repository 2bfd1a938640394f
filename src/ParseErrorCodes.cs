namespace Belmeto.CommandLine
{
    /// <summary>
    /// The kinds of error that a parse reports.
    /// </summary>
    public enum ParseErrorCodes
    {
        MissingClosingQuote,
        EmptyOptionName,
        IllegalCardinality,
        UnknownOption,
        OptionProhibited,
        MissingValue,
        AssignmentToNonValueOption,
        InvalidFormat,
        Overflow,
        InvalidValue,
        MissingRequiredOption,
        UnexpectedAssignment
    }
}
