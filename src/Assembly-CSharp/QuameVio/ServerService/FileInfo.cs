// The download manager's record of one CDN file (not System.IO.FileInfo): where it comes from, where it is kept,
// its state, timestamps and size. Immutable: each Set… returns an updated copy.
using System;

namespace QuameVio.ServerService
{
    /// <summary>
    /// As a struct, each Set… method copies this, changes one property on the copy and returns it.
    /// The value it was called on never changes, so a caller that drops the returned value loses
    /// the change.
    /// </summary>
    public struct FileInfo
    {
        private readonly long m_fileSizeOnServer;

        public string Filename { get; private set; }
        public string DownloadUri { get; private set; }
        public string LocalPath { get; private set; }
        public FileStateEnum FileState { get; private set; }
        public DateTimeOffset LastModifiedOnServer { get; private set; }
        public DateTimeOffset LastModifiedOnClient { get; private set; }
        public long FileSizeOnClient { get; private set; }

        /// <summary>
        /// Sets every field from its argument; the server size goes into the readonly field, which
        /// the Set… copies carry along.
        /// </summary>
        public FileInfo(string filename, string downloadUri, string localPath, FileStateEnum fileState,
            DateTimeOffset lastModifiedOnServer, DateTimeOffset lastModifiedOnClient, long fileSizeOnServer, long fileSizeOnClient)
        {
            m_fileSizeOnServer = fileSizeOnServer;
            Filename = filename;
            DownloadUri = downloadUri;
            LocalPath = localPath;
            FileState = fileState;
            LastModifiedOnServer = lastModifiedOnServer;
            LastModifiedOnClient = lastModifiedOnClient;
            FileSizeOnClient = fileSizeOnClient;
        }

        /// <summary>
        /// A file known only by name and state: no download URI or local path, default timestamps,
        /// and both sizes -1, which keeps them apart from a real size of 0.
        /// </summary>
        public FileInfo(string filename, FileStateEnum fileState)
            : this(filename, null, null, fileState, default(DateTimeOffset), default(DateTimeOffset), -1, -1)
        {
        }

        public FileInfo SetDownloadUri(string downloadUri)
        {
            // Copying this copies every field, including the server size, which none of these
            // methods change.
            FileInfo copy = this;
            copy.DownloadUri = downloadUri;
            return copy;
        }

        public FileInfo SetLocalPath(string localPath)
        {
            FileInfo copy = this;
            copy.LocalPath = localPath;
            return copy;
        }

        public FileInfo SetState(FileStateEnum fileState)
        {
            FileInfo copy = this;
            copy.FileState = fileState;
            return copy;
        }

        public FileInfo SetServerModifiedTimestamp(DateTimeOffset lastModifiedOnServer)
        {
            FileInfo copy = this;
            copy.LastModifiedOnServer = lastModifiedOnServer;
            return copy;
        }

        public FileInfo SetClientModified(DateTimeOffset lastModifiedOnClient)
        {
            FileInfo copy = this;
            copy.LastModifiedOnClient = lastModifiedOnClient;
            return copy;
        }

        /// <summary>
        /// Follows the same copy pattern as the Set… methods despite its name; only the client size
        /// changes.
        /// </summary>
        public FileInfo ChangeClientFileSize(long fileSizeOnClient)
        {
            FileInfo copy = this;
            copy.FileSizeOnClient = fileSizeOnClient;
            return copy;
        }
    }
}
