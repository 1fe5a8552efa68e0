/*
 * Uploads a file to "public/file" by sending the caller's MultipartFormDataContent as the request
 * content without JSON wrapping. The metadata of the stored file is decoded from the reply.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class FileUploadPublicResource : RestResource
{
	internal FileUploadPublicResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewUploadRequest(MultipartFormDataContent body)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, $"public/file")
			) { Content = body };

	public Task<HttpResult<FileMetaData_PDTO>> Upload(MultipartFormDataContent body, CancellationToken ct = default)
		=> Call<FileMetaData_PDTO>(() => NewUploadRequest(body), ct);
}
