using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Reads attributes of types and members.
    /// </summary>
    internal static class MemberInfoExtensions
    {
        /// <summary>The attributes of type <typeparamref name="T"/> on the member.</summary>
        public static IEnumerable<T> GetAttributes<T>(this MemberInfo member, bool inherit)
        {
            return member.GetCustomAttributes(typeof(T), inherit).Cast<T>();
        }
    }
}
