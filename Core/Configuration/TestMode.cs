using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NationalInstruments.UDC.Core.Configuration
{
    /// <summary>
    /// Normal follows the upload schedule; Zip only zips; Both zips and uploads on every pass.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TestMode
    {
        Normal,
        Zip,
        Both
    }
}
