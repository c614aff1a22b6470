/// <summary>
/// Where a route's video comes from: none, streamed over http(s), or a downloaded file.
/// </summary>
public enum VideoSource
{
    None,
    Stream,
    Download
}
