/*
 * Marks a property or field with a width in characters, stored by the constructor and read back
 * through Value.
 */
using System;

namespace DORRERIO.ServiceModel
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class FieldLengthAttribute : Attribute
    {
        private int value;

        public int Value
        {
            get { return value; }
        }

        public FieldLengthAttribute(int value)
        {
            this.value = value;
        }
    }
}
