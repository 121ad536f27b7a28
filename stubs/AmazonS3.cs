// Stand-in for the maker's AmazonS3 wrapper, which is not served: it hands S3 to the NuGet
// package AWSSDK.S3. The endpoint is Amazon's unless the environment variable
// FTPMANAGER_S3_ENDPOINT (host:port) points it at an S3-compatible server, with path-style
// addressing.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace AmazonS3
{
    public class AmazonManager
    {
        readonly AmazonS3Client oClient;
        readonly string sBucketName;

        /// <summary>
        /// Asks the server where the bucket is, so a wrong key or bucket throws here.
        /// </summary>
        public AmazonManager(string sAccessKey, string sSecretKey, string sBucketName, bool bUseSSL)
        {
            this.sBucketName = sBucketName;
            AmazonS3Config oConfig = new AmazonS3Config { UseHttp = !bUseSSL };
            string sEndpoint = Environment.GetEnvironmentVariable("FTPMANAGER_S3_ENDPOINT");
            if (string.IsNullOrEmpty(sEndpoint))
                oConfig.RegionEndpoint = RegionEndpoint.USEast1;
            else
            {
                oConfig.ServiceURL = (bUseSSL ? "https://" : "http://") + sEndpoint;
                oConfig.ForcePathStyle = true;
            }
            oClient = new AmazonS3Client(new BasicAWSCredentials(sAccessKey, sSecretKey), oConfig);
            AmazonUploader.Send(() => oClient.GetBucketLocation(sBucketName));
        }

        public AmazonUploader GetAmazonUploader(string sSourceFile, string sKey)
        {
            return new AmazonUploader(oClient, sBucketName, sSourceFile, sKey);
        }
    }

    public class AmazonUploader
    {
        /// <summary>
        /// 2 is the upload dialog's code for a fatal error.
        /// </summary>
        public enum ExceptionType { Fatal = 2 }

        public delegate void UploadProgressDelegate(string sourceFile, long transferred, long totalSize);
        public delegate void UploadCompletedDelegate(string sourceFile);
        public delegate void UploadFailedDelegate(string sourceFile, ExceptionType exceptionType, Exception exception);

        public event UploadProgressDelegate UploadProgress;
        public event UploadCompletedDelegate UploadCompleted;
        public event UploadFailedDelegate UploadFailed;

        public bool IsRD;
        public bool UseEncryption;

        readonly AmazonS3Client oClient;
        readonly string sBucketName;
        readonly string sSourceFile;
        readonly string sKey;
        readonly CancellationTokenSource oCancel = new CancellationTokenSource();

        internal AmazonUploader(AmazonS3Client oClient, string sBucketName, string sSourceFile, string sKey)
        {
            this.oClient = oClient;
            this.sBucketName = sBucketName;
            this.sSourceFile = sSourceFile;
            this.sKey = sKey;
        }

        /// <summary>
        /// Uploads the file before it returns, reporting progress every 8192 bytes as they are
        /// sent. A network failure is thrown; a refusal by the server is raised as UploadFailed.
        /// </summary>
        public void Start()
        {
            using (UploadStream oFile = new UploadStream(sSourceFile, (lSent, lSize) =>
            {
                if (UploadProgress != null)
                    UploadProgress(sSourceFile, lSent, lSize);
            }))
            {
                PutObjectRequest oRequest = new PutObjectRequest { BucketName = sBucketName, Key = sKey, InputStream = oFile, AutoCloseStream = false };
                if (IsRD)
                    oRequest.StorageClass = S3StorageClass.ReducedRedundancy;
                if (UseEncryption)
                    oRequest.ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256;
                try
                {
                    Send(() => oClient.PutObjectAsync(oRequest, oCancel.Token).GetAwaiter().GetResult());
                }
                catch (AmazonServiceException ex)
                {
                    if (UploadFailed != null)
                        UploadFailed(sSourceFile, ExceptionType.Fatal, ex);
                    return;
                }
            }
            if (UploadCompleted != null)
                UploadCompleted(sSourceFile);
        }

        public void Resume()
        {
            Start();
        }

        public void Cancel()
        {
            oCancel.Cancel();
        }

        /// <summary>
        /// Runs a request and throws the network failure behind an SDK exception as it is.
        /// </summary>
        internal static void Send(Action oRequest)
        {
            try
            {
                oRequest();
            }
            catch (AmazonServiceException ex) when (ex.InnerException is WebException || ex.InnerException is IOException || ex.InnerException is SocketException)
            {
                throw ex.InnerException;
            }
        }
    }

    /// <summary>
    /// The file as the SDK reads it to send it: each read stops at the next multiple of 8192
    /// bytes, and reaching one, or the end, reports the bytes read so far on the reading thread.
    /// </summary>
    class UploadStream : FileStream
    {
        readonly Action<long, long> oProgress;

        public UploadStream(string sPath, Action<long, long> oProgress) : base(sPath, FileMode.Open, FileAccess.Read)
        {
            this.oProgress = oProgress;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int nRead = base.Read(buffer, offset, (int)Math.Min(count, 8192 - Position % 8192));
            if (nRead > 0 && (Position % 8192 == 0 || Position == Length))
                oProgress(Position, Length);
            return nRead;
        }
    }
}
