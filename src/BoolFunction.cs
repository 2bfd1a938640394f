namespace Belmeto.CommandLine
{
    /// <summary>
    /// How a boolean option gets its value when it is named on the command line.
    /// </summary>
    public enum BoolFunction
    {
        /// <summary>The option takes a value, "true" or "false".</summary>
        None,

        /// <summary>The option is a switch that sets true.</summary>
        TrueIfPresent,

        /// <summary>The option is a switch that sets false.</summary>
        FalseIfPresent,

        /// <summary>The option is a switch that sets true when written with '+' and false with '-'.</summary>
        UsePrefix
    }
}
