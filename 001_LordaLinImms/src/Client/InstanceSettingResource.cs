/*
 * Reads instance settings with two parameterless GETs. "InstanceSetting" returns the full list as
 * a MobileListResult, and "InstanceSetting/LogonBanner" returns a single BooleanResult.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class InstanceSettingResource : RestResource
{
	internal InstanceSettingResource(ImmsClient client) : base(client) { }

	/// <summary>
	/// Neither builder takes arguments, so each call yields a request for the same fixed URI with
	/// no query or body.
	/// </summary>
	public HttpRequestMessage NewAllEntitiesRequest()
		=> new(
				HttpMethod.Get,
				new Uri(Client.BaseUri, $"InstanceSetting")
			);

	public Task<HttpResult<MobileListResult<InstanceSetting_MDTO>>> AllEntities(CancellationToken ct = default)
		=> Call<MobileListResult<InstanceSetting_MDTO>>(() => NewAllEntitiesRequest(), ct);

	public HttpRequestMessage NewLogonBannerRequest()
		=> new(
				HttpMethod.Get,
				new Uri(Client.BaseUri, $"InstanceSetting/LogonBanner")
			);

	public Task<HttpResult<BooleanResult>> LogonBanner(CancellationToken ct = default)
		=> Call<BooleanResult>(() => NewLogonBannerRequest(), ct);
}
