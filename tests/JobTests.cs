/*
 * Runs each job class against a real FTP server. The constructor builds a fresh temporary tree,
 * copies the shipped SenderConfig.xml with Host pointed at a free loopback port, starts pyftpdlib
 * serving ftproot with the config's user and password, and waits until it accepts connections.
 * Each test stages local files, constructs a job, then inspects the ftproot subfolders, the local
 * folder and the D: folders. Dispose stops the server and deletes the tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

// Every test changes the process-wide working directory, which holds the D: stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileUtilityDLL.Tests
{
    /// <summary>
    /// Each test runs in a new working directory holding the D: stand-in (D:/cert with the shipped
    /// SenderConfig.xml, D:/to sama, D:/to gcc), a local folder, and the root of an FTP server
    /// started on a free port for that test.
    /// </summary>
    public class JobTests : IDisposable
    {
        string work;
        string local;
        string root;
        string config;
        Process server;

        public JobTests()
        {
            work = Path.Combine(Path.GetTempPath(), "fileutility-" + Guid.NewGuid().ToString("N"));
            local = Path.Combine(work, "local");
            root = Path.Combine(work, "ftproot");
            config = Path.Combine(work, "D:", "cert", "SenderConfig.xml");
            // The relative entries are combined onto work, while local is already rooted, so
            // Path.Combine returns it unchanged.
            foreach (string dir in new[] { local, "ftproot/sama", "ftproot/gcc", "ftproot/cps", "ftproot/terminal", "D:/cert", "D:/to sama", "D:/to gcc" })
            {
                Directory.CreateDirectory(Path.Combine(work, dir));
            }
            // The jobs use relative "D:/..." paths, so this must happen before any job is
            // constructed for those paths to resolve inside work.
            Directory.SetCurrentDirectory(work);

            XmlDocument cfg = new XmlDocument();
            cfg.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SenderConfig.xml"));
            // Binding port 0 lets the system pick a free port, which is read back and released so
            // the server can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            cfg.SelectSingleNode("/*/Host").InnerText = "127.0.0.1 " + port;
            cfg.Save(config);

            // -w allows uploads and -d serves root, and the credentials come from the same config
            // the jobs read, so their logins match.
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d {1} -u {2} -P {3}",
                port, root, cfg.SelectSingleNode("/*/User").InnerText, cfg.SelectSingleNode("/*/Password").InnerText)) { UseShellExecute = false });
            // Attempts 0 to 49 sleep 200 ms after a refused connection; on attempt 50 the filter
            // is false, so the SocketException escapes after about ten seconds and fails the test.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException) when (tries < 50)
                {
                    System.Threading.Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            // The working directory is moved out of work first, so work can then be deleted
            // recursively.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(work, true);
        }

        /// <summary>
        /// Only the bare name is returned, so it can be passed straight to a job as its file
        /// argument.
        /// </summary>
        string Local(string name, string text)
        {
            File.WriteAllText(Path.Combine(local, name), text);
            return name;
        }

        /// <summary>
        /// Names are sorted ordinally, so assertions do not depend on the order the directory lists
        /// them.
        /// </summary>
        string[] Sent(string folder)
        {
            string[] names = Array.ConvertAll(Directory.GetFiles(Path.Combine(root, folder)), Path.GetFileName);
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }

        [Fact]
        public void FileSenderUploadsSamaReportsAndGccReportAsText()
        {
            Local("TLF01.NCBB.xxx", "sama one\n");
            Local("TLF02.NCBB.xxx", "sama two\n");
            Local("gccrpt1b.NCBB.xxx.rtf", @"{\rtf1\ansi{\fonttbl\f0\fswiss Helvetica;}\f0\pard Daily report\par Total: 42\par}");
            Local("other.NCBB.xxx", "not a report\n");

            new FileSender(local);

            // Uploads are expected under lower-cased names, other.NCBB.xxx is expected nowhere,
            // the RTF report is expected as converted text named "-t.txt", and both staging
            // folders are expected empty afterwards.
            Assert.Equal(new[] { "tlf01.ncbb.xxx", "tlf02.ncbb.xxx" }, Sent("sama"));
            Assert.Equal("sama one\n", File.ReadAllText(Path.Combine(root, "sama", "tlf01.ncbb.xxx")));
            Assert.Equal("sama two\n", File.ReadAllText(Path.Combine(root, "sama", "tlf02.ncbb.xxx")));
            Assert.Equal(new[] { "gccrpt1b.ncbb.xxx-t.txt" }, Sent("gcc"));
            string text = File.ReadAllText(Path.Combine(root, "gcc", "gccrpt1b.ncbb.xxx-t.txt"));
            Assert.Contains("Daily report", text);
            Assert.Contains("Total: 42", text);
            // A backslash would mean RTF control words were left in the converted text.
            Assert.DoesNotContain("\\", text);
            Assert.Empty(Directory.GetFiles("D:/to sama"));
            Assert.Empty(Directory.GetFiles("D:/to gcc"));
        }

        [Fact]
        public void FileSenderKeepsAGccReportThatWordCannotOpen()
        {
            // The reports are converted in the order the staging folder lists them, so that order
            // is found first; the second one is not RTF and does not open.
            string[] staged = { "D:/to gcc/gccrpt1b.ncbb.xxx.rtf", "D:/to gcc/gccrpt2b.ncbb.xxx.rtf" };
            // Creating, listing and deleting two empty files shows the order Directory.GetFiles
            // returns, so staged[0] and staged[1] hold the full staging paths in that order.
            Array.ForEach(staged, name => File.WriteAllText(name, ""));
            staged = Directory.GetFiles("D:/to gcc");
            Array.ForEach(staged, File.Delete);
            // The local copies take the upper-case NCBB names; the first is valid RTF and the
            // second is not.
            Local(Path.GetFileName(staged[0]).Replace("ncbb", "NCBB"), @"{\rtf1\ansi\pard Daily report\par}");
            Local(Path.GetFileName(staged[1]).Replace("ncbb", "NCBB"), "not a report\n");

            Assert.ThrowsAny<Exception>(() => new FileSender(local));

            // After the exception, the report that failed to open is expected to remain in the
            // staging folder.
            Assert.True(File.Exists(staged[1]));
        }

        [Fact]
        public void CPSFileSenderUploadsTheNamedFile()
        {
            new CPSFileSender(local, Local("cps.txt", "to cps\n"));

            Assert.Equal("to cps\n", File.ReadAllText(Path.Combine(root, "cps", "cps.txt")));
            Assert.False(File.Exists(Path.Combine(local, "FTPScript.bat")));
        }

        [Fact]
        public void TerminalFileSenderUploadsTheNamedFile()
        {
            new TerminalFileSender(local, Local("terminal.txt", "to terminal\n"));

            Assert.Equal("to terminal\n", File.ReadAllText(Path.Combine(root, "terminal", "terminal.txt")));
            Assert.False(File.Exists(Path.Combine(local, "FTPScript.bat")));
        }

        [Fact]
        public async Task CPSFileReceiverDownloadsTheNamedFile()
        {
            File.WriteAllText(Path.Combine(root, "cps", "back.txt"), "from cps\n");

            // The receiver runs on a worker task with a 60-second limit, so a hang fails the test
            // instead of blocking it; Assert.Same checks that the receive task finished first.
            Task receive = Task.Run(() => new CPSFileReceiver(local, "back.txt"));
            Assert.Same(receive, await Task.WhenAny(receive, Task.Delay(TimeSpan.FromSeconds(60))));

            // TrimEnd accepts either line ending after the transfer.
            Assert.Equal("from cps", File.ReadAllText(Path.Combine(local, "back.txt")).TrimEnd());
            Assert.False(File.Exists(Path.Combine(local, "back.txttemp")));
            Assert.False(File.Exists(Path.Combine(local, "FTPScript.bat")));
        }

        [Fact]
        public void MissingSettingOrSettingsFileThrowsBeforeAnyFileIsTouched()
        {
            Local("TLF01.NCBB.xxx", "sama one\n");
            XmlDocument cfg = new XmlDocument();
            cfg.Load(config);
            // Without GCCDir, FileSender must throw; with the whole file deleted, CPSFileSender
            // must throw; neither may stage the local file or leave a script behind.
            cfg.DocumentElement.RemoveChild(cfg.SelectSingleNode("/*/GCCDir"));
            cfg.Save(config);

            Assert.ThrowsAny<Exception>(() => new FileSender(local));
            File.Delete(config);
            Assert.ThrowsAny<Exception>(() => new CPSFileSender(local, "TLF01.NCBB.xxx"));

            Assert.Empty(Directory.GetFiles("D:/to sama"));
            Assert.False(File.Exists(Path.Combine(local, "FTPScript.bat")));
        }
    }
}
