// The answer to a DownloadRequest: the file's local path, or (with no filename) the error text.
public class CdnResult
{
    public string Filename { get; private set; }
    public string LocalPath { get; private set; }
    public string Error { get; private set; }

    public bool Success
    {
        get { return string.IsNullOrEmpty(Error); }
    }

    /// new CdnResult(filename, localPath) for a file on the device; new CdnResult(null, error) for a failure.
    public CdnResult(string filename, string localPathOrError)
    {
        Filename = filename;
        if (filename != null)
        {
            LocalPath = localPathOrError;
        }
        else
        {
            Error = localPathOrError;
        }
    }
}
