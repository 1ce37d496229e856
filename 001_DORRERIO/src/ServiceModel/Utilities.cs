/*
 * Shared helpers: the check character that closes each terminal frame, and the default value
 * declared on an enum type.
 */
using System;
using System.Text;

namespace DORRERIO.ServiceModel
{
    internal static class Utilities
    {
        /// <summary>
        /// XORs the ASCII byte of each character; Encoding.ASCII turns any non-ASCII character into
        /// '?' first. For "AB" the result is 65 ^ 66 = 3. A result of 13, 17 or 19 is replaced by
        /// 10, so the check character never takes those values.
        /// </summary>
        public static char CalculateLongitudinalRedundancyCheck(string source)
        {
            int result = 0;

            for (int i = 0; i < source.Length; i++)
            {
                result ^= Encoding.ASCII.GetBytes(source.Substring(i, 1))[0];
            }

            if (result == 13
                || result == 17
                || result == 19)
                result = 10;

            return (char)result;
        }

        /// <summary>
        /// Returns the value of the first DefaultValue attribute on the enum type, or the zero
        /// value when there is none; an attribute value that is not a boxed TEnum makes the cast
        /// throw.
        /// </summary>
        public static TEnum GetDefaultValue<TEnum>()
            where TEnum : struct
        {
            Type t = typeof(TEnum);
            var attributes = (System.ComponentModel.DefaultValueAttribute[])
                t.GetCustomAttributes(typeof(System.ComponentModel.DefaultValueAttribute), false);

            if (attributes != null &&
                attributes.Length > 0)
            {
                return (TEnum)attributes[0].Value;
            }
            else
            {
                return default(TEnum);
            }
        }
    }
}
