/*
 * Runs the built FTPManager.exe end to end for each kind of job and checks the XML it writes:
 * /root/result, the skipped list, and then what reached the FTP root or the S3 bucket. Each test
 * builds a settings file with oServers.Settings from server elements and item triples of type,
 * local path and remote path. It then passes that file with command-line switches to
 * oServers.RunFTPManager. Tests in the xUnit "servers" collection share one Servers fixture and do
 * not run in parallel with one another.
 */
using System;
using System.IO;
using System.Xml;
using Amazon.S3;
using Amazon.S3.Model;
using Xunit;

namespace FTPManager.Tests
{
    /// <summary>
    /// The upload jobs, each through the built FTPManager.exe as the backup program starts it.
    /// </summary>
    [Collection("servers")]
    public class JobTests
    {
        /// <summary>
        /// xUnit passes the fixture in through the constructor.
        /// </summary>
        readonly Servers oServers;

        public JobTests(Servers oServers)
        {
            this.oServers = oServers;
        }

        [Fact]
        public void UploadWithASettingsFileThatDoesNotExistWritesResult2()
        {
            // The path names a file that was never created in the work folder, so no server is
            // needed.
            XmlDocument oOutput = oServers.RunFTPManager(Path.Combine(oServers.Work, "missing.xml"), "-tu");
            Assert.Equal("2", oOutput.SelectSingleNode("/root/result").InnerText);
        }

        [Fact]
        public void ClosingTheConnectionErrorDialogWritesResult3()
        {
            string sFile = oServers.NewFile("one.bin", 1000);
            // FreePort gives a port with no server on it, as the connection-error case in
            // RuleTests also uses, so this run ends on a connection failure.
            string sFtpSettings = oServers.Settings(oServers.FtpElements("closed", Servers.FreePort()), new[] { "file", sFile, "one.bin" });
            Assert.Equal("3", oServers.RunFTPManager(sFtpSettings, "-tu -u " + Servers.User + " -p " + Servers.Password, "Retry").SelectSingleNode("/root/result").InnerText);

            // The S3 run is pointed at a free local port through FTPMANAGER_S3_ENDPOINT so that it
            // fails to connect like the FTP run. The old value is kept for the finally block.
            string sS3Endpoint = Environment.GetEnvironmentVariable("FTPMANAGER_S3_ENDPOINT");
            Environment.SetEnvironmentVariable("FTPMANAGER_S3_ENDPOINT", "127.0.0.1:" + Servers.FreePort());
            try
            {
                string sS3Settings = oServers.Settings("<BucketName>closed</BucketName><SSL>0</SSL>", new[] { "file", sFile, "one.bin" });
                Assert.Equal("3", oServers.RunFTPManager(sS3Settings, "-s3 -u KEY -p SECRET", "Retry").SelectSingleNode("/root/result").InnerText);
            }
            finally
            {
                // Restoring the saved value (null removes the variable) keeps this test from
                // redirecting S3 for the tests that run after it.
                Environment.SetEnvironmentVariable("FTPMANAGER_S3_ENDPOINT", sS3Endpoint);
            }
        }

        [Fact]
        public void FtpUploadStoresEachFileUnderDirMakingMissingFolders()
        {
            string sOne = oServers.NewFile("one.bin", 150000);
            string sTwo = oServers.NewFile("two.bin", 70000);
            // A fresh folder name per run stops files left from earlier runs from satisfying the
            // byte comparisons below.
            string sDir = Guid.NewGuid().ToString("N");
            // The second item's backslash remote path must come out as the nested folders a and b
            // on the server, and the folder item sits beside the two files.
            string sSettings = oServers.Settings(oServers.FtpElements(sDir),
                new[] { "file", sOne, "one.bin" }, new[] { "file", sTwo, "a\\b\\two.bin" }, new[] { "folder", Path.GetDirectoryName(sOne), "folder" });

            XmlDocument oOutput = oServers.RunFTPManager(sSettings, "-tu -u " + Servers.User + " -p " + Servers.Password);

            Assert.Equal("0", oOutput.SelectSingleNode("/root/result").InnerText);
            // For FTP the folder item is not reported as skipped, unlike in the S3 test below.
            Assert.Equal("0", oOutput.SelectSingleNode("/root/skipped/count").InnerText);
            Assert.Equal(File.ReadAllBytes(sOne), File.ReadAllBytes(Path.Combine(oServers.FtpRoot, sDir, "one.bin")));
            Assert.Equal(File.ReadAllBytes(sTwo), File.ReadAllBytes(Path.Combine(oServers.FtpRoot, sDir, "a", "b", "two.bin")));
            // The run is expected to leave ErrorLog.txt in the test binaries' folder even though
            // the upload succeeded.
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt")));
        }

        [Fact]
        public void S3UploadStoresEachFileAsAnObjectAndListsTheFolderAsSkipped()
        {
            oServers.MakeBucket("jobs");
            string sOne = oServers.NewFile("one.bin", 150000);
            string sTwo = oServers.NewFile("two.bin", 70000);
            string sFolder = Path.GetDirectoryName(sOne);
            // InitialDirectory's backslashes and trailing backslash must become the key prefix
            // backup/daily/. RRD and ServerAES must show up as the storage class and the
            // encryption read back below.
            string sSettings = oServers.Settings("<BucketName>jobs</BucketName><InitialDirectory>backup\\daily\\</InitialDirectory><SSL>0</SSL><RRD>1</RRD><ServerAES>1</ServerAES>",
                new[] { "file", sOne, "a\\one.bin" }, new[] { "file", sTwo, "two.bin" }, new[] { "folder", sFolder, "folder" });

            XmlDocument oOutput = oServers.RunFTPManager(sSettings, "-s3 -u KEY -p SECRET");

            // Result 1 here goes with the folder item being listed as skipped, while both files
            // still upload.
            Assert.Equal("1", oOutput.SelectSingleNode("/root/result").InnerText);
            Assert.Equal(sFolder, oOutput.SelectSingleNode("/root/skipped/file").InnerText);
            // A separate SDK client with path-style addressing reads the objects back straight
            // from the fixture's S3 endpoint.
            using (AmazonS3Client oClient = new AmazonS3Client("KEY", "SECRET", new AmazonS3Config { ServiceURL = "http://" + oServers.S3Endpoint, ForcePathStyle = true }))
            {
                // Each pair is a local file and its expected key; for example, a\one.bin under the
                // prefix gives backup/daily/a/one.bin.
                foreach (string[] item in new[] { new[] { sOne, "backup/daily/a/one.bin" }, new[] { sTwo, "backup/daily/two.bin" } })
                {
                    GetObjectMetadataResponse oMetadata = oClient.GetObjectMetadata("jobs", item[1]);
                    Assert.Equal(S3StorageClass.ReducedRedundancy, oMetadata.StorageClass);
                    Assert.Equal(ServerSideEncryptionMethod.AES256, oMetadata.ServerSideEncryptionMethod);
                    using (GetObjectResponse oObject = oClient.GetObject("jobs", item[1]))
                    using (MemoryStream oContent = new MemoryStream())
                    {
                        // The whole object is copied out before the byte comparison with the local
                        // file.
                        oObject.ResponseStream.CopyTo(oContent);
                        Assert.Equal(File.ReadAllBytes(item[0]), oContent.ToArray());
                    }
                }
            }
        }
    }
}
