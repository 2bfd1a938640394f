namespace Belmeto.CommandLine
{
    /// <summary>
    /// How many options of an option group must be given.
    /// </summary>
    public enum OptionGroupRequirement
    {
        /// <summary>Any number.</summary>
        None,

        /// <summary>No more than one.</summary>
        AtMostOne,

        /// <summary>At least one.</summary>
        AtLeastOne,

        /// <summary>Exactly one.</summary>
        ExactlyOne,

        /// <summary>Every option of the group.</summary>
        All
    }
}
