/*
 * Stages two groups of report files from a local folder into fixed temporary folders, uploads each
 * group with the Windows ftp client, and empties each folder after its upload. All work runs in
 * the constructor: settings are read from a fixed XML file, then the first group is copied under
 * lower-case names and sent. After that, the second group is copied, converted from RTF to plain
 * text through Word, and sent. Each upload writes its ftp script into the temporary folder and
 * runs ftp there, so the script and the files share one working directory, and the cleanup removes
 * the script along with the staged files.
 */
using System;
using System.Xml;
using System.IO;
using System.Diagnostics;

namespace FileUtilityDLL
{
    public class FileSender
    {
        #region Properties

        string hostName;
        string userName;
        string userPassword;
        string samaRemotePath;
        string GCCRemotePath;
        
        private Process ftpProcess;
        string _localDir;
         
        #endregion 

        /// <summary>
        /// Returns after both groups are sent and their folders emptied. An exception in the first
        /// group leaves the second group unsent and the first temporary folder uncleared.
        /// </summary>
        public FileSender(string localDir)
        {
            _localDir = localDir;
            
            LoadParameters();
            StartProcess();
        }

        #region LoadParameters
        /// <summary>
        /// Reads Host, User, Password, SamaDir and GCCDir; the last two are the remote folders the
        /// two groups are sent to. A missing element makes SelectSingleNode return null, and
        /// reading InnerText then throws.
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
        }
        #endregion

        #region StartProcess

        private void StartProcess()
        {
            PrepareSamaFiles();
            SendSamaFiles();
            // Cleanup runs once CMDSendFiles has seen ftp end.
            CleanTempFiles(Constants.SamaTempDir);

            PrepareGCCFiles();
            SendGCCFiles();
            CleanTempFiles(Constants.GCCTempDir);            
        }

        #endregion

        #region PrepareSamaFiles
        private void PrepareSamaFiles()
        {
            GetFiles(_localDir, Constants.SamaTempDir, Constants.SamaFilePattern);
        }
        #endregion

        #region PrepareGCCFiles

        /// <summary>
        /// Conversion must follow the copy, because it reads the staged RTF files from the
        /// temporary folder. It leaves there only the "-t.txt" files that SendGCCFiles uploads.
        /// </summary>
        private void PrepareGCCFiles()
        {
            GetFiles(_localDir, Constants.GCCTempDir, Constants.GCCFilePattern);
            ConvertGCCFiles();
        }

        #endregion

        #region ConvertGCCFiles
        
        private static void ConvertGCCFiles()
        {

            // Lists the staged copies with the lower-cased pattern, matching the lower-case names
            // GetFiles gave them.
            string[] allFiles = Directory.GetFiles(Constants.GCCTempDir, Constants.GCCFilePattern.ToLower());

            object missing = System.Reflection.Missing.Value;
            object readOnly = false;
            object isVisible = false;
            object saveChanges = false;
            object insertLineBreaks = true;

            object ofmt = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatDOSText;
            // One Word instance serves every file and is quit once after the loop. It starts even
            // when no file matched.
            Microsoft.Office.Interop.Word.ApplicationClass wordApp = new Microsoft.Office.Interop.Word.ApplicationClass();

            Microsoft.Office.Interop.Word.Document doc = null;
            string fileName;
            object textFileName, rtfFileName;

            foreach (string cf in allFiles)
            {
                fileName = Path.GetFileName(cf);
                // Example: "gccrpt1b.ncbb.01.rtf" loses its last four characters, ".rtf", and
                // becomes "gccrpt1b.ncbb.01-t.txt" in the same folder, a name that
                // GCCTransferPattern matches.
                textFileName = Constants.GCCTempDir + "\\" + fileName.Substring(0, fileName.Length - 4).ToLower() + "-t.txt";
                rtfFileName = cf;
                
                try
                {                    
                    // Opens the RTF without showing it, then saves a copy as DOS text with line
                    // breaks inserted. The RTF stays open until the finally block closes it
                    // without saving.
                    doc = wordApp.Documents.Open(ref rtfFileName, ref missing, ref readOnly, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref isVisible, ref missing, ref missing, ref missing, ref missing);                    
                    doc.SaveAs(ref textFileName, ref ofmt, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref insertLineBreaks, ref missing, ref missing, ref missing);                    
                }
                catch (Exception ex)
                {
                    // The instance is quit before rethrowing so a failed file does not leave the
                    // word processor running; the remaining files are not converted. Quit closes
                    // the document unsaved, so it is not closed again and its source is kept.
                    doc = null;
                    wordApp.Quit(ref saveChanges, ref missing, ref missing);
                    throw new Exception("There was a problem opening " + fileName + " error:" + ex.ToString());
                }
                finally
                {
                    if (doc != null)
                    {
                        doc.Close(ref saveChanges, ref missing, ref missing);
                        // The source .rtf is deleted only once it has been converted, so only the
                        // converted text stays in the folder.
                        File.Delete(cf);
                    }
                }
            }
            
            wordApp.Quit(ref saveChanges, ref missing, ref missing);
        }

        #endregion

        #region GetFiles

        /// <summary>
        /// Copies every file in fromPath that matches the pattern into toPath under its lower-cased
        /// name, so the lower-case patterns used later match. File.Copy does not overwrite, so a
        /// leftover file of the same name throws; the cleanup after each upload keeps the folders
        /// empty for the next run.
        /// </summary>
        private static void GetFiles(string fromPath, string toPath, string pattern)
        {
            string[] allFiles = Directory.GetFiles(fromPath, pattern);
            string localFile;

            foreach (string cf in allFiles)
            {
                localFile = Path.GetFileName(cf).ToLower();
                File.Copy(cf, toPath + "\\" + localFile);
            }
        }

        #endregion

        #region SendSamaFiles

        private void SendSamaFiles()
        {
            // The script and ftp both use the temporary folder, so the relative pattern "tlf*" in
            // mput matches the staged files there.
            CreateBatchFile(this.hostName, this.userName, this.userPassword, this.samaRemotePath, Constants.SamaTempDir, Constants.SamaTransferPattern);
            CMDSendFiles(Constants.SamaTempDir);
        }

        #endregion

        #region SendGCCFiles
        private void SendGCCFiles()
        {
            CreateBatchFile(this.hostName, this.userName, this.userPassword, this.GCCRemotePath, Constants.GCCTempDir, Constants.GCCTransferPattern);
            CMDSendFiles(Constants.GCCTempDir);
        }
        #endregion

        #region CreateBatchFile
        
        private static void CreateBatchFile(string hostName, string userName, string password, string remotePath, string localPath, string pattern)
        {
            // Writes open, user, password, cd to the remote folder, ascii, mput with the pattern,
            // and bye. The pattern is relative, so mput resolves it against the working directory
            // CMDSendFiles sets.
            StreamWriter sw = File.CreateText(localPath + "\\FTPScript.bat");
            sw.WriteLine("open {0}", hostName);
            sw.WriteLine(userName);
            sw.WriteLine(password);
            sw.WriteLine("cd {0}", remotePath);
            sw.WriteLine("ascii");
            sw.WriteLine("mput {0}", pattern);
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
            // The working directory must be the folder holding FTPScript.bat, because the script
            // path given to ftp is relative.
            processStartInfo.WorkingDirectory = pLocalPath;
            // "-i" turns off per-file prompts so mput runs unattended; "/C" ends the shell when
            // ftp ends.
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

        /// <summary>
        /// Deletes every file directly in the folder, including FTPScript.bat, so no separate
        /// script delete is needed after an upload. Subfolders are left untouched.
        /// </summary>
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
