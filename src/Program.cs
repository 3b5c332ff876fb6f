/*
 * Reads the output kind, the output file type and the mailbox paths from the command line, opens
 * each mailbox to record every folder as selected, and returns the export form that fits. The
 * static fields are how these settings reach the forms, so they are shared by every form and test
 * in the process. CreateForm starts arrFiles and arrSelectedFolders anew on each call, so a second
 * call drops the first call's files and folders.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Aspose.Email.Storage.Pst;

namespace PstMailboxConverter
{
    /// <summary>
    /// Starts the program and holds the settings that the export forms read.
    /// </summary>
    public static class Program
    {
        public enum outTypeEnum { all, attachments, email, contacts, calendars }
        public enum outFileTypeEnum { pst, msg, vcf, csv, ics, contacts }

        public static List<string> arrFiles = new List<string>();
        public static List<NodeClass> arrSelectedFolders = new List<NodeClass>();
        public static string cFileName = string.Empty;
        public static string currentFileName = string.Empty;
        public static string PSTRootFolder = string.Empty;
        public static string outType = string.Empty;
        public static string outFileType = string.Empty;
        public static bool ignoreEmpty = true;
        public static bool isSingleVCF = false;
        public static string vcfVersion = "2.1";

        /// <summary>
        /// This is the trial edition: a run converts at most 25 items.
        /// </summary>
        public static readonly bool isDemo = true;
        public static string MESS = "As you are using trial version, so maximum 25 items will get converted" + Environment.NewLine + "Click on Buy now to purchase the full version";
        public static string BusinessLicence = "This feature is available in the Business edition only.";
        public static string Enterprise = "This feature is available in the Enterprise edition only.";

        [STAThread]
        static void Main(string[] args)
        {
            // Two type arguments and at least one mailbox path are needed; with fewer, the usage
            // line is printed and no window opens.
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: PstMailboxConverter.exe <outType> <outFileType> <mailbox file>...");
                return;
            }
            Application.EnableVisualStyles();
            Application.Run(CreateForm(args));
        }

        /// <summary>
        /// Sets outType and outFileType, selects every folder of each mailbox file and returns the
        /// form that handles that output.
        /// </summary>
        public static Form CreateForm(string[] args)
        {
            outType = args[0];
            outFileType = args[1];
            arrFiles = new List<string>();
            arrSelectedFolders = new List<NodeClass>();
            for (int i = 2; i < args.Length; i++)
            {
                arrFiles.Add(args[i]);
                try
                {
                    // The storage is disposed as soon as its folders are recorded; only the file
                    // name and each folder's path are kept.
                    using (PersonalStorage pst = PersonalStorage.FromFile(args[i]))
                        SelectFolders(args[i], pst.RootFolder);
                }
                catch (Exception ex)
                {
                    // A file that does not open stays in arrFiles but adds no selected folders;
                    // the error is printed and the next file is tried.
                    Console.WriteLine(ex.Message);
                }
            }

            // A pst output file type wins over the output kind. Otherwise calendars go to
            // ICSExport, so "calendars msg" also gives ICSExport, and every other pair, such as
            // "contacts vcf", gives VCardExport.
            if (outFileType == outFileTypeEnum.pst.ToString())
                return new PstExport();
            if (outType == outTypeEnum.calendars.ToString())
                return new ICSExport();
            return new VCardExport();
        }

        static void SelectFolders(string fileName, FolderInfo folder)
        {
            // Folders are recorded depth first, each parent before its subfolders and the root
            // itself first, with paths such as "\Root\Calendar".
            arrSelectedFolders.Add(new NodeClass { FileName = fileName, NodeFullPath = folder.RetrieveFullPath() });
            foreach (FolderInfo subFolder in folder.GetSubFolders())
                SelectFolders(fileName, subFolder);
        }
    }
}
