/*
 * Builds a multipart/form-data body part by part. JSON, file and stream parts are created by the
 * owning RestResource, so they follow its serializer and content-type rules. Each Add method
 * checks its arguments and returns the builder for chaining. Build and the implicit conversion
 * both return the same MultipartFormDataContent instance, so parts added after Build still end up
 * in it.
 */
using System.Net.Http.Headers;
using System.Text.Json;

namespace LordaLin.Imms.Client;

public class MultipartFormDataContentBuilder
{
    private readonly RestResource resource;
    private readonly MultipartFormDataContent content;

    /// <summary>
    /// Internal, so builders are created through RestResource.NewMultipartFormData.
    /// </summary>
    internal MultipartFormDataContentBuilder(RestResource resource)
    {
        this.resource = resource ?? throw new ArgumentNullException(nameof(resource));
        content = new();
    }


    public MultipartFormDataContentBuilder AddValue(string name, string? value)
    {
        if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

        // A null value is skipped without error, while an empty string still adds a part.
        if (value is not null)
            content.Add(new StringContent(value), name);
        return this;
    }

    public MultipartFormDataContentBuilder AddJson(string name, object? value)
    {
        if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

        if (value is null) return this;

        // The part is serialized now with the client's DtoSerializer and gets an application/json;
        // charset=utf-8 header.
        HttpContent content = resource.NewJsonContent(value);
        this.content.Add(content, name);
        return this;
    }


    public MultipartFormDataContentBuilder AddFile(string name, string filePath, string? contentType = default)
    {
        if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
        if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));

        // NewFileContent opens the file at once, so a missing file throws here rather than at send
        // time.
        HttpContent fileContent = resource.NewFileContent(filePath, contentType);
        // The part's file name is the last path segment; for example, "/tmp/scan.pdf" becomes
        // "scan.pdf".
        content.Add(fileContent, name, Path.GetFileName(filePath));
        return this;
    }

    public MultipartFormDataContentBuilder AddStream(string name, Stream stream, string fileName,
                                                     string? contentType = default)
    {
        if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
        if (stream is null) throw new ArgumentNullException(nameof(stream));
        if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException(nameof(fileName));

        // The stream is not copied; it is read when the content is sent and disposed along with
        // the StreamContent.
        HttpContent fileContent = resource.NewStreamContent(stream, contentType);
        content.Add(fileContent, name, fileName);
        return this; // 以便继续 build
    }


    public MultipartFormDataContent Build()
    {
        return content;
    }

    public static implicit operator MultipartFormDataContent(MultipartFormDataContentBuilder builder)
    {
        return builder.Build();
    }
}
