/*
 * One object serves as both ordering and equality for option names, and for option groups by Id,
 * following one case-sensitivity setting. That setting makes sorted sets, sorted dictionaries and
 * hashed dictionaries agree on which names collide.
 */
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Belmeto.CommandLine
{
    internal class OptionNameComparer : IComparer<OptionGroup>, IEqualityComparer<OptionGroup>, IComparer<string>, IEqualityComparer<string>
    {
        #region Constructor

        public OptionNameComparer(bool isCaseSensitive)
        {
            IsCaseSensitive = isCaseSensitive;
        }

        #endregion Constructor

        #region Methods

        #region Interface Implementations

        #region System.Collections.Generic.IComparer<OptionGroup> Members

        /// <summary>
        /// Group Ids are compared by culture under the current UI culture rather than ordinally,
        /// and case is ignored when names are case-insensitive. A null group throws.
        /// </summary>
        public int Compare(OptionGroup x, OptionGroup y)
        {
            if (x == null)
                throw new ArgumentNullException("x");
            if (y == null)
                throw new ArgumentNullException("y");

            return String.Compare(x.Id, y.Id, !IsCaseSensitive, CultureInfo.CurrentUICulture);
        }

        #endregion

        #region System.Collections.Generic.IComparer<string> Members

        public int Compare(string x, string y)
        {
            // Null is allowed here and sorts before any string; two nulls compare equal.
            // Ordinal, since a culture ignores the NUL that starts a remaining option's name.
            return String.Compare(x, y, IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region IEqualityComparer<OptionGroup> Members

        public bool Equals(OptionGroup x, OptionGroup y)
        {
            return (Compare(x, y) == 0);
        }

        public bool Equals(string x, string y)
        {
            return Compare(x, y) == 0;
        }

        /// <summary>
        /// In case-insensitive mode the Id is uppercased under the current UI culture before
        /// hashing, so "io" and "IO" hash alike.
        /// </summary>
        public int GetHashCode(OptionGroup obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            if (!IsCaseSensitive)
                return obj.Id.ToUpper(System.Globalization.CultureInfo.CurrentUICulture).GetHashCode();
            return obj.Id.GetHashCode();
        }

        /// <summary>
        /// Uses OrdinalIgnoreCase hashing in case-insensitive mode, the same rule Compare(string,
        /// string) applies, so "Verbose" and "verbose" hash alike. Null throws here even though
        /// Compare accepts it.
        /// </summary>
        public int GetHashCode(string obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            if (!IsCaseSensitive)
                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
            return obj.GetHashCode();
        }

        #endregion

        #endregion Interface Implementations

        #endregion Methods

        #region Properties

        /// <summary>
        /// Fixed by the constructor and used by every comparison and hash above.
        /// </summary>
        public bool IsCaseSensitive { get; private set; }

        #endregion Properties
    }
}
