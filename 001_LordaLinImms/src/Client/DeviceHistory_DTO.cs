/*
 * A snapshot of a device built on DeviceBase_DTO, tied to a journal, to the device itself and to
 * the snapshot before it. Its EAV values are split into six typed lists, and each element of those
 * lists points back to this snapshot through its History property.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceHistory.
    /// </summary>
    public class DeviceHistory_DTO : DeviceBase_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "6b8f5f7ea51e6bb483f17b1a9839bcca";
        [JsonPropertyName("journal")]
        public Journal_DTO Journal { get; set; }
        [JsonPropertyName("device")]
        public Device_DTO Device { get; set; }
        /// <summary>
        /// Each snapshot can reference an earlier one, so snapshots form a chain that is walked
        /// through Previous.
        /// </summary>
        [JsonPropertyName("previous")]
        public DeviceHistory_DTO Previous { get; set; }
        /// <summary>
        /// One list per value type: choice, double, file, long, string, and datetime, which is held
        /// in TimeFields.
        /// </summary>
        [JsonPropertyName("choiceFields")]
        public IList<DeviceHistoryChoice_DTO> ChoiceFields { get; set; }
        [JsonPropertyName("doubleFields")]
        public IList<DeviceHistoryDouble_DTO> DoubleFields { get; set; }
        [JsonPropertyName("fileFields")]
        public IList<DeviceHistoryFile_DTO> FileFields { get; set; }
        [JsonPropertyName("longFields")]
        public IList<DeviceHistoryLong_DTO> LongFields { get; set; }
        [JsonPropertyName("stringFields")]
        public IList<DeviceHistoryString_DTO> StringFields { get; set; }
        [JsonPropertyName("timeFields")]
        public IList<DeviceHistoryDatetime_DTO> TimeFields { get; set; }
    }
}
