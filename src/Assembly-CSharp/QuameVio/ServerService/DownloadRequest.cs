// A queued wish for one CDN file; the callback receives the local path or the error.
using System;
using QuameVio.ServerService;

public class DownloadRequest
{
    public string Filename { get; private set; }
    public Action<CdnResult> ResultCallback { get; private set; }
    public Priority Priority { get; private set; }

    public DownloadRequest(string filename, Action<CdnResult> resultCallback, Priority priority = Priority.Normal)
    {
        Filename = filename;
        ResultCallback = resultCallback;
        Priority = priority;
    }
}
