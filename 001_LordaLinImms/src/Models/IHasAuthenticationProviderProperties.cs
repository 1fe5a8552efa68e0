/*
 * Exposes read-only string key/value pairs; unlike a dictionary, the collection type allows
 * duplicate keys.
 */
using System.Collections.Generic;

namespace LordaLin.Imms.Models
{
    public interface IHasAuthenticationProviderProperties
    {
        IReadOnlyCollection<KeyValuePair<string, string>> AuthenticationProviderProperties { get; }
    }
}
