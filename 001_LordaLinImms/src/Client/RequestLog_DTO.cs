/*
 * Log entry of one request: method, path, headers and body as text, the IP address, source, date,
 * outcome and the user who made it. Its fixed class code makes a reply read back as this type.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of RequestLog.
    /// </summary>
    public class RequestLog_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "68a526d17cffc29a0cb78e9178b1623c";
        [JsonPropertyName("body")]
        public string Body { get; set; }
        /// <summary>
        /// With the default settings, this is read from epoch milliseconds into local time.
        /// </summary>
        [JsonPropertyName("date")]
        public DateTime? Date { get; set; }
        [JsonPropertyName("failureReason")]
        public string FailureReason { get; set; }
        [JsonPropertyName("headers")]
        public string Headers { get; set; }
        [JsonPropertyName("ipAddress")]
        public string IpAddress { get; set; }
        [JsonPropertyName("method")]
        public string Method { get; set; }
        [JsonPropertyName("path")]
        public string Path { get; set; }
        [JsonPropertyName("source")]
        public string Source { get; set; }
        /// <summary>
        /// Missing reads as false. FailureReason is a separate text field, and nothing here
        /// requires it when Successful is false.
        /// </summary>
        [JsonPropertyName("successful")]
        public bool Successful { get; set; }
        [JsonPropertyName("user")]
        public User_DTO User { get; set; }
    }
}
