/*
 * Maps one log line, a single UDC element whose mid, sid, rid, name, value and time attributes
 * fill these properties, for XmlSerializer.
 */
using System.Xml.Serialization;

namespace NationalInstruments.UDC.Slcp.LogReader
{
    [XmlRoot("UDC", IsNullable = false, Namespace = "", ElementName = "UDC")]
    [XmlType(AnonymousType = true)]
    [System.SerializableAttribute()]
    public class SlcpRow
    {
        [XmlAttribute("mid", Namespace = null)]
        public string MachineId { get; set; }

        [XmlAttribute("sid", Namespace = null)]
        public string SessionId { get; set; }

        /// <summary>
        /// rid and time are uint, so a non-numeric or negative attribute makes deserialization
        /// fail.
        /// </summary>
        [XmlAttribute("rid", Namespace = null)]
        public uint RowId { get; set; }

        [XmlAttribute("name", Namespace = null)]
        public string Name { get; set; }

        [XmlAttribute("value", Namespace = null)]
        public string Value { get; set; }

        [XmlAttribute("time", Namespace = null)]
        public uint Time { get; set; }
    }
}
