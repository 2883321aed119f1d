/*
 * Holds the wildcard patterns and temporary folders used to pick, stage and upload the two groups
 * of report files.
 */
namespace FileUtilityDLL
{
    public class Constants
    {
        public const string SamaFilePattern = @"TLF0?.NCBB.*";
        public const string GCCFilePattern = @"gccrpt?b.NCBB.*.rtf";

        /// <summary>
        /// These lower-case patterns match the names GetFiles gives the staged copies, and for the
        /// second group the converted text files.
        /// </summary>
        public const string SamaTransferPattern = @"tlf*";
        public const string GCCTransferPattern = @"gcc*-t.txt";

        public const string SamaTempDir = @"D:/to sama";
        public const string GCCTempDir = @"D:/to gcc";
        
    }
}
