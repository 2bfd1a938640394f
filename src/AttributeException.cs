using System;

namespace Belmeto.CommandLine
{
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>An exception type that can only be thrown whenever the internal rules are defied.</summary>
    internal class AttributeException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="AttributeException"/> class.</summary>
        public AttributeException()
            : this("Attribute Exception")
        {
        }

        /// <summary>Initializes a new instance of the <see cref="AttributeException"/> class.</summary>
        /// <param name="message">The message.</param>
        public AttributeException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="AttributeException"/> class.</summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public AttributeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="AttributeException"/> class.</summary>
        /// <param name="attributeType">Type of the attribute.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="message">The message.</param>
        public AttributeException(Type attributeType, Type objectType, string message)
            : this(string.Format(CultureInfo.CurrentUICulture, "In attribute {0} defined on {1}; {2}", attributeType.Name, objectType.FullName, message))
        {
        }

        /// <summary>Initializes a new instance of the <see cref="AttributeException"/> class.</summary>
        /// <param name="attributeType">Type of the attribute.</param>
        /// <param name="member">The member.</param>
        /// <param name="message">The message.</param>
        public AttributeException(Type attributeType, MemberInfo member, string message)
            : this(string.Format(CultureInfo.CurrentUICulture, "In attribute {0} defined on member \"{1}\" of {2}; {3}", attributeType.Name, member.Name, member.DeclaringType?.FullName ?? "unknown", message))
        {
        }

        /// <summary>Initializes a new instance of the <see cref="AttributeException"/> class.</summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        protected AttributeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
