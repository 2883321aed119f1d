/*
 * Downloads a file from an FTP server into a local folder, then rewrites that file in place. The
 * constructor does all the work in a fixed order: it reads connection settings from a fixed XML
 * file, writes an ftp command script into the local folder, runs the Windows ftp client on that
 * script through cmd.exe, deletes the script, and copies the downloaded file out and back under
 * its own name. The settings must load before the script is written, because the script is built
 * from the fields LoadParameters fills.
 */
using System.Xml;
using System.IO;
using System.Diagnostics;

namespace FileUtilityDLL
{
    public class CPSFileReceiver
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
        /// Returns only after the download and the copy step have finished. A failure while loading
        /// settings or touching files surfaces as an exception from here.
        /// </summary>
        public CPSFileReceiver(string localDir, string file_name)
        {
            _localDir = localDir;
            _file_name = file_name;
            LoadParameters();
            StartProcess();
        }

        #region LoadParameters
        /// <summary>
        /// Reads the Host, User, Password and CPS_FILE children of the root element. If one is
        /// missing, SelectSingleNode returns null and reading InnerText throws.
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
            GetCPSFiles();
            PrepareCPSFiles();
        }

        #endregion

        #region GetCPSFiles
        private void GetCPSFiles()
        {
            CreateBatchFile(this.hostName, this.userName, this.userPassword, this.CPSremotepath, _localDir, _file_name);
            CMDGetFiles();
            // The script holds the password, so it is deleted once ftp has ended.
            File.Delete(_localDir + "\\FTPScript.bat");
        }
        #endregion

        #region PrepareCPSFiles
        private void PrepareCPSFiles()
        {
            // Checks again and again, with no delay and no limit, until the file exists. It leaves
            // only through the break below.
            while (true)
            {
                if (File.Exists(_localDir + "\\" + _file_name))
                {                    
                    // Example: for "data.txt", the file is copied to "data.txttemp", the original
                    // is deleted, the copy is written back as "data.txt", and then "data.txttemp"
                    // is deleted. File.Copy does not overwrite, so a leftover "data.txttemp" makes
                    // this throw.
                    File.Copy(_localDir + "\\" + _file_name, _localDir + "\\" + _file_name + "temp");  // 拷贝文件
                    File.Delete(_localDir + "\\" + _file_name);
                    File.Copy(_localDir + "\\" + _file_name + "temp", _localDir + "\\" + _file_name);
                    File.Delete(_localDir + "\\" + _file_name + "temp");
                    break;
                }
            }
        }
        #endregion 

        #region CreateBatchFile
        private static void CreateBatchFile(string hostName, string userName, string password, string remotePath, string localPath, string pattern)
        {
            // The script opens the host, sends the user and password, uses "lcd" so mget stores
            // into the local folder, changes to the remote folder, switches to ascii for text
            // transfer, runs mget on the file name and quits. File.CreateText replaces an earlier
            // script of the same name.
            StreamWriter sw = File.CreateText(localPath + "\\FTPScript.bat");
            sw.WriteLine("open {0}", hostName);
            sw.WriteLine(userName);
            sw.WriteLine(password);
            sw.WriteLine("lcd {0}", localPath);
            sw.WriteLine("cd {0}", remotePath);
            sw.WriteLine("ascii");
            sw.WriteLine("mget {0}", pattern);
            sw.WriteLine("bye");
            sw.Flush();
            sw.Close();
        }
        #endregion

        #region CMDGetFiles
        private void CMDGetFiles()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe");
            processStartInfo.UseShellExecute = false;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.WindowStyle = ProcessWindowStyle.Normal;
            processStartInfo.RedirectStandardInput = false;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.WorkingDirectory = _localDir;
            // "/C" ends the shell when ftp ends, and "-i" turns off mget's prompt for each file.
            // The script path is relative, so it resolves against the working directory set above,
            // where CreateBatchFile wrote it.
            processStartInfo.Arguments = "/C ftp -i -s:FTPScript.bat";
            ftpProcess = Process.Start(processStartInfo);
            StreamReader sr = ftpProcess.StandardOutput;
            // Reads and discards output line by line until the process exits, so the output pipe
            // keeps draining while ftp runs.
            do
            {
                sr.ReadLine();
            } while (ftpProcess.HasExited == false);            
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
