using System;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// The ways an option may be written on the command line. The flags combine.
    /// </summary>
    [Flags]
    public enum OptionStyles
    {
        /// <summary>No option style; everything on the command line is a value.</summary>
        None = 0,

        /// <summary>Options start with '/', as in "/name".</summary>
        Windows = 1,

        /// <summary>Options start with '-', as in "-n"; a bare "--" ends the options.</summary>
        ShortUnix = 2,

        /// <summary>Options start with "--", as in "--name"; a bare "--" ends the options.</summary>
        LongUnix = 4,

        /// <summary>Options start with '+', as in "+n"; with BoolFunction.UsePrefix "+n" sets true and "-n" false.</summary>
        Plus = 8,

        /// <summary>"-abc" is read as the options "a", "b" and "c".</summary>
        Group = 16,

        /// <summary>"@file" names an option file.</summary>
        File = 32
    }
}
