/*
 * Value type for one license entry from a logged session: component name, parsed key/value data,
 * raw text and session text. Equality compares the strings and treats Data as a set of key/value
 * pairs, and the hash is built to agree with that.
 */
using NationalInstruments.UDC.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.UDC.Slcp.LogReader
{
    internal struct LicenseData : IEquatable<LicenseData>
    {
        public string Component { get; set; }
        public IDictionary<string, string> Data { get; set; }
        public string RawData { get; set; }
        public string SessionData { get; set; }

        /// <summary>
        /// Both operators delegate to Equals(LicenseData), so they behave exactly like it,
        /// including on a null Data.
        /// </summary>
        public static bool operator ==(LicenseData data1, LicenseData data2)
        {
            return data1.Equals(data2);
        }

        public static bool operator !=(LicenseData data1, LicenseData data2)
        {
            return !(data1 == data2);
        }

        public override bool Equals(object obj)
        {
            return (obj is LicenseData) && Equals((LicenseData) obj);
        }

        /// <summary>
        /// Data is compared with Except in both directions, so dictionaries holding the same pairs
        /// are equal whatever their order; a null Data on either side makes Except throw.
        /// </summary>
        public bool Equals(LicenseData other)
        {
            return Component == other.Component
                && !Data.Except(other.Data).Any()
                && !other.Data.Except(Data).Any()
                && RawData == other.RawData
                && SessionData == other.SessionData;
        }

        public override int GetHashCode()
        {
            // Throws when Component, RawData or SessionData is null; a null Data value hashes as 0.
            // Data is sorted first so that equal dictionaries hash the same regardless of order.
            int hashCode = HashCodeHelper.CombineHashCodes(Component.GetHashCode(), Component.GetHashCode());
            hashCode = HashCodeHelper.CombineHashCodes(hashCode, RawData.GetHashCode());
            hashCode = HashCodeHelper.CombineHashCodes(hashCode, SessionData.GetHashCode());
            // The invariant-culture sort only fixes the order in which pairs are combined; the key
            // and value hashes use the default string hash.
            foreach (var kvp in new SortedDictionary<string, string>(Data, StringComparer.InvariantCulture))
            {
                hashCode = HashCodeHelper.CombineHashCodes(hashCode, kvp.Key.GetHashCode());
                hashCode = HashCodeHelper.CombineHashCodes(hashCode, kvp.Value?.GetHashCode() ?? 0);
            }
            return hashCode;
        }
    }
}
