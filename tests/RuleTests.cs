using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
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
        readonly Servers oServers;

        public RuleTests(Servers oServers)
        {
            this.oServers = oServers;
        }

        [Fact]
        public void FtpConnectionTestShowsWhetherTheServerTookTheLogin()
        {
            string sSettings = oServers.Settings(oServers.FtpElements("check"));
            Assert.Equal(StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_SUCCESSFUL, CheckConnection("-check", "-u", Servers.User, "-p", Servers.Password, "-a", sSettings));
            Assert.StartsWith(StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_ERR + "\n", CheckConnection("-check", "-u", Servers.User, "-p", "wrong", "-a", sSettings));
        }

        [Fact]
        public void S3ConnectionTestShowsWhetherTheBucketIsThere()
        {
            oServers.MakeBucket("check");
            Assert.Equal(StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_SUCCESSFUL_1, CheckConnection("-check", "-s3", "-u", "KEY", "-p", "SECRET", "-a", oServers.Settings("<BucketName>check</BucketName>")));
            Assert.StartsWith(StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_ERR_1 + "\n", CheckConnection("-check", "-s3", "-u", "KEY", "-p", "SECRET", "-a", oServers.Settings("<BucketName>nobucket</BucketName>")));
        }

        [Fact]
        public void ParsingCountsTheItemsAndRejectsAMissingElementOrARepeatedSource()
        {
            string[] item = { "file", oServers.NewFile("a.bin", 10), "a.bin" };
            string sHostName;
            Assert.Equal(2, new FTPUpload().nParseSetings(oServers.Settings(oServers.FtpElements("d"), item, new[] { "folder", oServers.Work, "f" }), Servers.User, Servers.Password, out sHostName));
            Assert.Equal(-99, new FTPUpload().nParseSetings(oServers.Settings("<server>127.0.0.1</server><port>21</port>", item), Servers.User, Servers.Password, out sHostName));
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
            Assert.False(oRefused.bConnect(Servers.User, "wrong", out sError, out bIsConnectionError));
            Assert.False(bIsConnectionError);

            FTPUpload oNoServer = new FTPUpload();
            oNoServer.nParseSetings(oServers.Settings(oServers.FtpElements("d", Servers.FreePort())), Servers.User, Servers.Password, out sHostName);
            Assert.False(oNoServer.bConnect(Servers.User, Servers.Password, out sError, out bIsConnectionError));
            Assert.True(bIsConnectionError);
        }

        [Fact]
        public void IgnoringAFailedFileReportsItSkippedAndGoesOn()
        {
            oServers.MakeBucket("ignore");
            string[][] items = { new[] { "file", Path.Combine(oServers.Work, "missing.bin"), "missing.bin" }, new[] { "file", oServers.NewFile("b.bin", 1000), "b.bin" } };
            foreach (OnlineBackupManagerBase oUpload in new OnlineBackupManagerBase[] { new FTPUpload(), new S3Upload() })
            {
                string sSettings = oUpload is FTPUpload ? oServers.Settings(oServers.FtpElements("ignore"), items) : oServers.Settings("<BucketName>ignore</BucketName>", items);
                Dictionary<string, int> dicCodes = Upload(oUpload, sSettings);
                Assert.Equal(-99, dicCodes[items[0][1]]);
                Assert.Equal(0, dicCodes[items[1][1]]);
            }
        }

        [Fact]
        public void FileStreamGivesTheSizeOfAFileAndZeroForAMissingOne()
        {
            UnManagedFileStream oFile = new UnManagedFileStream(oServers.NewFile("d.bin", 12345));
            Assert.NotNull(oFile.oCreateFileStream());
            Assert.Equal(12345, oFile.lGetFileSize());
            UnManagedFileStream oMissing = new UnManagedFileStream(Path.Combine(oServers.Work, "none.bin"));
            Assert.Null(oMissing.oCreateFileStream());
            Assert.Equal(0, oMissing.lGetFileSize());
        }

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
        /// Parses, connects and uploads as the upload dialog does, answering Ignore to every error,
        /// and returns each item's completion code.
        /// </summary>
        Dictionary<string, int> Upload(OnlineBackupManagerBase oUpload, string sSettings)
        {
            string sHostName, sError;
            bool bIsConnectionError;
            int nItems = oUpload.nParseSetings(sSettings, oUpload is FTPUpload ? Servers.User : "KEY", oUpload is FTPUpload ? Servers.Password : "SECRET", out sHostName);
            Assert.True(oUpload.bConnect(oUpload is FTPUpload ? Servers.User : "KEY", oUpload is FTPUpload ? Servers.Password : "SECRET", out sError, out bIsConnectionError), sError);
            Dictionary<string, int> dicCodes = new Dictionary<string, int>();
            ManualResetEvent oDone = new ManualResetEvent(false);
            oUpload.ActionProgressEvent += (sLocal, sRemote, nFile, nTotal, sTime, sRate) => { };
            oUpload.ErrorOccuredEvent += (nCode, sMessage, sFile) => 1;
            oUpload.ActionCompleteEvent += (sFile, lSent, lSize, nCode, sMessage) =>
            {
                dicCodes[sFile] = nCode;
                if (dicCodes.Count == nItems)
                    oDone.Set();
            };
            oUpload.DoAction();
            Assert.True(oDone.WaitOne(120000), "the upload did not end");
            return dicCodes;
        }
    }
}
