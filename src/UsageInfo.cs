using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belmeto.CommandLine.Utils;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// The usage text of a manager: the header, the options under their groups, and the errors of
    /// the last parse.
    /// </summary>
    public class UsageInfo
    {
        /// <summary>The column where option descriptions start.</summary>
        private const int DescriptionColumn = 26;

        private readonly OptionStyles _enabledOptionStyles;
        private readonly Option[] _options;
        private readonly CommandLineParser _parser;

        internal UsageInfo(IEnumerable<KeyValuePair<string, IOption>> options, OptionStyles enabledOptionStyles, CommandLineParser parser)
        {
            _options = options.Where(o => !o.Value.IsAlias).Select(o => o.Value.DefiningOption).ToArray();
            _enabledOptionStyles = enabledOptionStyles;
            _parser = parser;
            ApplicationInfo = new ApplicationInfo();
            if (!string.IsNullOrEmpty(parser.ManagerAttribute.ApplicationName))
                ApplicationInfo.ApplicationName = parser.ManagerAttribute.ApplicationName;
        }

        /// <summary>
        /// Gets or sets the application shown in the header: the manager attribute's
        /// ApplicationName where given, else the entry assembly's.
        /// </summary>
        public ApplicationInfo ApplicationInfo { get; set; }

        /// <summary>The application's name and version, and its copyright, wrapped to <paramref name="width"/>.</summary>
        public string GetHeaderAsString(int width)
        {
            var sb = new StringBuilder();
            AppendWrapped(sb, "", ApplicationInfo.ApplicationName + " " + ApplicationInfo.Version, 0, width);
            if (!string.IsNullOrEmpty(ApplicationInfo.Copyright))
                AppendWrapped(sb, "", ApplicationInfo.Copyright, 0, width);
            return sb.ToString();
        }

        /// <summary>
        /// The header, then each option once with its aliases, the value it takes and its
        /// description, ungrouped options first and then each group under its name, wrapped to
        /// <paramref name="width"/>; with <paramref name="includeErrors"/>, the errors of the last
        /// parse at the end.
        /// </summary>
        public string ToString(int width, bool includeErrors)
        {
            var sb = new StringBuilder(GetHeaderAsString(width));
            foreach (var group in _options.GroupBy(o => o.Group).OrderBy(g => g.Key != null))
            {
                sb.AppendLine();
                AppendWrapped(sb, group.Key == null ? "Options:" : (group.Key.Name ?? group.Key.Id) + ":", group.Key?.Description, 2, width);
                foreach (var option in group)
                {
                    var left = "  " + string.Join(", ", new[] { option.Name }.Concat(option.Aliases).Select(FormatName)) + FormatValue(option);
                    if (left.Length >= DescriptionColumn - 1 && !string.IsNullOrEmpty(option.Description))
                    {
                        sb.AppendLine(left);
                        left = "";
                    }
                    AppendWrapped(sb, left.PadRight(DescriptionColumn), option.Description, DescriptionColumn, width);
                }
            }
            var errors = _parser.Errors?.Items;
            if (includeErrors && errors != null && errors.Any())
            {
                sb.AppendLine();
                sb.AppendLine("Errors:");
                foreach (var error in errors)
                    AppendWrapped(sb, "  * ", error.Message, 4, width);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Appends <paramref name="firstLine"/> followed by the words of <paramref name="text"/>,
        /// starting a new line indented by <paramref name="indent"/> where a word would pass
        /// <paramref name="width"/>.
        /// </summary>
        private static void AppendWrapped(StringBuilder sb, string firstLine, string text, int indent, int width)
        {
            var line = new StringBuilder(firstLine);
            var lineHasWord = false;
            foreach (var word in (text ?? "").Split((char[]) null, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (lineHasWord && line.Length + 1 + word.Length > width)
                {
                    sb.AppendLine(line.ToString());
                    line = new StringBuilder(new string(' ', indent));
                    lineHasWord = false;
                }
                line.Append(lineHasWord || line.Length > 0 && line[line.Length - 1] != ' ' ? " " : "").Append(word);
                lineHasWord = true;
            }
            sb.AppendLine(line.ToString().TrimEnd());
        }

        /// <summary>
        /// The name with the prefix of an enabled style; a remaining option's own name, which
        /// starts with "\0" and is never typed, without that character.
        /// </summary>
        private string FormatName(string name)
        {
            if (name.StartsWith('\0'))
                return name.Substring(1);
            if (name.Length > 1 && IsEnabled(OptionStyles.LongUnix))
                return "--" + name;
            if (IsEnabled(OptionStyles.ShortUnix))
                return "-" + name;
            if (IsEnabled(OptionStyles.LongUnix))
                return "--" + name;
            if (IsEnabled(OptionStyles.Windows))
                return "/" + name;
            return (IsEnabled(OptionStyles.Plus) ? "+" : "") + name;
        }

        private static string FormatValue(Option option)
        {
            if (!option.AcceptsValue || option.Name.StartsWith('\0'))
                return "";
            var names = option.ValidEnumerationValues.ToArray();
            var value = "<" + (names.Any() ? string.Join("|", names) : "value") + ">";
            if (!option.RequireExplicitAssignment)
                return " " + value;
            return option.HasDefaultValue ? "[=" + value + "]" : "=" + value;
        }

        private bool IsEnabled(OptionStyles style)
        {
            return OptionStyleManager.IsAllEnabled(_enabledOptionStyles, style);
        }
    }
}
