/*
 * Immutable record of server, username, provider id and auth scheme, each required at
 * initialization.
 */
namespace LordaLin.Imms.Models
{
    public sealed record LoginSwitchSessionModel
    {
        public required string ServerUri { get; init; }

        public required string Username { get; init; }

        public required long AuthenticationProviderId { get; init; }

        public required AuthScheme AuthScheme { get; init; }
    }
}
