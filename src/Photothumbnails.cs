/// <summary>
/// One item of a day's content list on the camera: its thumbnail URL, the file URL, the type
/// shown and opened by ContentView ("Photo" for a still, "Movie" otherwise) and its content uri.
/// </summary>
public class Photothumbnails
{
    string mThumbnailUrl;
    string mUrlFile;
    string mTypeFile;
    string mUri;

    /// <summary>
    /// contentKind is the camera's kind of content, e.g. "still" or "movie_mp4".
    /// </summary>
    public Photothumbnails(string thumbnailUrl, string urlFile, string contentKind, string uri)
    {
        mThumbnailUrl = thumbnailUrl;
        mUrlFile = urlFile;
        mTypeFile = contentKind == "still" ? "Photo" : "Movie";
        mUri = uri;
    }

    public string getThumbnailUrl()
    {
        return mThumbnailUrl;
    }

    public string getUrlFile()
    {
        return mUrlFile;
    }

    public string getTypeFile()
    {
        return mTypeFile;
    }

    public string getUri()
    {
        return mUri;
    }
}
