using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Reply of auth/logout.
    /// </summary>
    public class LogoutResult
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }
    }
}
