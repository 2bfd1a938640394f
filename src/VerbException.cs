/*
 * Exception for verb errors during parsing. One constructor appends a sentence listing the
 * available verbs to the caller's message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace Belmeto.CommandLine
{
	/// <summary>The verb exception.</summary>
	internal class VerbException : ParseException
    {
        /// <inheritdoc />
        public VerbException()
        {
        }

        /// <inheritdoc />
        public VerbException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public VerbException(string message, CommandLineVerbAttribute[] availableVerbs)
            : this(message + ExpectedVerbsMessage(availableVerbs))
        {
        }

        /// <inheritdoc />
        public VerbException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <inheritdoc />
        protected VerbException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

	    /// <summary>
	    /// Create expected verbs message from the string.
	    /// </summary>
	    /// <param name="availableVerbs">
	    /// The available verbs.
	    /// </param>
	    /// <returns>
	    /// The message describing the expected vervs.
	    /// </returns>
	    public static string ExpectedVerbsMessage(CommandLineVerbAttribute[] availableVerbs)
        {
	        if (availableVerbs == null)
	        {
		        throw new ArgumentNullException("availableVerbs");
	        }

	        // Duplicate verb names are removed from the joined list, but the choice below counts
	        // the array before de-duplication. Two entries with the same FullVerb therefore still
	        // get the plural wording.
	        var verbString = string.Join(", ", availableVerbs.Select(v => v.FullVerb).Distinct());
            // Each text starts with a space so it follows the caller's message directly. Example:
            // verbs add and remove give " Available verbs are add, remove", while a single add
            // gives " Expected verb is: add".
            return (availableVerbs.Length == 0
                        ? " Verbs not specified!?!"
                        : availableVerbs.Length > 1
                              ? string.Format(" Available verbs are {0}", verbString)
                              : string.Format(" Expected verb is: {0}", availableVerbs.First().FullVerb))
                .TrimEnd();
        }
    }
}
