/*
 * Holds one client record parsed from a CLIENT_DATA row and gives it value equality, so records
 * can be compared and hashed as set members in SlcpData.Equals.
 */
using System;
using NationalInstruments.UDC.Core.Helpers;

namespace NationalInstruments.UDC.Slcp.LogReader.Internal
{
    internal struct ClientData : IEquatable<ClientData>
    {
        public string ClientId { get; set; }
        public string Version { get; set; }
        public string Serial { get; set; }
        public string Reserved { get; set; }

        /// <summary>
        /// As a struct it is never null, so both operators go straight to Equals.
        /// </summary>
        public static bool operator ==(ClientData data1, ClientData data2)
        {
            return data1.Equals(data2);
        }

        public static bool operator !=(ClientData data1, ClientData data2)
        {
            return !(data1 == data2);
        }

        public override bool Equals(object obj)
        {
            return obj is ClientData && Equals((ClientData)obj);
        }

        /// <summary>
        /// Compares all four strings with ordinal string equality; two records with null in the
        /// same field are equal, and a null never equals an empty string.
        /// </summary>
        public bool Equals(ClientData other)
        {
            return ClientId == other.ClientId && Version == other.Version && Serial == other.Serial &&
                   Reserved == other.Reserved;
        }

        public override int GetHashCode()
        {
            // Combines ClientId with itself first; a null field hashes as 0.
            return HashCodeHelper.CombineHashCodes(
                HashCodeHelper.CombineHashCodes(
                    HashCodeHelper.CombineHashCodes(HashCodeHelper.CombineHashCodes(ClientId?.GetHashCode() ?? 0,
                        ClientId?.GetHashCode() ?? 0), Version?.GetHashCode() ?? 0), Serial?.GetHashCode() ?? 0),
                Reserved?.GetHashCode() ?? 0);
        }
    }
}
