using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Reply of auth/login and auth/pkilogin. A failed login may arrive with status 401 and this
    /// body; Reason then says why, or RedirectUrl/RedirectParametersJSON point to an external
    /// sign-in.
    /// </summary>
    public class AuthenticateResult
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }
        [JsonPropertyName("entity")]
        public User_MDTO Entity { get; set; }
        [JsonPropertyName("reason")]
        public LoginFailed? Reason { get; set; }
        [JsonPropertyName("errorMessage")]
        public string ErrorMessage { get; set; }
        [JsonPropertyName("redirectUrl")]
        public string RedirectUrl { get; set; }
        [JsonPropertyName("redirectParametersJSON")]
        public string RedirectParametersJSON { get; set; }
    }
}
