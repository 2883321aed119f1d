// Stand-in for Word's interop assembly (Microsoft.Office.Interop.Word): Word, COM and the
// interop package are not on these machines. It holds only the members that
// FileSender.ConvertGCCFiles calls. Open reads an RTF document as Word would, through
// System.Windows.Forms.RichTextBox (an X display is needed), and SaveAs with wdFormatDOSText
// writes its plain text with CRLF line ends.
using System.IO;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveFormat
    {
        wdFormatDOSText = 4
    }

    public class ApplicationClass
    {
        public Documents Documents = new Documents();

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }

    public class Documents
    {
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            string rtf = File.ReadAllText((string)FileName);
            if (!rtf.StartsWith(@"{\rtf"))
            {
                throw new IOException(FileName + " is not an RTF document");
            }
            using (RichTextBox box = new RichTextBox())
            {
                box.Rtf = rtf;
                return new Document(box.Text);
            }
        }
    }

    public class Document
    {
        string text;

        internal Document(string text)
        {
            this.text = text;
        }

        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            File.WriteAllText((string)FileName, text.Replace("\r\n", "\n").Replace("\n", "\r\n"));
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }
}
