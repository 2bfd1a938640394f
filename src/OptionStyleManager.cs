namespace Belmeto.CommandLine.Utils
{
    /// <summary>
    /// Helpers for <see cref="OptionStyles"/> flags.
    /// </summary>
    internal static class OptionStyleManager
    {
        /// <summary>
        /// True when every flag of <paramref name="wanted"/> is on in <paramref name="styles"/>.
        /// </summary>
        public static bool IsAllEnabled(OptionStyles styles, OptionStyles wanted)
        {
            return (styles & wanted) == wanted;
        }
    }
}
