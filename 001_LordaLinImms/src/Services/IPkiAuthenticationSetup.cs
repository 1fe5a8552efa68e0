/*
 * Prepares a certificate for PKI authentication against the given server.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Services
{
    public interface IPkiAuthenticationSetup
    {
        Task SetupCertificate(Uri serverUri, CancellationToken ct = default);
    }
}
