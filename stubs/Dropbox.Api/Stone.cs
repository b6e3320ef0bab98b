// Stand-in for the Dropbox.Api package (not served): a download's metadata and content.
namespace Dropbox.Api.Stone;

public interface IDownloadResponse<out TResponse> : IDisposable
{
    TResponse Response { get; }

    Task<Stream> GetContentAsStreamAsync();
}

internal sealed class FileDownload<TResponse> : IDownloadResponse<TResponse>
{
    private readonly string _file;
    private Stream _content;

    public FileDownload(TResponse response, string file)
    {
        Response = response;
        _file = file;
    }

    public TResponse Response { get; }

    public Task<Stream> GetContentAsStreamAsync()
    {
        // Content comes from a local file, not from the HTTP response body as in Dropbox.Api.
        _content = File.OpenRead(_file);
        return Task.FromResult(_content);
    }

    public void Dispose()
    {
        _content?.Dispose();
    }
}
