using System.Reflection;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// The name, version and copyright shown at the top of the usage text.
    /// </summary>
    public class ApplicationInfo
    {
        /// <summary>Takes the name, version and copyright from the entry assembly.</summary>
        public ApplicationInfo()
        {
            var assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
                return;
            ApplicationName = assembly.GetName().Name;
            Version = assembly.GetName().Version?.ToString();
            Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        }

        /// <summary>Gets or sets the application name.</summary>
        public string ApplicationName { get; set; }

        /// <summary>Gets the copyright.</summary>
        public string Copyright { get; }

        /// <summary>Gets the version.</summary>
        public string Version { get; }
    }
}
