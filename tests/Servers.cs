/*
 * Starts local servers and a window manager once for the test run, and gives the FTPManager tests
 * shared helpers: making buckets, making random files, writing settings files and running the
 * built program against them. xunit builds one Servers for the "servers" collection and disposes
 * it after the last test in it, which kills the processes and deletes the scratch folder. Test
 * parallelization is off for the whole assembly, so tests use these servers and the static logger
 * one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using GenieLog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FTPManager.Tests
{
    /// <summary>
    /// Tests marked with the "servers" collection share the single Servers instance that this
    /// fixture creates.
    /// </summary>
    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<Servers>
    {
    }

    /// <summary>
    /// Starts for the run a local FTP server (Debian's pyftpdlib), one that refuses passive mode
    /// and full files (RefusingFtpServer.py), a local S3 server (moto) and a window manager
    /// (openbox, so that a window can be closed as a user closes it), and holds the helpers that
    /// the tests share.
    /// </summary>
    public class Servers : IDisposable
    {
        public const string User = "tester";
        public const string Password = "secret";
        /// <summary>
        /// A new folder name for each run keeps runs apart; every file the helpers write goes under
        /// it, and Dispose deletes it.
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "ftpmanager-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string FtpRoot;
        /// <summary>
        /// Field initializers run before the constructor body, so all three ports are chosen before
        /// any server is started on them.
        /// </summary>
        public readonly int FtpPort = FreePort();
        public readonly string RefusingFtpRoot;
        public readonly int RefusingFtpPort = FreePort();
        public readonly int S3Port = FreePort();
        public string S3Endpoint { get { return "127.0.0.1:" + S3Port; } }
        readonly Process oFtp;
        readonly Process oS3;
        readonly Process oRefusingFtp;
        readonly Process oWindowManager;

        public Servers()
        {
            FtpRoot = Path.Combine(Work, "ftproot");
            RefusingFtpRoot = Path.Combine(Work, "refusingftproot");
            Directory.CreateDirectory(RefusingFtpRoot);
            // Set before any FTPManager.exe is launched, so child processes started later inherit
            // it.
            Environment.SetEnvironmentVariable("FTPMANAGER_S3_ENDPOINT", S3Endpoint);
            Directory.CreateDirectory(FtpRoot);
            // Program's static logger is set here, before any test calls into Program code.
            Program.ologger = new Logger("FTPManager.Tests", new LogSettings(true, LogActionType.File, Path.Combine(Work, "ErrorLog.txt"), true, true, true));
            // Start returns only after the server accepts TCP connections on its port.
            oFtp = Start("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + FtpPort + " -u " + User + " -P " + Password + " -d " + FtpRoot + " -w", FtpPort);
            oS3 = Start("moto_server", "-H 127.0.0.1 -p " + S3Port, S3Port);
            // The script path is quoted because the base directory may contain spaces; the other
            // arguments are positional.
            oRefusingFtp = Start("/usr/bin/python3", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RefusingFtpServer.py") + "\" " + User + " " + Password + " " + RefusingFtpRoot + " " + RefusingFtpPort, RefusingFtpPort);
            // This process is not waited on; it only has to be running so that wmctrl in
            // RunFTPManager can close windows.
            oWindowManager = Process.Start(new ProcessStartInfo("openbox") { UseShellExecute = false, RedirectStandardError = true });
        }

        /// <summary>
        /// Redirected output and error are read asynchronously with empty handlers, which drains
        /// the pipes without keeping the text. The loop then tries to connect every 200 ms for up
        /// to 30 s and returns the process on the first successful connection.
        /// </summary>
        static Process Start(string sFile, string sArgs, int nPort)
        {
            Process oProcess = Process.Start(new ProcessStartInfo(sFile, sArgs) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            oProcess.OutputDataReceived += (s, e) => { };
            oProcess.ErrorDataReceived += (s, e) => { };
            oProcess.BeginOutputReadLine();
            oProcess.BeginErrorReadLine();
            for (DateTime dtEnd = DateTime.Now.AddSeconds(30); DateTime.Now < dtEnd; Thread.Sleep(200))
            {
                try
                {
                    // The TcpClient constructor connects at once and throws SocketException while
                    // nothing is listening yet.
                    using (new TcpClient("127.0.0.1", nPort))
                        return oProcess;
                }
                catch (SocketException)
                {
                }
            }
            throw new TimeoutException(sFile + " did not start");
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port; the listener is stopped so
        /// that a server can bind that port.
        /// </summary>
        public static int FreePort()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return nPort;
        }

        /// <summary>
        /// Makes a bucket on the S3 server (moto takes the request unsigned).
        /// </summary>
        public void MakeBucket(string sBucket)
        {
            using (WebClient oClient = new WebClient())
                oClient.UploadString("http://" + S3Endpoint + "/" + sBucket, "PUT", "");
        }

        /// <summary>
        /// A file of random bytes of the given size in a new folder of its own.
        /// </summary>
        public string NewFile(string sName, int nSize)
        {
            string sPath = Path.Combine(Work, Guid.NewGuid().ToString("N"), sName);
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            byte[] data = new byte[nSize];
            // Seeding with the size gives the same bytes for the same size on every run.
            new Random(nSize).NextBytes(data);
            File.WriteAllBytes(sPath, data);
            return sPath;
        }

        /// <summary>
        /// A settings file with the given elements, then one item per (type, source, destination).
        /// </summary>
        public string Settings(string sElements, params string[][] items)
        {
            string sItems = string.Empty;
            foreach (string[] item in items)
                sItems += "<item><source type=\"" + item[0] + "\">" + item[1] + "</source><destination>" + item[2] + "</destination></item>";
            string sPath = Path.Combine(Work, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(sPath, "<settings>" + sElements + "<items>" + sItems + "</items></settings>");
            return sPath;
        }

        /// <summary>
        /// A port of 0 selects FtpPort, so a caller can pass RefusingFtpPort to reach the other
        /// server.
        /// </summary>
        public string FtpElements(string sDir, int nPort = 0, bool bPassive = true)
        {
            return "<server>127.0.0.1</server><protocoltype>1</protocoltype><port>" + (nPort == 0 ? FtpPort : nPort) + "</port><dir>" + sDir + "</dir><passive>" + (bPassive ? "true" : "false") + "</passive><preconfig>false</preconfig><connectiontimeout>30000</connectiontimeout>";
        }

        /// <summary>
        /// Runs the built FTPManager.exe under Mono and returns its .output document. With
        /// sCloseWindow, the first window whose title holds it is closed through the window
        /// manager once it shows.
        /// </summary>
        public XmlDocument RunFTPManager(string sSettingsPath, string sArgs, string sCloseWindow = null)
        {
            string sExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FTPManager.exe");
            using (Process oProcess = Process.Start(new ProcessStartInfo("mono", "\"" + sExe + "\" " + sArgs + " -a \"" + sSettingsPath + "\"") { UseShellExecute = false }))
            {
                // This loop runs only when sCloseWindow is given. It calls "wmctrl -c" every 500
                // ms until wmctrl exits with 0 or 100 s pass.
                for (DateTime dtEnd = DateTime.Now.AddSeconds(100); sCloseWindow != null && DateTime.Now < dtEnd; Thread.Sleep(500))
                {
                    using (Process oClose = Process.Start(new ProcessStartInfo("wmctrl", "-c " + sCloseWindow) { UseShellExecute = false }))
                    {
                        oClose.WaitForExit();
                        if (oClose.ExitCode == 0)
                            break;
                    }
                }
                // If the program is still running after 120 s, it is killed and the test fails
                // with a timeout.
                if (!oProcess.WaitForExit(120000))
                {
                    oProcess.Kill();
                    throw new TimeoutException("FTPManager.exe did not end");
                }
            }
            XmlDocument oOutput = new XmlDocument();
            // The program writes its results next to the settings file, at the same path plus
            // ".output".
            oOutput.Load(sSettingsPath + ".output");
            return oOutput;
        }

        public void Dispose()
        {
            // Only processes that are still running are killed, and null entries are skipped.
            foreach (Process oProcess in new[] { oFtp, oS3, oRefusingFtp, oWindowManager })
            {
                if (oProcess != null && !oProcess.HasExited)
                    oProcess.Kill();
            }
            try
            {
                // An IOException while deleting the folder is ignored, so Dispose does not fail on
                // it.
                Directory.Delete(Work, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
