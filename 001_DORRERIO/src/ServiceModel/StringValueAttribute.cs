/*
 * Attaches a text value to a property or field and reads it back for an enum member through
 * GetStringValue.
 */
using System;
using System.Reflection;

namespace DORRERIO.ServiceModel
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class StringValueAttribute : Attribute
    {
        private string value;

        public string Value
        {
            get { return value; }
        }

        public StringValueAttribute(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// Looks up the field named by value.ToString() on the value's type, which for a defined
        /// enum member is that member, and returns the Value of its first StringValue attribute, or
        /// an empty string if it has none. The value must be non-null and must name such a field.
        /// Otherwise GetField returns null and the attribute lookup throws.
        /// </summary>
        public static string GetStringValue(object value)
        {
            var output = string.Empty;
            var type = value.GetType();
            var fi = type.GetField(value.ToString());

            var attrs =
                fi.GetCustomAttributes(typeof(StringValueAttribute), false) as
                    StringValueAttribute[];

            if (attrs.Length > 0)
            {
                output = attrs[0].Value;
            }

            return output;
        }
    }
}
