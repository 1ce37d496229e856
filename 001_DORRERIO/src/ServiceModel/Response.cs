/*
 * Abstract base for terminal replies returned over WCF. The KnownType list lets the data contract
 * serializer handle these subclasses wherever a Response is declared. Each subclass parses a
 * terminal record through TryParse or TryParseJSON.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace DORRERIO.ServiceModel
{
    [DataContract]
    [KnownType(typeof(PosStaticData))]
    [KnownType(typeof(BatchTotalsData))]
    [KnownType(typeof(BatchCloseData))]
    [KnownType(typeof(TransactionInfo))]
    [KnownType(typeof(TransactionData))]
    public abstract class Response
    {
        private bool isError;
        private int size;

        [DataMember(IsRequired = true)]
        public bool IsError { get { return isError; } set { isError = value; } }

        [DataMember(IsRequired = true)]
        public int Size { get { return size; } protected set { size = value; } }

        public abstract bool TryParse(string record);

        public abstract bool TryParseJSON(string record);

        /// <summary>
        /// Looks up the public property named attr on the runtime type and returns its FieldLength
        /// value; a wrong name, or a property without the attribute, makes this throw.
        /// </summary>
        protected int FieldLength(string attr)
        {
            Type t = GetType();
            var propertyInfo = t.GetProperty(attr);
            var customAttribute = (FieldLengthAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(FieldLengthAttribute));

            return customAttribute.Value;
        }

    }
}
