/*
 * Lets the user pick a client certificate from the current user's personal store and attaches it
 * to the HTTP handler of a client created for the server. The only certificates offered are those
 * valid now, holding a private key and listing the given enhanced key usage OID.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using LordaLin.Imms.Client;
using LordaLin.Imms.Services;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class Win32PkiSetup : IPkiAuthenticationSetup
{
	private readonly IImmsClientFactory clientFactory;

	public Win32PkiSetup(IImmsClientFactory clientFactory)
	{
		this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
	}

	public Task SetupCertificate(Uri serverUri, CancellationToken ct = default)
	{
		using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
		store.Open(OpenFlags.OpenExistingOnly);

		var options = store.Certificates
			.Find(X509FindType.FindByTimeValid, DateTime.Now, false)
			.OfType<X509Certificate2>()
			.Where(it => it.HasPrivateKey
				&& it.Extensions.OfType<X509EnhancedKeyUsageExtension>()
						.Any(x => x.EnhancedKeyUsages.OfType<Oid>().Any(oid => oid.Value is "1.3.6.1.5.5.7.3.2")));

		var selLocation = new X509Certificate2Collection(options.ToArray());
		var certs = X509Certificate2UI.SelectFromCollection(selLocation, "PKI/CAC Authentication", "Please select a certificate from the following list", X509SelectionFlag.SingleSelection, Win32NativeMethods.GetActiveWindow());
		// With single selection, at most one certificate comes back. An empty result means the
		// dialog was dismissed and is reported as cancellation.
		if(certs.Count == 0) throw new OperationCanceledException();

		clientFactory.NewImmsClient(serverUri).Dispose();

		// The cast throws InvalidCastException if the client's handler is not an
		// HttpClientHandler.
		var handler = (System.Net.Http.HttpClientHandler)clientFactory
			.NewImmsClient(serverUri)
			.HttpHandler;

		handler.ClientCertificateOptions = System.Net.Http.ClientCertificateOption.Manual;

		foreach(var it in certs)
		{
			// In manual mode the handler sends only the certificates in ClientCertificates. The
			// Contains check skips a certificate the handler already holds.
			if(!handler.ClientCertificates.Contains(it)) handler.ClientCertificates.Add(it);
		}

		return Task.CompletedTask;
	}
}
