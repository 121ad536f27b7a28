using System;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace FTPManager
{
    class UnManagedFileStream
    {
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const uint STGM_DELETEONRELEASE = 0x4000000;
        private const uint STGM_SHARE_DENY_WRITE = 0x00000020;
        private const uint STGM_SHARE_DENY_NONE = 0x00000040;
        private const uint STGM_READ = 0x00000000;

        private IStream stream;
        private string _sFilePath = string.Empty;
        public UnManagedFileStream(string sFilePath)
        {
            _sFilePath = sFilePath;
        }
        public IStream oCreateFileStream()
        {
            try
            {
                // Opens read-only with other writers denied, so the size and contents cannot
                // change while the stream is held; failures are swallowed and leave the stream
                // null.
                SHCreateStreamOnFile(_sFilePath, STGM_SHARE_DENY_WRITE, out stream);
            }
            catch (Exception)
            {
            }

            // Returns null when the file could not be opened, so callers must check before use.
            return stream;

        }
        //call SHCreateStreamOnFileW to query the file stream object
        [DllImport("shlwapi.dll", EntryPoint = "SHCreateStreamOnFileW", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        static extern void SHCreateStreamOnFile(string fileName, uint mode, out IStream stream);

        /// <summary>
        /// Releases the stream, so the file is no longer held open.
        /// </summary>
        public void vCloseFileStream()
        {
            if (stream != null)
                Marshal.ReleaseComObject(stream);
            stream = null;
        }

        /// <summary>
        /// Returns 0 unless a stream from oCreateFileStream is open, so an unopened file and an
        /// empty file look the same.
        /// </summary>
        public long lGetFileSize()
        {
            long filesize = 0;
            if (stream != null)
            {
                System.Runtime.InteropServices.ComTypes.STATSTG stat;
                stream.Stat(out stat, 0);
                filesize = stat.cbSize;
            }

            return filesize;
        }
    }
}
