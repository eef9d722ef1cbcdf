// Asks the download manager for a CDN file and can be yielded on in a coroutine until the answer comes:
// then LocalPath holds the file's local path, or Error the reason it failed.
using UnityEngine;

namespace QuameVio.ServerService
{
    public class CdnRequest : CustomYieldInstruction
    {
        private bool m_isDone;

        public string LocalPath { get; private set; }
        public string Error { get; private set; }

        public override bool keepWaiting
        {
            get { return !m_isDone; }
        }

        public CdnRequest(string filenameWithExtension, Priority priority)
        {
            DownloadManager.Instance.GetLocalPathAsync(new DownloadRequest(filenameWithExtension, HandleResult, priority));
        }

        private void HandleResult(CdnResult result)
        {
            LocalPath = result.LocalPath;
            Error = result.Error;
            m_isDone = true;
        }
    }
}
