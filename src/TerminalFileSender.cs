/*
 * Uploads one local file to the remote folder named by TERMINAL_FILE. It writes an ftp command
 * script into the local folder, runs the Windows ftp client on it through cmd.exe, and deletes the
 * script afterwards. All work runs in the constructor: settings first, then the script, then ftp,
 * which is waited on before returning.
 */
using System.Xml;
using System.IO;
using System.Diagnostics;

namespace FileUtilityDLL
{
    public class TerminalFileSender
    {
        #region Properties

        string hostName;
        string userName;
        string userPassword;
        string samaRemotePath;
        string GCCRemotePath;
        string terminalremotepath;

        private Process ftpProcess;
        string _localDir;
        string _file_name;

        #endregion

        /// <summary>
        /// Returns once ftp has ended. Errors while reading settings or writing the script throw
        /// from here.
        /// </summary>
        public TerminalFileSender(string localDir, string file_name)
        {
            _localDir = localDir;
            _file_name = file_name;
            LoadParameters();
            StartProcess();
        }

        #region LoadParameters
        /// <summary>
        /// All six elements must exist under the root element, since each lookup reads InnerText of
        /// what SelectSingleNode returns, and a missing element yields null and throws.
        /// </summary>
        private void LoadParameters()
        {
            XmlDocument cfgDocument = new XmlDocument();
            cfgDocument.Load("D:\\cert\\SenderConfig.xml");
            hostName = cfgDocument.SelectSingleNode("/*/Host").InnerText;
            userName = cfgDocument.SelectSingleNode("/*/User").InnerText;
            userPassword = cfgDocument.SelectSingleNode("/*/Password").InnerText;
            samaRemotePath = cfgDocument.SelectSingleNode("/*/SamaDir").InnerText;
            GCCRemotePath = cfgDocument.SelectSingleNode("/*/GCCDir").InnerText;
            terminalremotepath = cfgDocument.SelectSingleNode("/*/TERMINAL_FILE").InnerText;
        }
        #endregion

        #region StartProcess

        private void StartProcess()
        {
            SendTerminalFiles();
        }

        #endregion        

        #region SendTerminalFiles
        private void SendTerminalFiles()
        {
            CreateBatchFile(this.hostName, this.userName, this.userPassword, this.terminalremotepath, _localDir, _file_name);
            CMDSendFiles(Constants.SamaTempDir);
            // The script holds the password, so it is deleted once ftp has ended.
            File.Delete(_localDir + "\\FTPScript.bat");
        }
        #endregion

        #region CreateBatchFile

        private static void CreateBatchFile(string hostName, string userName, string password, string remotePath, string localPath, string pattern)
        {
            // Example: local folder "C:\term" and file name "t1.dat" give "mput C:\term\t1.dat".
            // The full path lets ftp find the file without an "lcd", and File.CreateText replaces
            // an earlier script.
            StreamWriter sw = File.CreateText(localPath + "\\FTPScript.bat");
            sw.WriteLine("open {0}", hostName);
            sw.WriteLine(userName);
            sw.WriteLine(password);
            sw.WriteLine("cd {0}", remotePath);
            sw.WriteLine("ascii");
            sw.WriteLine("mput {0}", localPath + "\\" + pattern);
            sw.WriteLine("bye");
            sw.Flush();
            sw.Close();
        }

        #endregion

        #region CMDSendFiles

        private void CMDSendFiles(string pLocalPath)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe");
            processStartInfo.UseShellExecute = false;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.WindowStyle = ProcessWindowStyle.Normal;
            processStartInfo.RedirectStandardInput = false;
            processStartInfo.RedirectStandardOutput = true;
            // The working directory is the local folder, where CreateBatchFile wrote
            // FTPScript.bat, so the relative script path below resolves to it.
            processStartInfo.WorkingDirectory = _localDir;
            // "/C" ends the shell after ftp, and "-i" turns off mput's prompt for each file so the
            // upload runs unattended.
            processStartInfo.Arguments = "/C ftp -i -s:FTPScript.bat";
            ftpProcess = Process.Start(processStartInfo);

            StreamReader sr = ftpProcess.StandardOutput;
            // Returns once ftp and the shell have ended; the output is read so a full pipe cannot
            // stall them.
            sr.ReadToEnd();
            ftpProcess.WaitForExit();
            ftpProcess.Close();
        }

        #endregion

        private static void CleanTempFiles(string tempPath)
        {
            string[] allFiles = Directory.GetFiles(tempPath);
            foreach (string cf in allFiles)
            {
                File.Delete(cf);
            }
        }
    }
}
