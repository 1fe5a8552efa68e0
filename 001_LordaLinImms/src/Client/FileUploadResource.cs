/*
 * Posts the caller's multipart form to "File" without re-encoding it. Unlike the public upload,
 * the reply is decoded as a MobileListResult of FileMetaData_DTO, a list of metadata entries.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class FileUploadResource : RestResource
{
	internal FileUploadResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewUploadRequest(MultipartFormDataContent body)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, $"File")
			) { Content = body };

	public Task<HttpResult<MobileListResult<FileMetaData_DTO>>> Upload(MultipartFormDataContent body, CancellationToken ct = default)
		=> Call<MobileListResult<FileMetaData_DTO>>(() => NewUploadRequest(body), ct);
}
