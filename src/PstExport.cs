/*
 * Copies the folders a user has selected from one or more source PST files into new Unicode PST
 * files in a chosen output folder, using Aspose.Email, from a Windows Forms dialog. Clicking
 * Convert starts a worker thread that runs Save over Program.arrFiles. For each file, Save creates
 * the destination store, opens the source and hands the root's subfolders to CrawlFolders.
 * CrawlFolders walks the tree depth-first and calls Read_All_Messages_From_Folder for each folder
 * whose full path is listed in Program.arrSelectedFolders. Run settings live in static members of
 * Program, and progress is kept in fields such as pst, logFile, totalMessages and temp_incr. The
 * worker updates the screen only through ShowMessage and ShowFolder, which move onto the UI thread
 * with Invoke, while Pause, Resume and Stop suspend, resume or abort that thread.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Net.Mail;

using Aspose.Email.Storage.Pst;
using Aspose.Email.Mapi;
using System.Text.RegularExpressions;
using System.Text;
using System.Globalization;
using Aspose.Email;
using System.Diagnostics;

namespace PstMailboxConverter
{
    /// <summary>
    /// The form both collects the run settings (output folder, ignore-empty flag) and runs the
    /// export, so its fields are written on the UI thread and read on the worker thread started by
    /// btnConvert_Click.
    /// </summary>
    public class PstExport : Form
    {
        /// <summary>
        /// Signature ShowFolder uses to call itself again through Invoke when it is reached from
        /// the worker thread.
        /// </summary>
        private delegate void _ShowFolder(string Mess);
        private System.Windows.Forms.ProgressBar pbBlocks;
        private TextBox txtOutput;
        private Label lblBrowse;
        private Button btnBrowseOutput;
        private Button btnConvert;
        private TextBox txtFolder;
        private ProgressBar pbMarquee;
        private FolderBrowserDialog folderBrowserDialog1;
        ArrayList arrItems = new ArrayList();
        private ToolTip toolTip1;
        private ToolTip toolTip2;
        private Button btnPause;
        private Button btnStop;
        private Button btnResume;
        /// <summary>
        /// Signature ShowMessage uses to call itself again through Invoke, carrying both the status
        /// code and the text.
        /// </summary>
        private delegate void _ShowMessage(int counter, string DFolder);
        string ParentFolder = string.Empty;
        /// <summary>
        /// The worker thread running Save; it stays null until Convert is first clicked, and Pause,
        /// Resume, Stop and FormClosing all act on it.
        /// </summary>
        private Thread TH = null;
        private Panel panel4;
        private Panel pnlBottomControls;
        private CheckBox chkIgnoreEmpty;
        /// <summary>
        /// Copy of the checkbox taken at Convert time; CrawlFolders reads Program.ignoreEmpty
        /// rather than this field.
        /// </summary>
        bool isIgnoreEmpty = true;
        /// <summary>
        /// Folder for the log file; set together with OutputLocation by the browse button, so both
        /// normally hold the same path.
        /// </summary>
        string OutputLocationLogs = string.Empty;

        /// <summary>
        /// Replaced with a new builder for every source file in Save.
        /// </summary>
        StringBuilder SBContact = null;

        /// <summary>
        /// Source store currently open on the worker; kept in a field so FormClosing can release it
        /// if the form closes mid-run.
        /// </summary>
        PersonalStorage pst = null;
        /// <summary>
        /// Full log path built at the start of Save; every later log write appends here and
        /// silently gives up if the write fails.
        /// </summary>
        string logFile = string.Empty;

        private System.ComponentModel.IContainer components = null;

        public PstExport()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Destination folder for the new PST files; also the folder opened with Process.Start when
        /// the run ends.
        /// </summary>
        string OutputLocation = string.Empty;
        string TopFolder1 = string.Empty;

        /// <summary>
        /// Count of items copied in the current run, across all source files; reset at the start of
        /// Save and shown in the status text.
        /// </summary>
        int totalMessages = 0;

        /// <summary>
        /// Shows a message held in Program.
        /// </summary>
        private void btnAttachments_Click(object sender, EventArgs e)
        {
            MessageBox.Show(Program.BusinessLicence);
        }

        private void btnEmails_Click(object sender, EventArgs e)
        {
            MessageBox.Show(Program.Enterprise);
        }

        /// <summary>
        /// Demo item counter shared by the crawl and copy methods; reset only here, so the demo
        /// limit covers the whole run across all files, not each file.
        /// </summary>
        int temp_incr = 0;
        /// <summary>
        /// Starts one conversion run; nothing is checked beyond a non-blank output path, and the
        /// run itself goes ahead on a new thread so the form keeps painting.
        /// </summary>
        private void btnConvert_Click(object sender, EventArgs e)
        {
            // The checkbox value is captured when Convert is clicked and handed to
            // Program.ignoreEmpty, which CrawlFolders reads, so changes during a run have no effect.
            isIgnoreEmpty = chkIgnoreEmpty.Checked;
            Program.ignoreEmpty = isIgnoreEmpty;

            temp_incr = 0;
            // txtOutput is read-only, so its text only comes from the browse button; a path made
            // only of spaces counts as empty.
            if (txtOutput.Text.Trim() == string.Empty)
            {
                MessageBox.Show("Please select output location.");
            }
            else
            {
                // Save runs on a separate thread; controls are disabled from that thread through
                // ShowMessage once the first source file starts.
                TH = new Thread(Save);
                TH.Start();
            }
        }

        /// <summary>
        /// Disables the form recursively but leaves the Stop, Pause and Resume buttons and the
        /// bottom panel untouched, without looking inside them, so the run can still be controlled.
        /// </summary>
        private void DisableAllControls(Control control)
        {
            // Convert sits inside pnlBottomControls, which the loop below skips without recursing
            // into it, so it has to be disabled by name here.
            btnConvert.Enabled = false;

            foreach (Control childControl in control.Controls)
            {
                if (childControl.Name == "btnStop"
                    || childControl.Name == "btnPause"
                    || childControl.Name == "btnResume"
                    || childControl.Name == "pnlBottomControls")
                {
                }
                else
                {


                    childControl.Enabled = false;

                    // Recurse into child controls.
                    DisableAllControls(childControl);
                }
            }
        }

        /// <summary>
        /// Re-enables every control at every depth, including Convert inside the bottom panel; this
        /// undoes DisableAllControls when a run finishes.
        /// </summary>
        private void EnableAllControls(Control control)
        {
            foreach (Control childControl in control.Controls)
            {
                childControl.Enabled = true;
                EnableAllControls(childControl);
            }
        }

        /// <summary>
        /// Shows per-item progress and the current source file name; from the worker it re-enters
        /// itself on the UI thread with Invoke, which waits until the text is set.
        /// </summary>
        private void ShowFolder(string Mess)
        {
            try
            {
                if (txtFolder.InvokeRequired)
                {
                    _ShowFolder d = new _ShowFolder(ShowFolder);
                    this.Invoke(d, new object[] { Mess });
                }
                else
                {
                    // Program.currentFileName is set by Save before each source file, so the text
                    // always names the file being read.
                    txtFolder.Text = "Processing...{" + Program.currentFileName + "}..." + Mess;

                }
            }
            catch (Exception exx)
            {
                try
                {
                    // Any failure to update the status is written to the log, and a failure to log
                    // is ignored, so progress reporting can never stop the export.
                    File.AppendAllText(logFile, exx.ToString());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Opens the CheckQuery form modally; the caller waits until it is closed.
        /// </summary>
        private void lnkCheckQuery_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            CheckQuery checkQuery = new CheckQuery();
            checkQuery.ShowDialog();
        }

        /// <summary>
        /// SelectedPath is copied however the dialog is closed, so a cancelled dialog writes back
        /// whatever path it already held, which is empty on first use.
        /// </summary>
        private void btnBrowseOutput_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.ShowDialog();
            txtOutput.Text = folderBrowserDialog1.SelectedPath;
            OutputLocationLogs = folderBrowserDialog1.SelectedPath;
            OutputLocation = folderBrowserDialog1.SelectedPath;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Sets the same flag InitializeComponent already sets on toolTip1.
            toolTip1.ShowAlways = true;
        }

        /// <summary>
        /// Turns plain text into HTML-friendly text: all line-break styles are first reduced to a
        /// single \r, then each becomes "&lt;br&gt;" followed by CRLF; for example "a\r\nb\nc"
        /// becomes "a&lt;br&gt;\r\nb&lt;br&gt;\r\nc".
        /// </summary>
        public static string TextToHtml(string text)
        {
            text = text.Replace("\r\n", "\r");
            text = text.Replace("\n", "\r");
            text = text.Replace("\r", "<br>\r\n");
            // Each double space becomes a space plus &nbsp;, so runs of spaces survive HTML
            // whitespace collapsing.
            text = text.Replace("  ", " &nbsp;");
            // Replacement is non-overlapping from the left, so three spaces become " &nbsp; " and
            // four become " &nbsp; &nbsp;".
            return text;
        }

        /// <summary>
        /// Returns false when the name holds any character that Path.GetInvalidFileNameChars
        /// reports for the platform; an empty string passes.
        /// </summary>
        public static bool IsValidFilename(string testName)
        {
            // The invalid characters are escaped so that characters such as ']' or '\' are taken
            // literally inside the bracketed class.
            Regex containsABadCharacter = new Regex("[" + Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars())) + "]");
            if (containsABadCharacter.IsMatch(testName))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Makes a file-name part in two passes: invalid file-name characters become underscores,
        /// and then every character outside the pattern's ASCII set is removed.
        /// </summary>
        public string GetSafeFilename(string filename)
        {
            // Example: "Mail: 2020/Q1" splits at ':' and '/' and joins to "Mail_ 2020_Q1"; the
            // underscores it inserts are kept by the next pass.
            string safname = string.Join("_", filename.Split(System.IO.Path.GetInvalidFileNameChars()));

            // Non-ASCII letters and other punctuation are removed here, so a name written wholly
            // in another script comes out empty and the output name then begins with the
            // underscore.
            safname = Regex.Replace(safname, "[^0-9a-zA-Z-_ ]+", "");
            return safname;
        }

        /// <summary>
        /// Same filter as the second pass of GetSafeFilename, but backslashes are kept, so a folder
        /// path keeps its separators while other characters are stripped.
        /// </summary>
        public string GetSafeFilenameForFolder(string filename)
        {
            string safname = Regex.Replace(filename, "[^0-9a-zA-Z-_\\\\ ]+", "");
            return safname;
        }

        /// <summary>
        /// Worker-thread body: logs the run, converts each listed source file in turn, then
        /// re-enables the form and reports completion.
        /// </summary>
        private void Save()
        {
            // Two hex characters of a new GUID give the log a short, mostly distinct suffix; since
            // writes append, a repeated name just adds to the existing file.
            logFile = OutputLocationLogs + "\\LogFile_" + Guid.NewGuid().ToString().Substring(0, 2) + ".txt";
            // Collapses the doubled separator produced when the chosen path already ends in a
            // backslash, such as a drive root "C:\". The first character is kept as it is, so a
            // network share path keeps its leading "\\".
            logFile = logFile.Substring(0, 1) + logFile.Substring(1).Replace(@"\\", @"\");
            try
            {
                // Creates the log file on first write; failures are ignored, as with every later
                // log write.
                File.AppendAllText(logFile, "Start Logs...");
            }
            catch
            {
            }

            // Reset here and not per file, so the final count covers every source file in the run.
            totalMessages = 0;



            try
            {
                // An exception that escapes one file's steps ends this loop for all remaining
                // files, but the completion steps after it still run.
                foreach (string myFileName in Program.arrFiles)
                {
                    Program.currentFileName = Path.GetFileName(myFileName);

                    PersonalStorage newpst = null;
                    // Both calls go through ShowMessage; the second disables the form and is
                    // repeated for each file, which leaves it unchanged after the first.
                    ShowMessage(0, string.Empty);
                    ShowMessage(333, "disabled");

                    // Destination is the trimmed, sanitised source name plus "_" and two GUID hex
                    // characters; for example "C:\in\My Mail.pst" becomes "<output>\My
                    // Mail_3f.pst".
                    string destinationFilename = OutputLocation + "\\" + GetSafeFilename(Path.GetFileNameWithoutExtension(myFileName).Trim()) +
                        "_" + Guid.NewGuid().ToString().Substring(0, 2).Trim() + ".pst";

                    try
                    {
                        // The new store is created before the source is opened; if opening the
                        // source fails, the empty destination file stays on disk.
                        newpst = PersonalStorage.Create(destinationFilename, FileFormatVersion.Unicode);
                        pst = PersonalStorage.FromFile(myFileName);
                    }
                    catch (Exception exseccess)
                    {
                        MessageBox.Show(exseccess.ToString());
                        // The output file is closed and the run goes on with the next file.
                        if (newpst != null)
                            newpst.Dispose();
                        continue;
                    }
                    // Full path of the source root, stored in a field.
                    TopFolder1 = pst.RootFolder.RetrieveFullPath();
                    // Selected folders are kept for all source files together; this keeps only
                    // those whose file name matches this file, ignoring letter case.
                    List<NodeClass> results = Program.arrSelectedFolders.FindAll(x => x.FileName.ToLower() == myFileName.ToLower());
                    // Export type starts from Program.outFileType and is replaced when
                    // Program.outType names contacts or calendars; it is then passed to
                    // CrawlFolders.
                    string exportType = Program.outFileType;

                    if (Program.outType == Program.outTypeEnum.contacts.ToString())
                        exportType = "contacts";
                    else if (Program.outType == Program.outTypeEnum.calendars.ToString())
                        exportType = "calendars";

                    // A fresh builder for each source file.
                    SBContact = new StringBuilder();
                    SBContact.Clear();

                    // Root display name kept in shared Program state for the current file.
                    Program.PSTRootFolder = pst.RootFolder.DisplayName;
                    // Crawling starts at the root's subfolders, so the root folder's own items are
                    // never copied; only folders deeper in the tree can match a selection.
                    CrawlFolders(pst.RootFolder.GetSubFolders(), results, myFileName, pst, exportType, newpst);


                    try
                    {
                        // Both stores are released before the next file opens; an error here is
                        // ignored so the remaining files still run.
                        newpst.Dispose();
                        pst.Dispose();
                    }
                    catch { }
                }
            }
            catch { }


            // -2 reports the end of the run, shows the demo notice when it applies and opens the
            // output folder.
            ShowMessage(-2, "");
            // Brings back every control, Convert included, once all files are done or the loop has
            // ended early.
            ShowMessage(333, "enabled");

            try
            {
                File.AppendAllText(logFile, Environment.NewLine + "...End Logs");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Central UI update for the worker: the text "disabled" or "enabled" toggles the controls,
        /// and otherwise the counter picks the message; -1 shows progress, while 1 and -2 report
        /// completion.
        /// </summary>
        private void ShowMessage(int counter, string DFolder)
        {
            try
            {
                // From the worker thread the call is replayed on the UI thread with Invoke, which
                // waits until it finishes, so the worker never touches controls directly.
                if (txtFolder.InvokeRequired)
                {
                    _ShowMessage d = new _ShowMessage(ShowMessage);
                    this.Invoke(d, new object[] { counter, DFolder });
                }
                else
                {
                    // These control-state requests return at once and ignore the counter value.
                    if (DFolder == "disabled")
                    {
                        DisableAllControls(this);
                        return;

                    }
                    else if (DFolder == "enabled")
                    {
                        EnableAllControls(this);
                        return;

                    }

                    if (counter == -1)
                    {
                        txtFolder.Text = "Processing..." + DFolder;
                        // The item count is added only once at least one item has been copied.
                        if (totalMessages > 0)
                            txtFolder.Text = "Processing..." + DFolder + " Messages Processed - " + totalMessages.ToString();
                    }
                    else if (counter == 1)
                    {
                        txtFolder.Text = "All files processed";
                        // Opens the output folder through the shell so the user sees the new
                        // files.
                        System.Diagnostics.Process.Start(OutputLocation);
                    }
                    else if (counter == -2)
                    {
                        // Save ends with -2, so in demo mode the message from Program.MESS appears
                        // before the folder opens.
                        if (Program.isDemo)
                            MessageBox.Show(Program.MESS);
                        txtFolder.Text = "All files processed";
                        System.Diagnostics.Process.Start(OutputLocation);
                    }
                }
            }
            catch (Exception exx)
            {
                try
                {
                    // Errors while updating the screen or opening the folder are logged rather
                    // than thrown back to the worker.
                    File.AppendAllText(logFile, exx.ToString());
                }
                catch
                { }
            }
        }

        void NewExport_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // pst is the source file currently open on the worker thread. A running or paused
                // worker is stopped first, so it no longer reads pst when it is released as the
                // form closes.
                if (TH != null && TH.IsAlive)
                {
                    // Thread.Abort on a suspended thread throws ThreadStateException, so a paused
                    // worker is resumed before it is aborted.
                    if ((TH.ThreadState & System.Threading.ThreadState.Suspended) != 0)
                        TH.Resume();
                    TH.Abort();
                }
                if (pst != null)
                    pst.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Asks for confirmation, with No as the default button, then aborts the worker and closes
        /// the form.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult result = DialogResult.None;
                result = MessageBox.Show("Are you sure that you want to stop the running process and close the export form?", "Stop Process", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);

                if (result == DialogResult.No)
                    return;
                try
                {
                    // If no run was started TH is null, and if the worker is paused Abort throws;
                    // either error is swallowed, and closing the form then runs FormClosing, which
                    // resumes and aborts a paused worker.
                    TH.Abort();
                }
                catch { }

                this.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// If TH is null or not running, Suspend throws and the catch skips the swap below, so the
        /// buttons stay as they were.
        /// </summary>
        private void btnPause_Click(object sender, EventArgs e)
        {
            try
            {
                // Pause hides its own button, shows Resume in its place and swaps the marquee bar
                // for the block bar.
                TH.Suspend();
                pbMarquee.Visible = false;
                pbBlocks.Visible = true;
                this.btnPause.Visible = false;
                this.btnResume.Visible = true;
            }
            catch
            {

            }
        }

        /// <summary>
        /// If the worker is not suspended, Resume throws and the catch leaves the buttons
        /// unchanged.
        /// </summary>
        private void btnResume_Click(object sender, EventArgs e)
        {
            try
            {
                // Resume lets the suspended worker go on, hides its own button, brings Pause back
                // and swaps the block bar for the marquee bar.
                TH.Resume();
                pbMarquee.Visible = true;
                pbBlocks.Visible = false;
                this.btnResume.Visible = false;
                this.btnPause.Visible = true;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Depth-first walk over one level of source folders; each folder is copied only if
        /// selected and then its subfolders are walked whether it was selected or not, so a
        /// selected folder below an unselected one is still reached.
        /// </summary>
        private void CrawlFolders(FolderInfoCollection collection, List<NodeClass> results,
            string fileName, PersonalStorage Frompst, string exportType, PersonalStorage toPst)
        {

            try
            {
                // Once the demo limit has been passed, the whole remaining walk stops at every
                // level.
                if (Program.isDemo)
                {
                    if (temp_incr > 25)
                        return;
                }
                foreach (var folder in collection)
                {

                    NodeClass node;
                    // Folder is checked in the list so do the archive
                    if (Program.isDemo)
                    {
                        if (temp_incr > 25)
                            return;

                    }

                    // A folder is selected when its full path exactly matches a NodeFullPath of
                    // this file's selected folders, with letter case counting.
                    if ((node = results.Find(x => x.NodeFullPath.Equals(folder.RetrieveFullPath()))) != null)
                    {
                        // Equivalent to "not ignoring empty folders, or the folder has items":
                        // with the option on, a selected folder with ContentCount 0 is passed
                        // over, but its subfolders are still walked.
                        if ((Program.ignoreEmpty && folder.ContentCount > 0) || !Program.ignoreEmpty)
                        {
                            Read_All_Messages_From_Folder(folder, fileName, Frompst, toPst);
                        }

                    }

                    // Recursion runs inside its own try, so an error deep in the tree only ends
                    // that level's loop and the caller carries on with its next sibling.
                    var subFolders = folder.GetSubFolders();
                    if (subFolders.Count > 0)
                    {
                        CrawlFolders(subFolders, results, fileName, Frompst, exportType, toPst);
                    }
                }
            }
            catch (Exception exx)
            {
            }
        }

        /// <summary>
        /// Copies one selected folder into the destination store: the folder path is rebuilt under
        /// the destination root, and then items are copied by container class or, for other folder
        /// types, in pages of 100 messages.
        /// </summary>
        private void Read_All_Messages_From_Folder(FolderInfo From_Folder,
            string myFileName, PersonalStorage Frompst, PersonalStorage Topst)
        {
            string fname = "";
            FolderInfo TopFolder = null;
            List<NodeClass> results = null;
            NodeClass node = null;

            MessageInfoCollection MessageInfoCollection = null;
            bool isWritingOutside = false;
            try
            {
                if (Program.isDemo)
                {
                    if (temp_incr > 25)
                        return;
                }

                // The selection lookup is done again here, so the method copies nothing for a
                // folder that is not selected even when it is called directly.
                results = Program.arrSelectedFolders.FindAll(x => x.FileName.ToLower() == myFileName.ToLower());
                node = results.Find(x => x.NodeFullPath.Equals(From_Folder.RetrieveFullPath()));

                if (node != null)
                {
                    // Only the PST output type rebuilds the folder path and uses the typed
                    // branches; any other type goes straight to the paged branch.
                    if (Program.outFileType.ToUpper() == "PST")
                    {
                        isWritingOutside = false;

                        try
                        {
                            if (TopFolder == null)
                            {
                                FolderInfo NewSub = null;
                                // The source path is rebuilt under the destination root one
                                // segment at a time, reusing a folder that already exists and
                                // otherwise creating it with the source folder's container class.
                                TopFolder = Topst.RootFolder;
                                string fname1 = From_Folder.RetrieveFullPath();
                                // The segment at index 0 is skipped; for a full path
                                // "Root\Inbox\Work" the destination gets Inbox, then Work inside
                                // it.
                                string[] fnames = fname1.Split('\\');
                                for (int j = 1; j < fnames.Length; j++)
                                {
                                    // Names are title-cased, so "SENT items" becomes "Sent Items";
                                    // two source folders whose names differ only in letter case
                                    // therefore map to the same destination name.
                                    string fname2 = ToTitleCase(fnames[j].Trim());

                                    NewSub = TopFolder.GetSubFolder(fname2, true);
                                    if (NewSub == null)
                                        TopFolder = TopFolder.AddSubFolder(ToTitleCase(fnames[j].Trim()),
                                            From_Folder.ContainerClass);
                                    else
                                        TopFolder = NewSub;

                                }
                            }
                        }
                        catch (Exception exxa)
                        {
                            string ad = exxa.ToString();
                        }

                        // Task, note, journal, contact and appointment folders are copied as typed
                        // MAPI items; every other container class falls through to the paged
                        // message copy.
                        if (From_Folder.ContainerClass == "IPF.Task")
                        {
                            try
                            {
                                if (From_Folder.ContentCount > 0)
                                {

                                    MessageInfoCollection = From_Folder.GetContents(true);
                                    foreach (MessageInfo minfo in MessageInfoCollection)
                                    {
                                        // Demo counting increments before the check, so items 1 to
                                        // 25 are copied and the 26th ends the loop; at most 25
                                        // items are copied per run.
                                        if (Program.isDemo)
                                        {
                                            temp_incr++;
                                            if (temp_incr > 25)
                                            {
                                                break;

                                            }

                                        }
                                        try
                                        {
                                            // An item whose converted type does not match the cast
                                            // throws, is skipped by the catch and is not counted.
                                            MapiTask mapiTask = (MapiTask)Frompst.ExtractMessage(minfo).ToMapiMessageItem();
                                            TopFolder.AddMapiMessageItem(mapiTask);
                                            this.totalMessages++;
                                            ShowFolder("Total messages processed:- " + totalMessages.ToString() + " [" + From_Folder.DisplayName + "]");
                                        }
                                        catch (Exception exxa)
                                        {
                                            string ad = exxa.ToString();
                                        }
                                    }

                                }
                            }
                            catch (Exception exx)
                            {
                            }
                        }
                        else if (From_Folder.ContainerClass == "IPF.Notes")
                        {
                            try
                            {
                                if (From_Folder.ContentCount > 0)
                                {

                                    MessageInfoCollection = From_Folder.GetContents(true);
                                    foreach (MessageInfo minfo in MessageInfoCollection)
                                    {
                                        if (Program.isDemo)
                                        {
                                            temp_incr++;
                                            if (temp_incr > 25)
                                            {
                                                break;

                                            }

                                        }

                                        try
                                        {
                                            MapiNote mapiNote = (MapiNote)Frompst.ExtractMessage(minfo).ToMapiMessageItem();
                                            TopFolder.AddMapiMessageItem(mapiNote);
                                            this.totalMessages++;
                                            ShowFolder("Total messages processed:- " + totalMessages.ToString() + " [" + From_Folder.DisplayName + "]");
                                        }
                                        catch (Exception exxa)
                                        {
                                            string ad = exxa.ToString();
                                        }
                                    }
                                }
                            }
                            catch (Exception exx)
                            {
                            }
                        }
                        else if (From_Folder.ContainerClass == "IPF.Journal")
                        {
                            try
                            {
                                if (From_Folder.ContentCount > 0)
                                {

                                    MessageInfoCollection = From_Folder.GetContents(true);
                                    foreach (MessageInfo minfo in MessageInfoCollection)
                                    {
                                        if (Program.isDemo)
                                        {
                                            temp_incr++;
                                            if (temp_incr > 25)
                                            {
                                                break;

                                            }

                                        }

                                        try
                                        {
                                            MapiJournal mapiJournal = (MapiJournal)Frompst.ExtractMessage(minfo).ToMapiMessageItem();
                                            TopFolder.AddMapiMessageItem(mapiJournal);
                                            this.totalMessages++;
                                            ShowFolder("Total messages processed:- " + totalMessages.ToString() + " [" + From_Folder.DisplayName + "]");
                                        }
                                        catch (Exception exxa)
                                        {
                                            string ad = exxa.ToString();
                                        }
                                    }
                                }
                            }
                            catch (Exception exx)
                            {
                            }
                        }
                        else if (From_Folder.ContainerClass == "IPF.Contact")
                        {
                            try
                            {
                                if (From_Folder.ContentCount > 0)
                                {

                                    MessageInfoCollection = From_Folder.GetContents(true);
                                    foreach (MessageInfo minfo in MessageInfoCollection)
                                    {
                                        if (Program.isDemo)
                                        {
                                            temp_incr++;
                                            if (temp_incr > 25)
                                            {
                                                break;

                                            }

                                        }

                                        try
                                        {
                                            // Items in a contact folder whose message class is not
                                            // exactly "IPM.Contact" are skipped; they have already
                                            // advanced the demo counter, so they use up part of
                                            // the demo limit.
                                            if (minfo.MessageClass != "IPM.Contact")
                                                continue;

                                            MapiContact mapiContact = (MapiContact)Frompst.ExtractMessage(minfo).ToMapiMessageItem();
                                            TopFolder.AddMapiMessageItem(mapiContact);
                                            this.totalMessages++;
                                            ShowFolder("Total messages processed:- " + totalMessages.ToString() + " [" + From_Folder.DisplayName + "]");
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                            catch { }
                        }

                        else if (From_Folder.ContainerClass == "IPF.Appointment")
                        {
                            try
                            {
                                if (From_Folder.ContentCount > 0)
                                {

                                    MessageInfoCollection = From_Folder.GetContents(true);
                                    foreach (MessageInfo minfo in MessageInfoCollection)
                                    {
                                        if (Program.isDemo)
                                        {
                                            temp_incr++;
                                            if (temp_incr > 25)
                                            {
                                                break;

                                            }

                                        }

                                        try
                                        {
                                            MapiCalendar mapiCalendar = (MapiCalendar)Frompst.ExtractMessage(minfo).ToMapiMessageItem();
                                            TopFolder.AddMapiMessageItem(mapiCalendar);
                                            this.totalMessages++;
                                            ShowFolder("Total messages processed:- " + totalMessages.ToString() + " [" + From_Folder.DisplayName + "]");
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }

                        #region "Writing To Outside Source"

                        else
                        {
                            // Any other container class, mail folders included, is copied as plain
                            // MAPI messages in the paged loop below.
                            isWritingOutside = true;
                        }

                        #endregion
                    }
                    else
                    {
                        isWritingOutside = true;
                    }

                    if (isWritingOutside)
                    {
                        try
                        {

                            // Pages advance by 100 until skip passes ContentCount; with 250 items
                            // the reads start at 0, 100 and 200, and skip reaching 300 ends the
                            // loop.
                            int skip = 0;
                            int take = From_Folder.ContentCount;
                            if (take > 0)
                            {

                                bool isBreakNow = false;
                                while (true)
                                {

                                    // The test is "greater than", so when ContentCount is an exact
                                    // multiple of 100 one more page is read at that offset before
                                    // the loop ends.
                                    if (skip > take)
                                        break;

                                    try
                                    {
                                        try
                                        {
                                            // skip moves forward only after a successful read
                                            // here, or in the catch below, so the loop always
                                            // ends.
                                            MessageInfoCollection = From_Folder.GetContents(skip, 100);
                                            skip = skip + 100;
                                        }
                                        catch (Exception exx)
                                        {
                                            // A page that cannot be read is passed over, and the
                                            // next page is read.
                                            skip = skip + 100;
                                            continue;
                                        }

                                        foreach (Aspose.Email.Storage.Pst.MessageInfo minfo in MessageInfoCollection)
                                        {
                                            if (Program.isDemo)
                                            {
                                                temp_incr++;
                                                if (temp_incr > 25)
                                                {
                                                    break;
                                                }

                                            }

                                            try
                                            {
                                                MapiMessage msg = Frompst.ExtractMessage(minfo);
                                                // Each message is added to the destination folder
                                                // found while rebuilding the path above; an error on
                                                // one message is swallowed and the next one is
                                                // tried.
                                                TopFolder.AddMessage(msg);
                                                this.totalMessages++;
                                                ShowFolder("Total messages processed:- " + totalMessages.ToString() + " [" + From_Folder.DisplayName + "]");
                                            }
                                            catch (Exception exxa)
                                            {
                                                string ad = exxa.ToString();
                                            }
                                        }

                                        // The inner break only leaves the foreach, so the demo
                                        // limit is checked again here to stop reading further
                                        // pages.
                                        if (Program.isDemo)
                                        {
                                            if (temp_incr > 25)
                                            {
                                                break;

                                            }

                                        }
                                        if (isBreakNow)
                                            break;
                                    }

                                    catch (Exception exxa)
                                    {
                                        string ad = exxa.ToString();
                                    }
                                }
                            }
                        }
                        catch (Exception exxa)
                        {
                            string ad = exxa.ToString();
                        }
                    }
                }
            }
            catch (Exception exx)
            {
                string ad = exx.ToString();
            }
        }

        /// <summary>
        /// TextInfo.ToTitleCase leaves words that are all capitals unchanged, so the string is
        /// lowered first to force the capitalisation; it follows the current thread's culture.
        /// </summary>
        public string ToTitleCase(string str)
        {
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            TextInfo ti = ci.TextInfo;
            return ti.ToTitleCase(str.ToLower());
        }

        /// <summary>
        /// Releases the components container that owns the tooltips, then lets the base form
        /// release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the form: Pause and Resume share one position and swap visibility, the marquee
        /// bar starts hidden over the block bar, the four action buttons live in the bottom panel,
        /// and Ignore Empty Folders starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PstExport));
            this.pbBlocks = new System.Windows.Forms.ProgressBar();
            this.txtOutput = new System.Windows.Forms.TextBox();
            this.lblBrowse = new System.Windows.Forms.Label();
            this.btnBrowseOutput = new System.Windows.Forms.Button();
            this.btnConvert = new System.Windows.Forms.Button();
            this.txtFolder = new System.Windows.Forms.TextBox();
            this.pbMarquee = new System.Windows.Forms.ProgressBar();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.toolTip2 = new System.Windows.Forms.ToolTip(this.components);
            this.btnPause = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnResume = new System.Windows.Forms.Button();
            this.panel4 = new System.Windows.Forms.Panel();
            this.pnlBottomControls = new System.Windows.Forms.Panel();
            this.chkIgnoreEmpty = new System.Windows.Forms.CheckBox();
            this.pnlBottomControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbBlocks
            // 
            this.pbBlocks.Location = new System.Drawing.Point(15, 221);
            this.pbBlocks.MarqueeAnimationSpeed = 1;
            this.pbBlocks.Maximum = 1;
            this.pbBlocks.Name = "pbBlocks";
            this.pbBlocks.Size = new System.Drawing.Size(838, 11);
            this.pbBlocks.Step = 1;
            this.pbBlocks.TabIndex = 53;
            // 
            // txtOutput
            // 
            this.txtOutput.BackColor = System.Drawing.Color.White;
            this.txtOutput.Location = new System.Drawing.Point(15, 46);
            this.txtOutput.Multiline = true;
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.ReadOnly = true;
            this.txtOutput.Size = new System.Drawing.Size(699, 30);
            this.txtOutput.TabIndex = 50;
            // 
            // lblBrowse
            // 
            this.lblBrowse.AutoSize = true;
            this.lblBrowse.BackColor = System.Drawing.Color.Transparent;
            this.lblBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBrowse.ForeColor = System.Drawing.Color.Black;
            this.lblBrowse.Location = new System.Drawing.Point(19, 21);
            this.lblBrowse.Name = "lblBrowse";
            this.lblBrowse.Size = new System.Drawing.Size(141, 16);
            this.lblBrowse.TabIndex = 49;
            this.lblBrowse.Text = "Select Output Location";
            // 
            // btnBrowseOutput
            // 
            this.btnBrowseOutput.BackColor = System.Drawing.SystemColors.ControlLight;
            this.btnBrowseOutput.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnBrowseOutput.FlatAppearance.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.btnBrowseOutput.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnBrowseOutput.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBrowseOutput.Image = ((System.Drawing.Image)(resources.GetObject("btnBrowseOutput.Image")));
            this.btnBrowseOutput.Location = new System.Drawing.Point(730, 46);
            this.btnBrowseOutput.Name = "btnBrowseOutput";
            this.btnBrowseOutput.Size = new System.Drawing.Size(114, 30);
            this.btnBrowseOutput.TabIndex = 54;
            this.btnBrowseOutput.Text = "  Browse";
            this.btnBrowseOutput.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnBrowseOutput.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnBrowseOutput.UseVisualStyleBackColor = false;
            this.btnBrowseOutput.Click += new System.EventHandler(this.btnBrowseOutput_Click);
            // 
            // btnConvert
            // 
            this.btnConvert.BackColor = System.Drawing.Color.White;
            this.btnConvert.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnConvert.FlatAppearance.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.btnConvert.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnConvert.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnConvert.ForeColor = System.Drawing.Color.MidnightBlue;
            this.btnConvert.Image = ((System.Drawing.Image)(resources.GetObject("btnConvert.Image")));
            this.btnConvert.Location = new System.Drawing.Point(333, 8);
            this.btnConvert.Name = "btnConvert";
            this.btnConvert.Size = new System.Drawing.Size(225, 30);
            this.btnConvert.TabIndex = 55;
            this.btnConvert.Text = "  Convert Now";
            this.btnConvert.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnConvert.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnConvert.UseVisualStyleBackColor = false;
            this.btnConvert.Click += new System.EventHandler(this.btnConvert_Click);
            // 
            // txtFolder
            // 
            this.txtFolder.BackColor = System.Drawing.Color.White;
            this.txtFolder.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtFolder.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtFolder.ForeColor = System.Drawing.Color.Navy;
            this.txtFolder.Location = new System.Drawing.Point(6, 171);
            this.txtFolder.Multiline = true;
            this.txtFolder.Name = "txtFolder";
            this.txtFolder.Size = new System.Drawing.Size(853, 29);
            this.txtFolder.TabIndex = 61;
            this.txtFolder.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // pbMarquee
            // 
            this.pbMarquee.Location = new System.Drawing.Point(15, 223);
            this.pbMarquee.MarqueeAnimationSpeed = 1;
            this.pbMarquee.Maximum = 1;
            this.pbMarquee.Name = "pbMarquee";
            this.pbMarquee.Size = new System.Drawing.Size(838, 11);
            this.pbMarquee.Step = 1;
            this.pbMarquee.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pbMarquee.TabIndex = 62;
            this.pbMarquee.Visible = false;
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.BackColor = System.Drawing.Color.Maroon;
            this.toolTip1.ForeColor = System.Drawing.SystemColors.Info;
            this.toolTip1.InitialDelay = 100;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.OwnerDraw = true;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ShowAlways = true;
            this.toolTip1.StripAmpersands = true;
            this.toolTip1.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTip1.ToolTipTitle = "Import To Archive Mailbox";
            // 
            // toolTip2
            // 
            this.toolTip2.IsBalloon = true;
            this.toolTip2.OwnerDraw = true;
            this.toolTip2.ShowAlways = true;
            this.toolTip2.StripAmpersands = true;
            this.toolTip2.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTip2.ToolTipTitle = "Import To Primary Mailbox";
            // 
            // btnPause
            // 
            this.btnPause.BackColor = System.Drawing.SystemColors.ControlLight;
            this.btnPause.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnPause.FlatAppearance.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.btnPause.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPause.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPause.ForeColor = System.Drawing.Color.MidnightBlue;
            this.btnPause.Image = ((System.Drawing.Image)(resources.GetObject("btnPause.Image")));
            this.btnPause.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPause.Location = new System.Drawing.Point(22, 8);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(115, 30);
            this.btnPause.TabIndex = 96;
            this.btnPause.Text = "Pause";
            this.btnPause.UseVisualStyleBackColor = false;
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            // 
            // btnStop
            // 
            this.btnStop.BackColor = System.Drawing.SystemColors.ControlLight;
            this.btnStop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnStop.FlatAppearance.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.btnStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnStop.ForeColor = System.Drawing.Color.MidnightBlue;
            this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
            this.btnStop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnStop.Location = new System.Drawing.Point(736, 8);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(115, 30);
            this.btnStop.TabIndex = 98;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = false;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnResume
            // 
            this.btnResume.BackColor = System.Drawing.Color.FromArgb(222, 236, 252);
            this.btnResume.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnResume.Image = ((System.Drawing.Image)(resources.GetObject("btnResume.Image")));
            this.btnResume.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnResume.Location = new System.Drawing.Point(22, 8);
            this.btnResume.Name = "btnResume";
            this.btnResume.Size = new System.Drawing.Size(115, 36);
            this.btnResume.TabIndex = 100;
            this.btnResume.Text = "Resume";
            this.btnResume.UseVisualStyleBackColor = false;
            this.btnResume.Visible = false;
            this.btnResume.Click += new System.EventHandler(this.btnResume_Click);
            // 
            // panel4
            // 
            this.panel4.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel4.BackgroundImage")));
            this.panel4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel4.Location = new System.Drawing.Point(-7, -2);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(881, 10);
            this.panel4.TabIndex = 218;
            // 
            // pnlBottomControls
            // 
            this.pnlBottomControls.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlBottomControls.BackgroundImage")));
            this.pnlBottomControls.Controls.Add(this.btnConvert);
            this.pnlBottomControls.Controls.Add(this.btnPause);
            this.pnlBottomControls.Controls.Add(this.btnResume);
            this.pnlBottomControls.Controls.Add(this.btnStop);
            this.pnlBottomControls.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottomControls.Location = new System.Drawing.Point(0, 301);
            this.pnlBottomControls.Name = "pnlBottomControls";
            this.pnlBottomControls.Size = new System.Drawing.Size(870, 45);
            this.pnlBottomControls.TabIndex = 219;
            // 
            // chkIgnoreEmpty
            // 
            this.chkIgnoreEmpty.AutoSize = true;
            this.chkIgnoreEmpty.BackColor = System.Drawing.Color.Transparent;
            this.chkIgnoreEmpty.Checked = true;
            this.chkIgnoreEmpty.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIgnoreEmpty.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold);
            this.chkIgnoreEmpty.ForeColor = System.Drawing.Color.Teal;
            this.chkIgnoreEmpty.Location = new System.Drawing.Point(333, 124);
            this.chkIgnoreEmpty.Name = "chkIgnoreEmpty";
            this.chkIgnoreEmpty.Size = new System.Drawing.Size(168, 17);
            this.chkIgnoreEmpty.TabIndex = 220;
            this.chkIgnoreEmpty.Text = "Ignore Empty Folders";
            this.chkIgnoreEmpty.UseVisualStyleBackColor = false;
            // 
            // PstExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(870, 346);
            this.Controls.Add(this.chkIgnoreEmpty);
            this.Controls.Add(this.pnlBottomControls);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.pbMarquee);
            this.Controls.Add(this.txtFolder);
            this.Controls.Add(this.btnBrowseOutput);
            this.Controls.Add(this.pbBlocks);
            this.Controls.Add(this.txtOutput);
            this.Controls.Add(this.lblBrowse);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PstExport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Export Options";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewExport_FormClosing);
            this.pnlBottomControls.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
