using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

/// <summary>
/// Public upload route; it returns one FileMetaData_PDTO where the other upload returns a list.
/// </summary>
public sealed class FileUploadPublicResource : RestResource
{
	internal FileUploadPublicResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewUploadRequest(MultipartFormDataContent arg0)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, $"public/file")
			) { Content = arg0 };

	public Task<HttpResult<FileMetaData_PDTO>> Upload(MultipartFormDataContent arg0, CancellationToken ct = default)
		=> Call<FileMetaData_PDTO>(() => NewUploadRequest(arg0), ct);
}
