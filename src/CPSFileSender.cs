/*
 * Uploads one local file to an FTP server by writing an ftp command script, running the Windows
 * ftp client on it through cmd.exe, and then deleting the script. All work runs inside the
 * constructor, in order: settings come from a fixed XML file, the script is written into the local
 * folder, ftp runs with that folder as working directory, and control returns once ftp has ended.
 */
using System.Xml;
using System.IO;
using System.Diagnostics;

namespace FileUtilityDLL
{
    public class CPSFileSender
    {
        #region Properties

        string hostName;
        string userName;
        string userPassword;
        string CPSremotepath;        

        private Process ftpProcess;
        string _localDir;
        string _file_name;

        #endregion

        /// <summary>
        /// Returns only after ftp has ended. Failures while loading settings or writing the script
        /// throw from here.
        /// </summary>
        public CPSFileSender(string localDir, string file_name)
        {
            _localDir = localDir;
            _file_name = file_name;
            LoadParameters();
            StartProcess();
        }

        #region LoadParameters
        /// <summary>
        /// Reads Host, User, Password and CPS_FILE under the root element. A missing element makes
        /// SelectSingleNode return null, and reading InnerText then throws.
        /// </summary>
        private void LoadParameters()
        {
            XmlDocument cfgDocument = new XmlDocument();
            cfgDocument.Load("D:\\cert\\SenderConfig.xml");
            hostName = cfgDocument.SelectSingleNode("/*/Host").InnerText;
            userName = cfgDocument.SelectSingleNode("/*/User").InnerText;
            userPassword = cfgDocument.SelectSingleNode("/*/Password").InnerText;
            CPSremotepath = cfgDocument.SelectSingleNode("/*/CPS_FILE").InnerText;
        }
        #endregion

        #region StartProcess

        private void StartProcess()
        {
            SendCPSFiles();
        }

        #endregion        

        #region SendCPSFiles
        private void SendCPSFiles()
        {
            CreateBatchFile(this.hostName, this.userName, this.userPassword, this.CPSremotepath, _localDir, _file_name);
            CMDSendFiles();
            // The script holds the password, so it is deleted once ftp has ended.
            File.Delete(_localDir + "\\FTPScript.bat");
        }
        #endregion

        #region CreateBatchFile
        private static void CreateBatchFile(string hostName, string userName, string password, string remotePath, string localPath, string pattern)
        {
            // Example: local folder "C:\out" and file name "data.txt" give "mput C:\out\data.txt".
            // Because the full path is written, ftp finds the file without an "lcd". The "ascii"
            // line makes the transfer a text transfer, and File.CreateText replaces an earlier
            // script.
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
        private void CMDSendFiles()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe");
            processStartInfo.UseShellExecute = false;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.WindowStyle = ProcessWindowStyle.Normal;
            processStartInfo.RedirectStandardInput = false;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.WorkingDirectory = _localDir;
            // "/C" ends the shell after ftp, and "-i" turns off mput's prompt for each file. The
            // script path is relative and resolves against the working directory, which is the
            // folder where the script was written.
            processStartInfo.Arguments = "/C ftp -i -s:FTPScript.bat";
            ftpProcess = Process.Start(processStartInfo);

            StreamReader sr = ftpProcess.StandardOutput;
            // Returns once ftp and the shell have ended, with no check of the ftp result;
            // the output is read so a full pipe cannot stall them.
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
