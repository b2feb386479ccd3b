/*
 * Holds everything merged for one session: ids and scalar values from the first rows that set
 * them, plus lists of client, license and other entries. Equality compares the scalar fields with
 * string equality and each list as a set, ignoring order and duplicates, and GetHashCode follows
 * the same set view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.UDC.Core.Helpers;
using NationalInstruments.UDC.Slcp.LogReader.Internal;

namespace NationalInstruments.UDC.Slcp.LogReader
{
    internal class SlcpData : IEquatable<SlcpData>
    {
        public string SessionId { get; set; }
        public string MachineId { get; set; }
        public string ClientId { get; set; }
        public string ClientVersion { get; set; }
        public string ClientPath { get; set; }
        public string SessionDuration { get; set; }
        /// <summary>
        /// Lists start empty, so MergeRow can append without null checks.
        /// </summary>
        public IList<ClientData> ClientData { get; set; } = new List<ClientData>();
        public IList<LicenseData> LicenseData { get; set; } = new List<LicenseData>();

        public IList<OtherData> OtherData { get; set; } = new List<OtherData>();

        public static bool operator ==(SlcpData data1, SlcpData data2)
        {
            // A null left side equals only null; otherwise Equals decides, and it returns false
            // for a null right side.
            return data1 is null ? data2 is null : data1.Equals(data2);
        }

        public static bool operator !=(SlcpData data1, SlcpData data2)
        {
            return !(data1 == data2);
        }

        public override bool Equals(object obj)
        {
            // A null or non-SlcpData object gives false.
            return obj is SlcpData && Equals((SlcpData)obj);
        }

        public bool Equals(SlcpData other)
        {
            // SessionDuration takes no part here. Example: ClientData [A, A, B] equals [B, A],
            // since Except in both directions is empty.
            return !(other is null) &&
                   SessionId == other.SessionId &&
                   MachineId == other.MachineId &&
                   ClientId == other.ClientId &&
                   ClientPath == other.ClientPath &&
                   ClientVersion == other.ClientVersion &&
                   !ClientData.Except(other.ClientData).Any() &&
                   !other.ClientData.Except(ClientData).Any() &&
                   !LicenseData.Except(other.LicenseData).Any() &&
                   !other.LicenseData.Except(LicenseData).Any() &&
                   !OtherData.Except(other.OtherData).Any() &&
                   !other.OtherData.Except(OtherData).Any();
        }

        public override int GetHashCode()
        {
            // SessionId is combined with itself first. The lists contribute the hashes of their
            // distinct items in any order, as Equals compares them as sets; a null id throws here.
            return HashCodeHelper.CombineHashCodes(
                HashCodeHelper.CombineHashCodes(
                    HashCodeHelper.CombineHashCodes(
                        HashCodeHelper.CombineHashCodes(
                            HashCodeHelper.CombineHashCodes(
                                HashCodeHelper.CombineHashCodes(
                                    HashCodeHelper.CombineHashCodes(SessionId.GetHashCode(), SessionId.GetHashCode()),
                                    MachineId.GetHashCode()), ClientId.GetHashCode()), ClientVersion.GetHashCode()),
                        SetHashCode(ClientData)), SetHashCode(LicenseData)), SetHashCode(OtherData));
        }

        private static int SetHashCode<T>(IEnumerable<T> items)
        {
            // XOR over distinct items makes the result independent of order and repeats: [A, A, B]
            // and [B, A] both give hash(A) ^ hash(B), and an empty list gives 0.
            return items.Distinct().Aggregate(0, (hashCode, item) => hashCode ^ item.GetHashCode());
        }
    }
}
