/*
 * Key/value string pair with value equality: two instances are equal when both strings match by
 * ordinal comparison, nulls included.
 */
using NationalInstruments.UDC.Core.Helpers;
using System;

namespace NationalInstruments.UDC.Slcp.LogReader
{
    internal struct OtherData : IEquatable<OtherData>
    {
        public string Key { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Both operators route through Equals(OtherData), so == and Equals always agree.
        /// </summary>
        public static bool operator ==(OtherData data1, OtherData data2)
        {
            return data1.Equals(data2);
        }

        public static bool operator !=(OtherData data1, OtherData data2)
        {
            return !(data1 == data2);
        }

        public override bool Equals(object obj)
        {
            return (obj is OtherData) && Equals((OtherData) obj);
        }

        public bool Equals(OtherData other)
        {
            return Key == other.Key && Value == other.Value;
        }

        public override int GetHashCode()
        {
            // Unlike Equals, this throws NullReferenceException when Key or Value is null.
            int hashCode = HashCodeHelper.CombineHashCodes(Key.GetHashCode(), Key.GetHashCode());
            hashCode = HashCodeHelper.CombineHashCodes(hashCode, Value.GetHashCode());
            return hashCode;
        }
    }
}
