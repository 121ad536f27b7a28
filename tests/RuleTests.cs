/*
 * Exercises FTPUpload, S3Upload, frmCheckConnection and UnManagedFileStream inside the test
 * process rather than through the executable. Most upload tests go through Upload, which repeats
 * the upload dialog's order of calls: nParseSetings, then bConnect, then the event subscriptions,
 * then DoAction. It collects each item's completion code from ActionCompleteEvent. The value an
 * ErrorOccuredEvent handler returns is the answer to that error, which is how the tests choose to
 * ignore or retry. IsOpenInThisProcess reads /proc/self/fd, so that check works only on Linux.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FTPManager.FTPHandler;
using Xunit;

namespace FTPManager.Tests
{
    /// <summary>
    /// The connection tests, and the rules and branches that the upload jobs rest on, through the
    /// program's own classes.
    /// </summary>
    [Collection("servers")]
    public class RuleTests
    {
        /// <summary>
        /// Same fixture type as JobTests, passed in by xUnit.
        /// </summary>
        readonly Servers oServers;

        public RuleTests(Servers oServers)
        {
            this.oServers = oServers;
        }

        [Fact]
        public void FtpConnectionTestShowsWhetherTheServerTookTheLogin()
        {
            // Only the server elements and no items, since a connection test has nothing to
            // upload.
            string sSettings = oServers.Settings(oServers.FtpElements("check"));
            Assert.Equal(StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_SUCCESSFUL, CheckConnection("-check", "-u", Servers.User, "-p", Servers.Password, "-a", sSettings));
            // A refused login shows the error text and a newline, followed by detail that is not
            // compared.
            Assert.StartsWith(StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_ERR + "\n", CheckConnection("-check", "-u", Servers.User, "-p", "wrong", "-a", sSettings));
        }

        [Fact]
        public void S3ConnectionTestShowsWhetherTheBucketIsThere()
        {
            oServers.MakeBucket("check");
            // S3 has its own success and error strings, the _1 variants, and a bucket that was
            // never made must fail the test.
            Assert.Equal(StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_SUCCESSFUL_1, CheckConnection("-check", "-s3", "-u", "KEY", "-p", "SECRET", "-a", oServers.Settings("<BucketName>check</BucketName>")));
            Assert.StartsWith(StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_ERR_1 + "\n", CheckConnection("-check", "-s3", "-u", "KEY", "-p", "SECRET", "-a", oServers.Settings("<BucketName>nobucket</BucketName>")));
        }

        [Fact]
        public void ParsingCountsTheItemsAndRejectsAMissingElementOrARepeatedSource()
        {
            string[] item = { "file", oServers.NewFile("a.bin", 10), "a.bin" };
            string sHostName;
            // A file item plus a folder item count as 2 for FTP, and the one file alone counts as
            // 1 for S3.
            Assert.Equal(2, new FTPUpload().nParseSetings(oServers.Settings(oServers.FtpElements("d"), item, new[] { "folder", oServers.Work, "f" }), Servers.User, Servers.Password, out sHostName));
            Assert.Equal(1, new S3Upload().nParseSetings(oServers.Settings("<BucketName>b</BucketName>", item), "KEY", "SECRET", out sHostName));
            // Sizing the files leaves none of them open.
            Assert.False(IsOpenInThisProcess(item[1]));
            // Server and port alone lack elements that FtpElements supplies, so parsing returns
            // -99 instead of a count.
            Assert.Equal(-99, new FTPUpload().nParseSetings(oServers.Settings("<server>127.0.0.1</server><port>21</port>", item), Servers.User, Servers.Password, out sHostName));
            // The same item given twice is a repeated source, and both classes reject it with -99.
            Assert.Equal(-99, new FTPUpload().nParseSetings(oServers.Settings(oServers.FtpElements("d"), item, item), Servers.User, Servers.Password, out sHostName));
            Assert.Equal(-99, new S3Upload().nParseSetings(oServers.Settings("<BucketName>b</BucketName>", item, item), "KEY", "SECRET", out sHostName));
        }

        [Fact]
        public void FtpConnectTellsARefusedLoginFromAServerThatIsNotThere()
        {
            string sError, sHostName;
            bool bIsConnectionError;
            FTPUpload oRefused = new FTPUpload();
            oRefused.nParseSetings(oServers.Settings(oServers.FtpElements("d")), Servers.User, "wrong", out sHostName);
            // A wrong password fails the connect, but bIsConnectionError stays false because a
            // server did answer.
            Assert.False(oRefused.bConnect(Servers.User, "wrong", out sError, out bIsConnectionError));
            Assert.False(bIsConnectionError);

            FTPUpload oNoServer = new FTPUpload();
            oNoServer.nParseSetings(oServers.Settings(oServers.FtpElements("d", Servers.FreePort())), Servers.User, Servers.Password, out sHostName);
            // With nothing listening on a free port, the failure is flagged as a connection error.
            Assert.False(oNoServer.bConnect(Servers.User, Servers.Password, out sError, out bIsConnectionError));
            Assert.True(bIsConnectionError);

            // A server that takes the connection and never answers fails after connectiontimeout
            // (30000 ms).
            TcpListener oSilent = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the OS pick a free port, read back from LocalEndpoint below. The
            // listener takes connections into its backlog but never replies.
            oSilent.Start();
            try
            {
                FTPUpload oSilentServer = new FTPUpload();
                oSilentServer.nParseSetings(oServers.Settings(oServers.FtpElements("d", ((IPEndPoint)oSilent.LocalEndpoint).Port)), Servers.User, Servers.Password, out sHostName);
                // The connect runs on a pool thread so the test can cap its wait. The task yields
                // true only when the connect failed and the failure counts as a connection error.
                Task<bool> oConnect = Task.Run(() =>
                {
                    string sSilentError;
                    bool bIsSilentConnectionError;
                    return !oSilentServer.bConnect(Servers.User, Servers.Password, out sSilentError, out bIsSilentConnectionError) && bIsSilentConnectionError;
                });
                // 90000 ms leaves room above the 30000 ms timeout before the test gives up.
                Assert.True(oConnect.Wait(90000), "the connection did not time out");
                Assert.True(oConnect.Result);
            }
            finally
            {
                // Stopping the listener in finally frees the port even when an assert fails.
                oSilent.Stop();
            }
        }

        [Fact]
        public void IgnoringAFailedFileReportsItSkippedAndGoesOn()
        {
            oServers.MakeBucket("ignore");
            // The first item's file does not exist and the second is real, so each job has one
            // error to answer.
            string[][] items = { new[] { "file", Path.Combine(oServers.Work, "missing.bin"), "missing.bin" }, new[] { "file", oServers.NewFile("b.bin", 1000), "b.bin" } };
            foreach (OnlineBackupManagerBase oUpload in new OnlineBackupManagerBase[] { new FTPUpload(), new S3Upload() })
            {
                string sSettings = oUpload is FTPUpload ? oServers.Settings(oServers.FtpElements("ignore"), items) : oServers.Settings("<BucketName>ignore</BucketName>", items);
                // Every error is answered with 1.
                Dictionary<string, int> dicCodes = Upload(oUpload, sSettings, (nCode, sMessage, sFile) => 1);
                Assert.Equal(-99, dicCodes[items[0][1]]);
                // b.bin still completing with 0 shows that the job went on after the ignored
                // failure.
                Assert.Equal(0, dicCodes[items[1][1]]);
            }

            // A refusal other than 550 (a missing folder) is an error of that file too.
            string sFull = oServers.NewFile("full.bin", 1000);
            Assert.Equal(-99, Upload(new FTPUpload(), oServers.Settings(oServers.FtpElements("ignore", oServers.RefusingFtpPort, false), new[] { "file", sFull, "full.bin" }), (nCode, sMessage, sFile) => 1)[sFull]);
        }

        [Fact]
        public void RetryingAFailedFileReconnectsAsSetAndUploadsIt()
        {
            // The server takes only active data connections, as passive=false asks.
            string sLater = Path.Combine(oServers.Work, Guid.NewGuid().ToString("N") + ".bin");
            // The GUID-named local file does not exist yet, so the first upload fails and calls
            // the handler below.
            string sSettings = oServers.Settings(oServers.FtpElements("retry", oServers.RefusingFtpPort, false), new[] { "file", sLater, "later.bin" });
            int nErrors = 0;
            Dictionary<string, int> dicCodes = Upload(new FTPUpload(), sSettings, (nCode, sMessage, sFile) =>
            {
                // The file is missing at the first try; Retry (3) tries it again, anything later
                // is ignored (1).
                File.WriteAllText(sLater, "later");
                return ++nErrors == 1 ? 3 : 1;
            });
            // Only the last code recorded for a path is kept, so 0 here means the retried upload
            // succeeded.
            Assert.Equal(0, dicCodes[sLater]);
            // The file has to land under the refusing server's root, in the retry folder.
            Assert.Equal("later", File.ReadAllText(Path.Combine(oServers.RefusingFtpRoot, "retry", "later.bin")));
        }

        [Fact]
        public void CancellingStopsTheFilesThatRemain()
        {
            oServers.MakeBucket("cancel");
            // a.bin is large enough for progress to be reported before it finishes, and b.bin
            // comes after it.
            string[][] items = { new[] { "file", oServers.NewFile("a.bin", 100000), "a.bin" }, new[] { "file", oServers.NewFile("b.bin", 1000), "b.bin" } };
            foreach (OnlineBackupManagerBase oUpload in new OnlineBackupManagerBase[] { new FTPUpload(), new S3Upload() })
            {
                string sSettings = oUpload is FTPUpload ? oServers.Settings(oServers.FtpElements("cancel"), items) : oServers.Settings("<BucketName>cancel</BucketName>", items);
                // The progress handler cancels at the first report. With fewer completions than
                // items, oDone is never set, so the wait is cut to 5000 ms.
                Dictionary<string, int> dicCodes = Upload(oUpload, sSettings, (nCode, sMessage, sFile) => 1, (sLocal, sRemote, nFile, nTotal, sTime, sRate) => oUpload.CancelAction(), 5000);
                Assert.False(dicCodes.ContainsKey(items[1][1]), oUpload.GetType().Name + " uploaded a file after the cancel");
            }
            // For FTP the server root must hold no b.bin either.
            Assert.False(File.Exists(Path.Combine(oServers.FtpRoot, "cancel", "b.bin")));
        }

        [Fact]
        public void FileStreamGivesTheSizeOfAFileAndZeroForAMissingOne()
        {
            UnManagedFileStream oFile = new UnManagedFileStream(oServers.NewFile("d.bin", 12345));
            // An existing file gives a stream and its length of 12345 bytes.
            Assert.NotNull(oFile.oCreateFileStream());
            Assert.Equal(12345, oFile.lGetFileSize());
            UnManagedFileStream oMissing = new UnManagedFileStream(Path.Combine(oServers.Work, "none.bin"));
            // A missing file gives a null stream and a size of 0 rather than an exception.
            Assert.Null(oMissing.oCreateFileStream());
            Assert.Equal(0, oMissing.lGetFileSize());
        }

        /// <summary>
        /// Show raises the form's Load event. The loop then pumps messages every 50 ms until the
        /// status leaves the connecting text or 60 seconds pass, and the final text is returned.
        /// lblStatus is internal so the test can read it.
        /// </summary>
        static string CheckConnection(params string[] args)
        {
            using (frmCheckConnection oForm = new frmCheckConnection(args))
            {
                oForm.Show();
                for (DateTime dtEnd = DateTime.Now.AddSeconds(60); oForm.lblStatus.Text == StringsResourceFile.StringsResourceFile.IDS_FTPTRANSFER_CONNECTING && DateTime.Now < dtEnd; Thread.Sleep(50))
                    Application.DoEvents();
                return oForm.lblStatus.Text;
            }
        }

        /// <summary>
        /// readlink from the C library fills the buffer with a symlink's target and returns its
        /// length, without a terminating zero, or -1 on failure.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        static extern int readlink(string sPath, byte[] buffer, int nSize);

        static bool IsOpenInThisProcess(string sPath)
        {
            // Each entry under /proc/self/fd is a symlink from one of this process's open
            // descriptors to what it refers to.
            foreach (string sDescriptor in Directory.GetFiles("/proc/self/fd"))
            {
                byte[] buffer = new byte[4096];
                int nLength = readlink(sDescriptor, buffer, buffer.Length);
                // The path must match exactly as given. Descriptors that fail to resolve give a
                // length of 0 or less and are skipped.
                if (nLength > 0 && Encoding.UTF8.GetString(buffer, 0, nLength) == sPath)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Parses, connects and uploads as the upload dialog does, giving each error oAnswer's
        /// reply, and returns each item's completion code once all have come or nWait ms passed.
        /// </summary>
        Dictionary<string, int> Upload(OnlineBackupManagerBase oUpload, string sSettings, OnlineBackupManagerBase.ErrorOcurred oAnswer, OnlineBackupManagerBase.ActionProgress oProgress = null, int nWait = 60000)
        {
            string sHostName, sError;
            bool bIsConnectionError;
            // FTP uses the fixture's user and password and S3 the KEY and SECRET pair. The
            // returned item count decides when oDone is set.
            int nItems = oUpload.nParseSetings(sSettings, oUpload is FTPUpload ? Servers.User : "KEY", oUpload is FTPUpload ? Servers.Password : "SECRET", out sHostName);
            // sError becomes the assertion message when connecting fails.
            Assert.True(oUpload.bConnect(oUpload is FTPUpload ? Servers.User : "KEY", oUpload is FTPUpload ? Servers.Password : "SECRET", out sError, out bIsConnectionError), sError);
            Dictionary<string, int> dicCodes = new Dictionary<string, int>();
            ManualResetEvent oDone = new ManualResetEvent(false);
            // An empty handler is subscribed when no progress handler is given.
            oUpload.ActionProgressEvent += oProgress ?? ((sLocal, sRemote, nFile, nTotal, sTime, sRate) => { });
            oUpload.ErrorOccuredEvent += oAnswer;
            oUpload.ActionCompleteEvent += (sFile, lSent, lSize, nCode, sMessage) =>
            {
                // Codes are keyed by local path, and a second completion for the same file
                // replaces the first. So the count reaches nItems only once every distinct item
                // has completed.
                dicCodes[sFile] = nCode;
                if (dicCodes.Count == nItems)
                    oDone.Set();
            };
            oUpload.DoAction();
            // Timing out is not treated as an error: whatever codes arrived by then are returned.
            oDone.WaitOne(nWait);
            return dicCodes;
        }
    }
}
