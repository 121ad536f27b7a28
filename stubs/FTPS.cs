// Stand-in for the maker's FTPS.Client and FTPS.Common libraries, which are not served:
// FTPSClient hands the FTP protocol to the NuGet package FluentFTP.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using FluentFTP;
using FluentFTP.Exceptions;

namespace FTPS.Common
{
    public class FTPException : Exception
    {
        public FTPException(string sMessage, Exception oInner) : base(sMessage, oInner)
        {
        }
    }

    /// <summary>
    /// A command that the server refused; ErrorCode is its reply code, such as 550.
    /// </summary>
    public class FTPCommandException : FTPException
    {
        public readonly int ErrorCode;

        public FTPCommandException(string sMessage, int nErrorCode, Exception oInner) : base(sMessage, oInner)
        {
            ErrorCode = nErrorCode;
        }
    }
}

namespace FTPS.Client
{
    using FTPS.Common;

    public enum ESSLSupportMode { Default, ClearText, AuthImplicit, AuthExplicit }

    public enum EDataConnectionMode { Passive, Active }

    public enum ETransferActions { Upload, Uploading, FileUploaded, Downloading, FileDownloaded }

    /// <summary>
    /// Called with the running byte count of a transfer; setting cancel stops it.
    /// </summary>
    public delegate void FileTransferCallback(FTPSClient sender, ETransferActions action, string localObjectName, string remoteObjectName, ulong fileTransmittedBytes, ulong? fileTransferSize, ref bool cancel);

    public class FTPSClient : IDisposable
    {
        public EDataConnectionMode dataConnectionMode = EDataConnectionMode.Passive;

        /// <summary>
        /// Connect and read timeout in milliseconds.
        /// </summary>
        public int timeout = 30000;

        FtpClient oClient;
        Stream oDataStream;

        public void Connect(string sHostName, NetworkCredential oCredential, ESSLSupportMode enumSSLMode, RemoteCertificateValidationCallback oCertificateValidation, int nPort)
        {
            oClient = new FtpClient(sHostName, oCredential, nPort);
            oClient.Config.EncryptionMode = enumSSLMode == ESSLSupportMode.AuthImplicit ? FtpEncryptionMode.Implicit : enumSSLMode == ESSLSupportMode.AuthExplicit ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
            oClient.Config.DataConnectionType = dataConnectionMode == EDataConnectionMode.Passive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            oClient.Config.ConnectTimeout = oClient.Config.ReadTimeout = oClient.Config.DataConnectionConnectTimeout = oClient.Config.DataConnectionReadTimeout = timeout;
            if (oCertificateValidation != null)
                oClient.ValidateCertificate += (oControl, e) => e.Accept = oCertificateValidation(oControl, e.Certificate, e.Chain, e.PolicyErrors);
            Run(() => oClient.Connect());
        }

        /// <summary>
        /// Uploads a file block by block, calling back Uploading with 0 bytes first and then with
        /// the running byte count, and FileUploaded at the end. A resume appends after the bytes
        /// that the server already holds.
        /// </summary>
        public void PutFile(string sLocalFile, string sRemoteFile, FileTransferCallback oCallback, bool bResume)
        {
            Run(() =>
            {
                using (FileStream oLocal = File.OpenRead(sLocalFile))
                {
                    ulong lSize = (ulong)oLocal.Length;
                    long lStart = bResume ? Math.Max(0, oClient.GetFileSize(sRemoteFile, 0)) : 0;
                    oLocal.Position = lStart;
                    bool bCancel = false;
                    oDataStream = lStart > 0 ? oClient.OpenAppend(sRemoteFile, FtpDataType.Binary, false) : oClient.OpenWrite(sRemoteFile, FtpDataType.Binary, false);
                    oCallback(this, ETransferActions.Uploading, sLocalFile, sRemoteFile, 0, lSize, ref bCancel);
                    byte[] buffer = new byte[8192];
                    int nRead;
                    while (!bCancel && (nRead = oLocal.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        oDataStream.Write(buffer, 0, nRead);
                        oCallback(this, ETransferActions.Uploading, sLocalFile, sRemoteFile, (ulong)oLocal.Position, lSize, ref bCancel);
                    }
                    CloseDataConnection();
                    FtpReply oReply = oClient.GetReply();
                    if (!oReply.Success)
                        throw new FtpCommandException(oReply);
                    if (!bCancel)
                        oCallback(this, ETransferActions.FileUploaded, sLocalFile, sRemoteFile, lSize, lSize, ref bCancel);
                }
            });
        }

        /// <summary>
        /// Makes the folder unless it exists already.
        /// </summary>
        public void EnsureDir(string sRemotePath, FileTransferCallback oCallback)
        {
            Run(() => oClient.CreateDirectory(sRemotePath, false));
        }

        public void CloseDataConnection()
        {
            if (oDataStream != null)
                oDataStream.Dispose();
            oDataStream = null;
        }

        public void Dispose()
        {
            CloseDataConnection();
            if (oClient != null)
                oClient.Dispose();
        }

        /// <summary>
        /// Refused commands come out as FTPCommandException with the reply code, other protocol
        /// errors as FTPException, and a timeout as the IOException of a network failure.
        /// </summary>
        static void Run(Action oAction)
        {
            try
            {
                oAction();
            }
            catch (FtpCommandException ex)
            {
                int nCode;
                int.TryParse(ex.CompletionCode, out nCode);
                throw new FTPCommandException(ex.Message, nCode, ex);
            }
            catch (TimeoutException ex)
            {
                throw new IOException(ex.Message, ex);
            }
            catch (FtpException ex)
            {
                throw new FTPException(ex.Message, ex);
            }
        }
    }
}
