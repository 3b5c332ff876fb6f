/*
 * Exports calendar items from the PST files listed in Program.arrFiles into folders under a chosen
 * output location, one folder per source file and mail folder, as .ics or .msg files. Browse sets
 * the output paths, and Convert starts a worker thread running Save. For each file, Save opens the
 * store and lets CrawlFolders walk its folder tree, and Extract_Calendar writes each item of every
 * selected appointment folder. The worker shares incr, fileIndex, pst, TopFolder1 and logFile with
 * the form, and it sends every screen update through Invoke-based helpers. Pause, Resume and Stop
 * act on the same thread. Contact export routines with the same structure are also here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace PstMailboxConverter
{
    /// <summary>
    /// The form's controls come from InitializeComponent. Export work runs on the thread in TH, and
    /// UI changes from that thread go through ShowMessage, ExportCalendar or ExportCard.
    /// </summary>
    public class ICSExport : Form
    {
        /// <summary>
        /// Holds the two tooltips created in InitializeComponent, so Dispose releases them with the
        /// form.
        /// </summary>
        private IContainer components = null;

        ArrayList arrItems = new ArrayList();

        string ParentFolder = string.Empty;
        /// <summary>
        /// Worker thread running Save. A new one is created on each Convert click. It is null until
        /// the first click, and Pause, Resume, Stop and FormClosing all act on whatever it holds.
        /// </summary>
        Thread TH = null;
        /// <summary>
        /// Accumulates comma-separated contact rows in Extract_Contacts. Save replaces it with a
        /// fresh builder for each source file.
        /// </summary>
        StringBuilder SBContact = null;

        ProgressBar pbBlocks;
        TextBox txtOutput;
        Label lblBrowse;
        Button btnBrowseOutput;
        Button btnConvert;
        /// <summary>
        /// Counts calendar items handled across the life of the form, starting at 1. Save does not
        /// reset it. When Program.isDemo is set and the count passes 25, crawling and extraction
        /// stop, so at most 25 items are handled.
        /// </summary>
        int fileIndex = 1;
        /// <summary>
        /// Folder for the log file. Browse sets it to the same path as the output location.
        /// </summary>
        string OutputLocationLogs = string.Empty;
        /// <summary>
        /// Store currently open in Save. It is a field so that FormClosing and Save's outer catch
        /// can dispose it.
        /// </summary>
        Aspose.Email.Storage.Pst.PersonalStorage pst = null;

        TextBox txtFolder;
        ProgressBar pbMarquee;

        /// <summary>
        /// Log path built at the start of Save. Every catch appends to it. Before Save runs it is
        /// empty, the append throws, and the surrounding empty catch drops that error.
        /// </summary>
        string logFile = string.Empty;
        /// <summary>
        /// Header text that Create_Contacts_CSV_For_Each_File writes ahead of the rows in
        /// SBContact.
        /// </summary>
        StringBuilder SBContactHeader = null;
        /// <summary>
        /// Full path of the current store's root folder. Extract methods remove it from each
        /// folder's path, so output folders are laid out relative to the root.
        /// </summary>
        string TopFolder1 = string.Empty;
        private FolderBrowserDialog folderBrowserDialog1;
        private ToolTip toolTip1;
        private ToolTip toolTip2;
        private Button btnPause;
        private Button btnStop;
        private Button btnResume;
        private Label lblText;
        private Panel panel2;
        private Panel pnlBottomControls;
        private Button button2;
        private Button button1;
        private Panel panel4;
        /// <summary>
        /// Running count of exported items for one run. Output names use incr + 1 as a suffix, and
        /// progress messages show it. It is reset by Convert, by Save and by the completion
        /// message. Because it runs on across folders and files, names stay distinct even when
        /// subjects repeat.
        /// </summary>
        int incr = 0;
        /// <summary>
        /// Root output folder. Browse sets it, and every output path and the folder opened at
        /// completion are built from it.
        /// </summary>
        string OutputLocation = string.Empty;

        public ICSExport()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// pbBlocks and pbMarquee sit almost on top of each other, and the code switches between
        /// them by visibility. btnResume shares btnPause's location and starts hidden, so swapping
        /// their Visible flags makes them trade places. The form's Load and FormClosing events are
        /// wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ICSExport));
            this.pbBlocks = new ProgressBar();
            this.txtOutput = new TextBox();
            this.lblBrowse = new Label();
            this.btnBrowseOutput = new Button();
            this.btnConvert = new Button();
            this.txtFolder = new TextBox();
            this.pbMarquee = new ProgressBar();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.toolTip1 = new ToolTip(this.components);
            this.toolTip2 = new ToolTip(this.components);
            this.btnPause = new Button();
            this.btnStop = new Button();
            this.btnResume = new Button();
            this.lblText = new Label();
            this.panel2 = new Panel();
            this.pnlBottomControls = new Panel();
            this.button2 = new Button();
            this.button1 = new Button();
            this.panel4 = new Panel();
            this.panel2.SuspendLayout();
            this.pnlBottomControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbBlocks
            // 
            this.pbBlocks.Location = new Point(23, 169);
            this.pbBlocks.MarqueeAnimationSpeed = 1;
            this.pbBlocks.Maximum = 1;
            this.pbBlocks.Name = "pbBlocks";
            this.pbBlocks.Size = new Size(838, 11);
            this.pbBlocks.Step = 1;
            this.pbBlocks.TabIndex = 53;
            // 
            // txtOutput
            // 
            this.txtOutput.BackColor = Color.White;
            this.txtOutput.Location = new Point(12, 64);
            this.txtOutput.Multiline = true;
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.ReadOnly = true;
            this.txtOutput.Size = new Size(726, 30);
            this.txtOutput.TabIndex = 50;
            // 
            // lblBrowse
            // 
            this.lblBrowse.AutoSize = true;
            this.lblBrowse.BackColor = Color.Transparent;
            this.lblBrowse.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblBrowse.ForeColor = Color.Black;
            this.lblBrowse.Location = new Point(16, 41);
            this.lblBrowse.Name = "lblBrowse";
            this.lblBrowse.Size = new Size(141, 16);
            this.lblBrowse.TabIndex = 49;
            this.lblBrowse.Text = "Select Output Location";
            // 
            // btnBrowseOutput
            // 
            this.btnBrowseOutput.BackColor = SystemColors.ControlLight;
            this.btnBrowseOutput.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnBrowseOutput.FlatAppearance.BorderColor = SystemColors.ActiveBorder;
            this.btnBrowseOutput.FlatStyle = FlatStyle.Flat;
            this.btnBrowseOutput.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnBrowseOutput.Image = (Image)resources.GetObject("btnBrowseOutput.Image");
            this.btnBrowseOutput.Location = new Point(757, 64);
            this.btnBrowseOutput.Name = "btnBrowseOutput";
            this.btnBrowseOutput.Size = new Size(103, 30);
            this.btnBrowseOutput.TabIndex = 54;
            this.btnBrowseOutput.Text = "  Browse";
            this.btnBrowseOutput.TextAlign = ContentAlignment.MiddleRight;
            this.btnBrowseOutput.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnBrowseOutput.UseVisualStyleBackColor = false;
            this.btnBrowseOutput.Click += new EventHandler(this.btnBrowseOutput_Click);
            // 
            // btnConvert
            // 
            this.btnConvert.BackColor = Color.White;
            this.btnConvert.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnConvert.FlatAppearance.BorderColor = SystemColors.ActiveBorder;
            this.btnConvert.FlatStyle = FlatStyle.Flat;
            this.btnConvert.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.btnConvert.ForeColor = Color.Black;
            this.btnConvert.Image = (Image)resources.GetObject("btnConvert.Image");
            this.btnConvert.Location = new Point(336, 5);
            this.btnConvert.Name = "btnConvert";
            this.btnConvert.Size = new Size(200, 30);
            this.btnConvert.TabIndex = 55;
            this.btnConvert.Text = "     Convert Now";
            this.btnConvert.TextAlign = ContentAlignment.MiddleRight;
            this.btnConvert.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnConvert.UseVisualStyleBackColor = false;
            this.btnConvert.Click += new EventHandler(this.btnConvert_Click);
            // 
            // txtFolder
            // 
            this.txtFolder.BackColor = Color.White;
            this.txtFolder.BorderStyle = BorderStyle.None;
            this.txtFolder.Font = new Font("Segoe UI Semibold", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.txtFolder.ForeColor = Color.Navy;
            this.txtFolder.Location = new Point(7, 119);
            this.txtFolder.Multiline = true;
            this.txtFolder.Name = "txtFolder";
            this.txtFolder.Size = new Size(853, 29);
            this.txtFolder.TabIndex = 61;
            this.txtFolder.TextAlign = HorizontalAlignment.Center;
            // 
            // pbMarquee
            // 
            this.pbMarquee.Location = new Point(22, 171);
            this.pbMarquee.MarqueeAnimationSpeed = 1;
            this.pbMarquee.Maximum = 1;
            this.pbMarquee.Name = "pbMarquee";
            this.pbMarquee.Size = new Size(838, 11);
            this.pbMarquee.Step = 1;
            this.pbMarquee.Style = ProgressBarStyle.Marquee;
            this.pbMarquee.TabIndex = 62;
            this.pbMarquee.Visible = false;
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.BackColor = Color.Maroon;
            this.toolTip1.ForeColor = SystemColors.Info;
            this.toolTip1.InitialDelay = 100;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.OwnerDraw = true;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ShowAlways = true;
            this.toolTip1.StripAmpersands = true;
            this.toolTip1.ToolTipIcon = ToolTipIcon.Info;
            this.toolTip1.ToolTipTitle = "Import To Archive Mailbox";
            // 
            // toolTip2
            // 
            this.toolTip2.IsBalloon = true;
            this.toolTip2.OwnerDraw = true;
            this.toolTip2.ShowAlways = true;
            this.toolTip2.StripAmpersands = true;
            this.toolTip2.ToolTipIcon = ToolTipIcon.Info;
            this.toolTip2.ToolTipTitle = "Import To Primary Mailbox";
            // 
            // btnPause
            // 
            this.btnPause.BackColor = Color.White;
            this.btnPause.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnPause.FlatAppearance.BorderColor = SystemColors.ActiveBorder;
            this.btnPause.FlatStyle = FlatStyle.Flat;
            this.btnPause.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnPause.ForeColor = Color.Black;
            this.btnPause.Image = (Image)resources.GetObject("btnPause.Image");
            this.btnPause.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnPause.Location = new Point(10, 5);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new Size(115, 31);
            this.btnPause.TabIndex = 96;
            this.btnPause.Text = "Pause";
            this.btnPause.UseVisualStyleBackColor = false;
            this.btnPause.Click += new EventHandler(this.btnPause_Click);
            // 
            // btnStop
            // 
            this.btnStop.BackColor = Color.White;
            this.btnStop.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnStop.FlatAppearance.BorderColor = SystemColors.ActiveBorder;
            this.btnStop.FlatStyle = FlatStyle.Flat;
            this.btnStop.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnStop.ForeColor = Color.Black;
            this.btnStop.Image = (Image)resources.GetObject("btnStop.Image");
            this.btnStop.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnStop.Location = new Point(759, 5);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(115, 31);
            this.btnStop.TabIndex = 98;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = false;
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            // 
            // btnResume
            // 
            this.btnResume.BackColor = Color.FromArgb(222, 236, 252);
            this.btnResume.FlatStyle = FlatStyle.Flat;
            this.btnResume.Image = (Image)resources.GetObject("btnResume.Image");
            this.btnResume.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnResume.Location = new Point(10, 5);
            this.btnResume.Name = "btnResume";
            this.btnResume.Size = new Size(115, 36);
            this.btnResume.TabIndex = 100;
            this.btnResume.Text = "Resume";
            this.btnResume.UseVisualStyleBackColor = false;
            this.btnResume.Visible = false;
            this.btnResume.Click += new EventHandler(this.btnResume_Click);
            // 
            // lblText
            // 
            this.lblText.AutoSize = true;
            this.lblText.BackColor = Color.Transparent;
            this.lblText.Font = new Font("Calibri", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblText.ForeColor = Color.Black;
            this.lblText.Location = new Point(21, 17);
            this.lblText.Name = "lblText";
            this.lblText.Size = new Size(807, 18);
            this.lblText.TabIndex = 101;
            this.lblText.Text = "All the calendar items which are in PST/OST file will get converted into ICS File Format and ICS Files will get converted accordingly.\r\n";
            // 
            // panel2
            // 
            this.panel2.BackColor = Color.LemonChiffon;
            this.panel2.BackgroundImageLayout = ImageLayout.Stretch;
            this.panel2.Controls.Add(this.lblText);
            this.panel2.Location = new Point(12, 216);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(859, 53);
            this.panel2.TabIndex = 103;
            this.panel2.Paint += new PaintEventHandler(this.panel2_Paint);
            // 
            // pnlBottomControls
            // 
            this.pnlBottomControls.BackgroundImage = (Image)resources.GetObject("pnlBottomControls.BackgroundImage");
            this.pnlBottomControls.BackgroundImageLayout = ImageLayout.Stretch;
            this.pnlBottomControls.Controls.Add(this.btnPause);
            this.pnlBottomControls.Controls.Add(this.btnResume);
            this.pnlBottomControls.Controls.Add(this.btnStop);
            this.pnlBottomControls.Controls.Add(this.btnConvert);
            this.pnlBottomControls.Location = new Point(-3, 292);
            this.pnlBottomControls.Name = "pnlBottomControls";
            this.pnlBottomControls.Size = new Size(883, 42);
            this.pnlBottomControls.TabIndex = 218;
            // 
            // button2
            // 
            this.button2.BackColor = Color.WhiteSmoke;
            this.button2.Image = (Image)resources.GetObject("button2.Image");
            this.button2.ImageAlign = ContentAlignment.MiddleLeft;
            this.button2.Location = new Point(1118, 356);
            this.button2.Name = "button2";
            this.button2.Size = new Size(90, 31);
            this.button2.TabIndex = 102;
            this.button2.Text = "Close";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.BackColor = Color.WhiteSmoke;
            this.button1.Image = (Image)resources.GetObject("button1.Image");
            this.button1.ImageAlign = ContentAlignment.MiddleLeft;
            this.button1.Location = new Point(1018, 356);
            this.button1.Name = "button1";
            this.button1.Size = new Size(90, 31);
            this.button1.TabIndex = 101;
            this.button1.Text = "Back";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // panel4
            // 
            this.panel4.BackgroundImage = (Image)resources.GetObject("panel4.BackgroundImage");
            this.panel4.BackgroundImageLayout = ImageLayout.Stretch;
            this.panel4.Location = new Point(-9, 1);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(905, 10);
            this.panel4.TabIndex = 219;
            this.panel4.Paint += new PaintEventHandler(this.panel4_Paint);
            // 
            // ICSExport
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.InactiveBorder;
            this.BackgroundImage = (Image)resources.GetObject("$this.BackgroundImage");
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(881, 332);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.pnlBottomControls);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.pbMarquee);
            this.Controls.Add(this.txtFolder);
            this.Controls.Add(this.btnBrowseOutput);
            this.Controls.Add(this.pbBlocks);
            this.Controls.Add(this.txtOutput);
            this.Controls.Add(this.lblBrowse);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ICSExport";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Export Options";
            this.FormClosing += new FormClosingEventHandler(this.NewExport_FormClosing);
            this.Load += new EventHandler(this.EmlExport_Load);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.pnlBottomControls.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Shows the text held in Program.BusinessLicence in a message box.
        /// </summary>
        private void btnAttachments_Click(object sender, EventArgs e)
        {
            MessageBox.Show(Program.BusinessLicence);
        }

        /// <summary>
        /// Shows the text held in Program.Enterprise in a message box.
        /// </summary>
        private void btnEmails_Click(object sender, EventArgs e)
        {
            MessageBox.Show(Program.Enterprise);
        }

        private void btnConvert_Click(object sender, EventArgs e)
        {
            // Text that is blank after trimming counts as no location. Otherwise the path actually
            // used comes from OutputLocation, which only Browse sets.
            if (txtOutput.Text.Trim() == string.Empty)
            {
                MessageBox.Show("Please select output location.");
                return;
            }
            incr = 0;
            // Each click creates a new foreground thread. Because it is foreground, it keeps the
            // process alive until Save returns or the thread is aborted.
            TH = new Thread(new ThreadStart(Save));
            TH.Start();
        }


        #region Export Contacts

        /// <summary>
        /// Matches ExportCard's signature so the method can call itself again on the UI thread.
        /// </summary>
        private delegate void ExportVCard(string VCard, int Count);
        /// <summary>
        /// Shows contact progress. Count -1 switches to the block progress bar, Count -2 reports
        /// completion, and any other value is shown as the number processed.
        /// </summary>
        private void ExportCard(string VCard, int Count)
        {
            try
            {
                // Called from the worker, it re-enters itself on the UI thread through Invoke,
                // which blocks the worker until the UI has run the else branch.
                if (txtFolder.InvokeRequired)
                {
                    ExportVCard deleg = new ExportVCard(this.ExportCard);
                    this.Invoke(deleg, new object[] { VCard, Count });
                }
                else
                {
                    // The two marquee lines leave the marquee hidden and the block bar shown.
                    if (Count == -1)
                    {
                        txtFolder.Text = "Processing... please wait...";
                        pbMarquee.Visible = true;
                        pbMarquee.Visible = false;
                        pbBlocks.Visible = true;
                    }
                    else if (Count == -2)
                    {
                        txtFolder.Text = "All Contacts Exported Successfully";
                        // These lines end with the marquee shown and the block bar hidden.
                        pbMarquee.Visible = false;
                        pbMarquee.Visible = true;
                        pbBlocks.Visible = false;
                    }
                    else
                    {
                        // For example, Count 7 with currentFileName "Inbox" gives
                        // "Processing...Inbox... 7 Messages Processed".
                        txtFolder.Text = "Processing..." + Program.currentFileName + "... " + Count.ToString() + " Messages Processed";
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging is best effort. If logFile is empty or cannot be written, the inner
                // catch drops that failure too, so nothing escapes to the worker.
                try { File.AppendAllText(logFile, ex.ToString()); } catch { }
            }
        }

        /// <summary>
        /// Handles one contact folder. With isCSV false, each contact is saved as its own .vcf or
        /// .msg file in a folder that mirrors the store path. With isCSV true, no folder is made
        /// and each contact becomes one row appended to SBContact.
        /// </summary>
        private void Extract_Contacts(Aspose.Email.Storage.Pst.FolderInfo folderINFO, string fileName, bool isCSV, Aspose.Email.Storage.Pst.PersonalStorage pst)
        {
            try
            {
                // Reads the list of entries in the folder once, before any item is processed.
                Aspose.Email.Storage.Pst.MessageInfoCollection collections = folderINFO.GetContents();
                string Location = string.Empty;
                if (!isCSV)
                {
                    string displayNames = string.Empty;
                    // A failure reading the display name is logged, and the method goes on.
                    try
                    {
                        displayNames = folderINFO.DisplayName;
                    }
                    catch (Exception ex)
                    {
                        try { File.AppendAllText(logFile, ex.ToString()); } catch { }
                    }
                    // Removes every occurrence of the root's path text, leaving the folder's path
                    // relative to the root.
                    string folderName = folderINFO.RetrieveFullPath();
                    if (!string.IsNullOrEmpty(TopFolder1))
                        folderName = folderName.Replace(TopFolder1, string.Empty);
                    // For example, "my.pst" has no invalid characters, and the regex then drops
                    // the dot, giving "mypst".
                    string origName = GetSafeFilename(Path.GetFileName(fileName));

                    Location = OutputLocation + "\\" + origName + "\\" + GetSafeFilenameForFolder(folderName);
                    // Collapses each doubled backslash in the joined path, for example where the
                    // relative folder path itself starts with a backslash.
                    Location = Location.Replace("\\\\", "\\");
                    int contentCount = folderINFO.ContentCount;
                    // A missing folder is created unless the folder holds no items and
                    // Program.ignoreEmpty is set.
                    if (!Directory.Exists(Location))
                    {
                        if (contentCount > 0)
                            Directory.CreateDirectory(Location);
                        else if (!Program.ignoreEmpty)
                            Directory.CreateDirectory(Location);
                    }
                }

                // Each item has its own try, so a failing contact is logged and the loop moves on
                // to the next one.
                foreach (var mInfoItem in collections)
                {
                    try
                    {
                        // Uses an exact string match, so any other message class, including longer
                        // classes that begin with this text, is skipped.
                        if (mInfoItem.MessageClass != "IPM.Contact")
                        {
                            continue;
                        }

                        // The cast throws if the converted item is not a contact. The catch below
                        // logs it and skips the item.
                        Aspose.Email.Mapi.MapiContact mContact = (Aspose.Email.Mapi.MapiContact)pst.ExtractMessage(mInfoItem).ToMapiMessageItem();


                        string VCardName = string.Empty;

                        if (Program.outFileType == Program.outFileTypeEnum.vcf.ToString()) //VCF
                        {
                            // The name is the cleaned display name plus an underscore and incr +
                            // 1, or just the number when there is no name. For example, "Ann Lee"
                            // with incr 4 gives "Ann Lee_5.vcf".
                            if (mContact.NameInfo.DisplayName == null || mContact.NameInfo.DisplayName.Trim() == string.Empty)
                            {
                                VCardName = Location + "\\" + (incr + 1).ToString() + ".vcf";
                            }
                            else
                            {
                                VCardName = Location + "\\" + GetSafeFilename(mContact.NameInfo.DisplayName) + "_" + (incr + 1).ToString() + ".vcf";
                            }
                            mContact.Save(VCardName, Aspose.Email.Mapi.ContactSaveFormat.VCard);
                        }
                        else if (Program.outFileType == Program.outFileTypeEnum.msg.ToString()) //MSG
                        {
                            if (mContact.NameInfo.DisplayName == null || mContact.NameInfo.DisplayName.Trim() == string.Empty)
                            {
                                VCardName = Location + "\\" + (incr + 1).ToString() + ".msg";
                            }
                            else
                            {
                                VCardName = Location + "\\" + GetSafeFilename(mContact.NameInfo.DisplayName) + "_" + (incr + 1).ToString() + ".msg";
                            }
                            mContact.Save(VCardName, Aspose.Email.Mapi.ContactSaveFormat.Msg);
                        }
                        else //CSV
                        {
                            // Builds one CSV row in a fixed column order: name parts, home page,
                            // home address, work address, company details, phones, fax, emails and
                            // notes. Each value is quoted and followed by a comma, and the last
                            // field ends the row with a line break. The column order must match
                            // SBContactHeader.
                            string strString1 = string.Empty;
                            try
                            {
                                // A null property makes Trim throw. The empty catch then leaves
                                // the value empty, and the column is written as "".
                                strString1 = mContact.NameInfo.DisplayName.Trim();
                            }
                            catch
                            {
                            }
                            if (strString1 != null && strString1 != string.Empty)
                            {
                                // The value is cleaned of line breaks and commas. For example, "
                                // Lee, Ann\r\n" becomes "Lee Ann" and is written as "Lee Ann" in
                                // quotes followed by a comma.
                                SBContact.Append("\"" + strString1.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }
                            string strString2 = string.Empty;
                            try
                            {
                                strString2 = mContact.NameInfo.GivenName.Trim();
                            }
                            catch
                            {
                            }
                            if (strString2 != null && strString2 != string.Empty)
                            {
                                SBContact.Append("\"" + strString2.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }
                            string strMiddleName = string.Empty;
                            try
                            {
                                strMiddleName = mContact.NameInfo.MiddleName.Trim();
                            }
                            catch
                            {
                            }
                            if (strMiddleName != null && strMiddleName != string.Empty)
                            {
                                SBContact.Append("\"" + strMiddleName.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }
                            string strNickName = string.Empty;
                            try
                            {
                                strNickName = mContact.NameInfo.Nickname.Trim();
                            }
                            catch
                            {
                            }
                            if (strNickName != null && strNickName != string.Empty)
                            {
                                SBContact.Append("\"" + strNickName.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string strSurname = string.Empty;
                            try
                            {
                                strSurname = mContact.NameInfo.Surname.Trim();
                            }
                            catch
                            {
                            }
                            if (strSurname != null && strSurname != string.Empty)
                            {
                                SBContact.Append("\"" + strSurname.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string BusinessHomePage = string.Empty;
                            try
                            {
                                BusinessHomePage = mContact.PersonalInfo.BusinessHomePage.Trim();
                            }
                            catch
                            {
                            }
                            if (BusinessHomePage != null && BusinessHomePage != string.Empty)
                            {
                                SBContact.Append("\"" + BusinessHomePage.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            // Home address columns. The work address block after them repeats the
                            // same fields in the same order.
                            string strStreet = string.Empty;
                            try
                            {
                                strStreet = mContact.PhysicalAddresses.HomeAddress.Address.Trim();
                            }
                            catch
                            {
                            }
                            if (strStreet != null && strStreet != string.Empty)
                            {
                                SBContact.Append("\"" + strStreet.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }
                            string strCity = string.Empty;
                            try
                            {
                                strCity = mContact.PhysicalAddresses.HomeAddress.City.Trim();
                            }
                            catch
                            {
                            }
                            if (strCity != null && strCity != string.Empty)
                            {
                                SBContact.Append("\"" + strCity.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }
                            string strState = string.Empty;
                            try
                            {
                                strState = mContact.PhysicalAddresses.HomeAddress.StateOrProvince.Trim();
                            }
                            catch
                            {
                            }
                            if (strState != null && strState != string.Empty)
                            {
                                SBContact.Append("\"" + strState.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }
                            string strCountry = string.Empty;
                            try
                            {
                                strCountry = mContact.PhysicalAddresses.HomeAddress.Country.Trim();
                            }
                            catch
                            {
                            }
                            if (strCountry != null && strCountry != string.Empty)
                            {
                                SBContact.Append("\"" + strCountry.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string streetStreet = string.Empty;
                            try
                            {
                                streetStreet = mContact.PhysicalAddresses.HomeAddress.Street.Trim();
                            }
                            catch
                            {
                            }
                            if (streetStreet != null && streetStreet != string.Empty)
                            {
                                SBContact.Append("\"" + streetStreet.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string strPOBox = string.Empty;
                            try
                            {
                                strPOBox = mContact.PhysicalAddresses.HomeAddress.PostOfficeBox.Trim();
                            }
                            catch
                            {
                            }
                            if (strPOBox != null && strPOBox != string.Empty)
                            {
                                SBContact.Append("\"" + strPOBox.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string PostalCode = string.Empty;
                            try
                            {
                                PostalCode = mContact.PhysicalAddresses.HomeAddress.PostalCode.Trim();
                            }
                            catch
                            {
                            }
                            if (PostalCode != null && PostalCode != string.Empty)
                            {
                                SBContact.Append("\"" + PostalCode.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string CountryCode = string.Empty;
                            try
                            {
                                CountryCode = mContact.PhysicalAddresses.HomeAddress.CountryCode.Trim();
                            }
                            catch
                            {
                            }
                            if (CountryCode != null && CountryCode != string.Empty)
                            {
                                SBContact.Append("\"" + CountryCode.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }



                            //BUSINESS ADDRESS CONTACTS

                            string strStreet2 = string.Empty;
                            try
                            {
                                strStreet2 = mContact.PhysicalAddresses.WorkAddress.Address.Trim();
                            }
                            catch
                            {
                            }
                            if (strStreet2 != null && strStreet2 != string.Empty)
                            {
                                SBContact.Append("\"" + strStreet2.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }
                            string strCity2 = string.Empty;
                            try
                            {
                                strCity2 = mContact.PhysicalAddresses.WorkAddress.City.Trim();
                            }
                            catch
                            {
                            }
                            if (strCity2 != null && strCity2 != string.Empty)
                            {
                                SBContact.Append("\"" + strCity2.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }
                            string strState2 = string.Empty;
                            try
                            {
                                strState2 = mContact.PhysicalAddresses.WorkAddress.StateOrProvince.Trim();
                            }
                            catch
                            {
                            }
                            if (strState2 != null && strState2 != string.Empty)
                            {
                                SBContact.Append("\"" + strState2.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }
                            string strCountry2 = string.Empty;
                            try
                            {
                                strCountry2 = mContact.PhysicalAddresses.WorkAddress.Country.Trim();
                            }
                            catch
                            {
                            }
                            if (strCountry2 != null && strCountry2 != string.Empty)
                            {
                                SBContact.Append("\"" + strCountry2.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string streetStreet2 = string.Empty;
                            try
                            {
                                streetStreet2 = mContact.PhysicalAddresses.WorkAddress.Street.Trim();
                            }
                            catch
                            {
                            }
                            if (streetStreet2 != null && streetStreet2 != string.Empty)
                            {
                                SBContact.Append("\"" + streetStreet2.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string strPOBox2 = string.Empty;
                            try
                            {
                                strPOBox2 = mContact.PhysicalAddresses.WorkAddress.PostOfficeBox.Trim();
                            }
                            catch
                            {
                            }
                            if (strPOBox2 != null && strPOBox2 != string.Empty)
                            {
                                SBContact.Append("\"" + strPOBox2.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string PostalCode2 = string.Empty;
                            try
                            {
                                PostalCode2 = mContact.PhysicalAddresses.WorkAddress.PostalCode.Trim();
                            }
                            catch
                            {
                            }
                            if (PostalCode2 != null && PostalCode2 != string.Empty)
                            {
                                SBContact.Append("\"" + PostalCode2.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string CountryCode2 = string.Empty;
                            try
                            {
                                CountryCode2 = mContact.PhysicalAddresses.WorkAddress.CountryCode.Trim();
                            }
                            catch
                            {
                            }
                            if (CountryCode2 != null && CountryCode2 != string.Empty)
                            {
                                SBContact.Append("\"" + CountryCode2.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string CompanyName = string.Empty;
                            try
                            {
                                // These values are not trimmed when read, so a value of only
                                // spaces passes the check. The trimming inside Append then writes
                                // it as an empty quoted field.
                                CompanyName = mContact.ProfessionalInfo.CompanyName;
                            }
                            catch
                            {
                            }
                            if (CompanyName != null && CompanyName != string.Empty)
                            {
                                SBContact.Append("\"" + CompanyName.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string DepartmentName = string.Empty;
                            try
                            {
                                DepartmentName = mContact.ProfessionalInfo.DepartmentName;
                            }
                            catch
                            {
                            }
                            if (DepartmentName != null && DepartmentName != string.Empty)
                            {
                                SBContact.Append("\"" + DepartmentName.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string Title = string.Empty;
                            try
                            {
                                Title = mContact.ProfessionalInfo.Title;
                            }
                            catch
                            {
                            }
                            if (Title != null && Title != string.Empty)
                            {
                                SBContact.Append("\"" + Title.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string BusinessTelephoneNumber = string.Empty;
                            try
                            {
                                BusinessTelephoneNumber = mContact.Telephones.BusinessTelephoneNumber;
                            }
                            catch
                            {
                            }
                            if (BusinessTelephoneNumber != null && BusinessTelephoneNumber != string.Empty)
                            {
                                SBContact.Append("\"" + BusinessTelephoneNumber.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string DefaultTelephoneNumber = string.Empty;
                            try
                            {
                                DefaultTelephoneNumber = mContact.Telephones.DefaultTelephoneNumber;
                            }
                            catch
                            {
                            }
                            if (DefaultTelephoneNumber != null && DefaultTelephoneNumber != string.Empty)
                            {
                                SBContact.Append("\"" + DefaultTelephoneNumber.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string PrimaryTelephoneNumber = string.Empty;
                            try
                            {
                                PrimaryTelephoneNumber = mContact.Telephones.PrimaryTelephoneNumber;
                            }
                            catch
                            {
                            }
                            if (PrimaryTelephoneNumber != null && PrimaryTelephoneNumber != string.Empty)
                            {
                                SBContact.Append("\"" + PrimaryTelephoneNumber.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string mString1 = string.Empty;
                            try
                            {
                                mString1 = mContact.ElectronicAddresses.BusinessFax.FaxNumber;
                            }
                            catch
                            {
                            }
                            if (mString1 != null && mString1 != string.Empty)
                            {
                                SBContact.Append("\"" + mString1.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string DefaultEmailAddress = string.Empty;
                            try
                            {
                                DefaultEmailAddress = mContact.ElectronicAddresses.DefaultEmailAddress.EmailAddress;
                            }
                            catch
                            {
                            }
                            if (DefaultEmailAddress != null && DefaultEmailAddress != string.Empty)
                            {
                                SBContact.Append("\"" + DefaultEmailAddress.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string EmailAddress1 = string.Empty;
                            try
                            {
                                EmailAddress1 = mContact.ElectronicAddresses.Email1.EmailAddress;
                            }
                            catch
                            {
                            }
                            if (EmailAddress1 != null && EmailAddress1 != string.Empty)
                            {
                                SBContact.Append("\"" + EmailAddress1.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string EmailAddress2 = string.Empty;
                            try
                            {
                                EmailAddress2 = mContact.ElectronicAddresses.Email2.EmailAddress;
                            }
                            catch
                            {
                            }
                            if (EmailAddress2 != null && EmailAddress2 != string.Empty)
                            {
                                SBContact.Append("\"" + EmailAddress2.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }

                            string EmailAddress3 = string.Empty;
                            try
                            {
                                EmailAddress3 = mContact.ElectronicAddresses.Email1.EmailAddress;
                            }
                            catch
                            {
                            }
                            if (EmailAddress3 != null && EmailAddress3 != string.Empty)
                            {
                                SBContact.Append("\"" + EmailAddress3.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\",");
                            }
                            else
                            {
                                SBContact.Append("\"\",");
                            }


                            string Notes = string.Empty;
                            try
                            {
                                Notes = mContact.PersonalInfo.Notes;
                            }
                            catch
                            {
                            }
                            // Notes that contain "generator" in any letter case are written as an
                            // empty field. This column has no comma after it and ends the row with
                            // a line break.
                            if (Notes != null && Notes != string.Empty && !Notes.ToLower().Contains("generator"))
                            {
                                SBContact.Append("\"" + Notes.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim() + "\"\r\n");
                            }
                            else
                            {
                                SBContact.Append("\"\"\r\n");
                            }


                        }

                        // Pre-increment: the counter rises once per contact that reached this
                        // point, in every output mode, and progress shows the new total. A contact
                        // whose save threw never gets here.
                        ExportCard(VCardName, ++incr);
                    }
                    catch (Exception ex)
                    {
                        try { File.AppendAllText(logFile, ex.ToString()); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure before the loop, such as reading the folder contents or creating its
                // directory, abandons the whole folder.
                try { File.AppendAllText(logFile, ex.ToString()); } catch { }
            }
        }

        #endregion

        #region Export Calendar

        
        private void Extract_Calendar(Aspose.Email.Storage.Pst.FolderInfo folderINFO, string fileName, Aspose.Email.Storage.Pst.PersonalStorage pst)
        {
            try
            {
                if ((fileIndex > 25) && (Program.isDemo))
                    return;
                Aspose.Email.Storage.Pst.MessageInfoCollection collections = folderINFO.GetContents();
                string displayNames = string.Empty;
                try
                {
                    displayNames = folderINFO.DisplayName;
                }
                catch (Exception ex)
                {
                    try { File.AppendAllText(logFile, ex.ToString()); } catch { }
                }
                string folderName = folderINFO.RetrieveFullPath();
                if (!string.IsNullOrEmpty(TopFolder1))
                    folderName = folderName.Replace(TopFolder1, string.Empty);

                string origName = GetSafeFilename(Path.GetFileName(fileName));

                // Backslashes survive cleaning, so the folder hierarchy of the store is kept as
                // nested folders.
                string fName = GetSafeFilenameForFolder(folderName);

                string Location = OutputLocation + "\\" + origName + "\\" + fName;
                // A doubled backslash after the first character is collapsed, so a network share
                // path keeps its leading "\\".
                Location = Location.Substring(0, 1) + Location.Substring(1).Replace("\\\\", "\\");
                int contentCount = folderINFO.ContentCount;
                // A missing folder is created unless the folder holds no items and
                // Program.ignoreEmpty is set.
                if (!Directory.Exists(Location))
                {
                    if (contentCount > 0)
                        Directory.CreateDirectory(Location);
                    else if (!Program.ignoreEmpty)
                        Directory.CreateDirectory(Location);
                }
                string DisplayName = string.Empty;

                foreach (var mInfoItem in collections)
                {
                    try
                    {
                        if ((fileIndex > 25) && (Program.isDemo))
                            break;

                        // Each item is read from the store twice: once here for its display name
                        // and once more below to convert it.
                        DisplayName = pst.ExtractMessage(mInfoItem).DisplayName;
                        // The cast throws for an item that is not an appointment. The catch logs
                        // it and skips the item, with no change to either counter.
                        Aspose.Email.Mapi.MapiCalendar mCalendar = (Aspose.Email.Mapi.MapiCalendar)pst.ExtractMessage(mInfoItem).ToMapiMessageItem();

                        string strString = string.Empty;
                        // The name prefix is the cleaned subject with an underscore. For example,
                        // subject "Team: Sync" with incr 5 gives "Team_ Sync_6.ics", because the
                        // colon becomes "_". With no subject, the name is just "6.ics".
                        if (!String.IsNullOrEmpty(mCalendar.Subject))
                        {
                            strString = mCalendar.Subject + "_";

                            strString = GetSafeFilename(strString);
                        }
                        if (Program.outFileType == Program.outFileTypeEnum.msg.ToString())
                        {
                            // Only the subject and body are copied into the new message, which is
                            // then saved as a Unicode .msg file.
                            Aspose.Email.MailMessage msgMail = new Aspose.Email.MailMessage();
                            msgMail.Subject = mCalendar.Subject;
                            msgMail.Body = mCalendar.Body;

                            string EMLName = Location + "\\" + strString + (incr + 1).ToString() + ".msg";
                            msgMail.Save(EMLName, Aspose.Email.SaveOptions.DefaultMsgUnicode);
                        }
                        // The two checks are separate. For any other output type, nothing is
                        // written, but both counters below still advance.
                        if (Program.outFileType == Program.outFileTypeEnum.ics.ToString())
                        {
                            string EMLName = Location + "\\" + strString + (incr + 1).ToString() + ".ics";
                            mCalendar.Save(EMLName, Aspose.Email.Calendar.AppointmentSaveFormat.Ics);
                        }
                        // Both counters advance only after a successful save, so an item whose
                        // save throws is not counted.
                        ExportCalendar(++incr);

                        fileIndex++;

                        // fileIndex starts at 1, so in demo mode it reaches 26 after the 25th
                        // item, and the loop stops here.
                        if ((fileIndex > 25) && (Program.isDemo))
                            break;
                    }
                    catch (Exception ex)
                    {
                        // Logs the failing item and continues with the rest of the folder.
                        try { File.AppendAllText(logFile, ex.ToString()); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                try { File.AppendAllText(logFile, ex.ToString()); } catch { }
            }
        }

        private delegate void ExportCalDelegate(int Count);
        /// <summary>
        /// Calendar twin of ExportCard, with the same -1, -2 and count codes, marshalled to the UI
        /// thread the same way.
        /// </summary>
        private void ExportCalendar(int Count)
        {
            try
            {
                if (txtFolder.InvokeRequired)
                {
                    ExportCalDelegate deleg = new ExportCalDelegate(this.ExportCalendar);
                    this.Invoke(deleg, new object[] { Count });
                }
                else
                {
                    if (Count == -1)
                    {
                        txtFolder.Text = "Processing... please wait...";
                        pbMarquee.Visible = true;
                        pbMarquee.Visible = false;
                        pbBlocks.Visible = true;
                    }
                    else if (Count == -2)
                    {
                        txtFolder.Text = "All Calendars Exported Successfully";
                        pbMarquee.Visible = false;
                        pbMarquee.Visible = true;
                        pbBlocks.Visible = false;
                    }
                    else
                    {
                        txtFolder.Text = "Processing..." + Program.currentFileName + "..." + Count.ToString() + " Messages Processed";
                    }
                }
            }
            catch (Exception ex)
            {
                try { File.AppendAllText(logFile, ex.ToString()); } catch { }
            }
        }


        #endregion



        //// Recursive function that crawls the PST folder stucture
        private void CrawlFolders(bool isFirst, Aspose.Email.Storage.Pst.FolderInfoCollection collection, List<NodeClass> results, string fileName, Aspose.Email.Storage.Pst.PersonalStorage Frompst, string exportType, Aspose.Email.Storage.Pst.PersonalStorage toPst)
        {
            // Only the top-level call passes true. The store's root folder is then checked for the
            // appointment class and exported directly, without being looked up in the selection
            // list.
            if (isFirst)
            {
                try
                {
                    Aspose.Email.Storage.Pst.FolderInfo folder = Frompst.RootFolder;
                    if (exportType == "calendars")
                    {
                        if (folder.ContainerClass == "IPF.Appointment") Extract_Calendar(folder, fileName, Frompst);
                    }
                }
                catch (Exception ex)
                {
                    try { File.AppendAllText(logFile, ex.ToString()); } catch { }
                }
            }

            try
            {
                foreach (var folder in collection)
                {
                    // Stops walking sibling folders once the demo cap is reached. The same check
                    // after recursion stops a parent level when a child level used up the cap.
                    if ((fileIndex > 25) && (Program.isDemo))
                        break;

                    // A folder is exported only if its full path exactly equals the NodeFullPath
                    // of a selected node for this file. The comparison is case-sensitive.
                    NodeClass mClass = results.Find(x => x.NodeFullPath.Equals(folder.RetrieveFullPath()));
                    if (mClass != null)
                    {
                        // Skips a selected folder only when Program.ignoreEmpty is set and the
                        // folder has no items.
                        if ((Program.ignoreEmpty && folder.ContentCount > 0) || !Program.ignoreEmpty)
                        {
                            if (exportType == "calendars")
                            {
                                if (folder.ContainerClass == "IPF.Appointment") Extract_Calendar(folder, fileName, Frompst);
                            }
                        }
                    }
                    // Recursion happens whether or not the folder was selected, so a selected
                    // folder below an unselected parent is still reached. Folders are visited
                    // depth first, parent before children.
                    Aspose.Email.Storage.Pst.FolderInfoCollection mChild = folder.GetSubFolders();
                    if (mChild.Count > 0)
                    {
                        CrawlFolders(false, mChild, results, fileName, Frompst, exportType, toPst);
                    }

                    if ((fileIndex > 25) && (Program.isDemo))
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception outside Extract_Calendar, such as from GetSubFolders, ends this
                // level's loop and skips the remaining sibling folders.
                try { File.AppendAllText(logFile, ex.ToString()); } catch { }
            }
        }

        //// Recursive function that crawls the PST folder stucture
        private void CrawlFolders(Aspose.Email.Storage.Pst.FolderInfoCollection collection, List<NodeClass> results, string fileName, Aspose.Email.Storage.Pst.PersonalStorage Frompst, string exportType, Aspose.Email.Storage.Pst.PersonalStorage toPst)
        {
            // Contact counterpart of the walk above. It has no root-folder step and no demo cap,
            // and for each selected contact folder it picks CSV or per-file output from
            // Program.outFileType.
            try
            {
                foreach (var folder in collection)
                {
                    NodeClass mClass = results.Find(x => x.NodeFullPath.Equals(folder.RetrieveFullPath()));
                    if (mClass != null)
                    {
                        if ((Program.ignoreEmpty && folder.ContentCount > 0) || !Program.ignoreEmpty)
                        {
                            if (exportType == "contacts")
                            {
                                if (folder.ContainerClass == "IPF.Contact")
                                {
                                    if (Program.outFileType == Program.outFileTypeEnum.csv.ToString())
                                        Extract_Contacts(folder, fileName, true, Frompst);
                                    else
                                        Extract_Contacts(folder, fileName, false, Frompst);
                                }
                            }
                        }
                    }

                    Aspose.Email.Storage.Pst.FolderInfoCollection mChild = folder.GetSubFolders();
                    if (mChild.Count > 0)
                    {
                        // Recursion happens even when the current folder is not selected, matching
                        // the calendar walk.
                        CrawlFolders(mChild, results, fileName, Frompst, exportType, toPst);
                    }
                }
            }
            catch (Exception ex)
            {
                try { File.AppendAllText(logFile, ex.ToString()); } catch { }
            }

        }

        /// <summary>
        /// btnConvert is disabled here directly because it sits inside pnlBottomControls. That
        /// panel is skipped together with its children, so Stop, Pause and Resume stay usable
        /// during a run.
        /// </summary>
        private void DisableAllControls(Control control)
        {
            btnConvert.Enabled = false;

            foreach (Control cont in control.Controls)
            {
                if (cont.Name == "btnStop" || cont.Name == "btnPause" || cont.Name == "btnResume" || cont.Name == "pnlBottomControls")
                { }
                else
                {
                    cont.Enabled = false;
                    DisableAllControls(cont);
                }
            }
        }

        /// <summary>
        /// Re-enables every control at every depth, including those inside the bottom panel.
        /// </summary>
        private void EnableAllControls(Control control)
        {
            foreach (Control cont in control.Controls)
            {
                cont.Enabled = true;
                EnableAllControls(cont);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It sets up the log, disables the form, then opens, crawls and
        /// closes each source file in turn. Its finally block reports completion and re-enables the
        /// form.
        /// </summary>
        private void Save()
        {
            try
            {
                incr = 0;
                // For example, an output folder of C:\Out gives C:\Out\LogFile plus three GUID
                // characters plus ".txt". The first write creates the file.
                logFile = OutputLocationLogs + "\\LogFile" + Guid.NewGuid().ToString().Substring(0, 3) + ".txt";
                // Collapses doubled backslashes everywhere except at the first character, so a
                // network path keeps its leading pair.
                logFile = logFile.Substring(0, 1) + logFile.Substring(1).Replace("\\\\", "\\");
                try { File.AppendAllText(logFile, "Start Logs"); }
                catch { }

                ShowMessage(0, string.Empty);
                // The counter value here does not matter: ShowMessage checks the "disabled" and
                // "enabled" words before it looks at the counter.
                ShowMessage(-233, "disabled");
                Aspose.Email.Storage.Pst.PersonalStorage toPst = null;
                foreach (string myFileName in Program.arrFiles)
                {
                    Program.cFileName = myFileName;
                    // Matches selected folders to this file by name, ignoring case. A file with no
                    // selected folders is skipped without being opened.
                    List<NodeClass> selFolders = Program.arrSelectedFolders.FindAll(x => x.FileName.ToLower() == myFileName.ToLower());
                    if (selFolders.Count == 0) continue;

                    Program.currentFileName = Path.GetFileNameWithoutExtension(myFileName);
                    // Shortens long names for the progress text. For example, a 25-character name
                    // becomes its first 19 characters plus ".", 20 characters in all.
                    if (Program.currentFileName.Length > 20) Program.currentFileName = Program.currentFileName.Substring(0, 19) + ".";

                    try
                    {
                        pst = Aspose.Email.Storage.Pst.PersonalStorage.FromFile(myFileName);
                    }
                    catch (Exception ex)
                    {
                        // An open failure is logged, and the run goes on with the next file.
                        try { File.AppendAllText(logFile, ex.ToString()); } catch { }
                        continue;
                    }

                    // Must be set before crawling, because both extract methods remove this text
                    // from each folder path.
                    TopFolder1 = pst.RootFolder.RetrieveFullPath();

                    // The crawl runs only for the msg and ics output types. For other types, each
                    // file is opened and then closed with nothing written.
                    if (Program.outFileType == Program.outFileTypeEnum.msg.ToString() || Program.outFileType == Program.outFileTypeEnum.ics.ToString())
                    {
                        try
                        {
                            string exportType = "calendars";
                            // A fresh contact buffer is started for each source file.
                            SBContact = new StringBuilder();
                            SBContact.Clear();
                            Program.PSTRootFolder = pst.RootFolder.DisplayName;
                            // Starts from the root's subfolders, with isFirst set so that the root
                            // folder itself is also checked.
                            CrawlFolders(true, pst.RootFolder.GetSubFolders(), selFolders, myFileName, pst, exportType, toPst);
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        // Each store is disposed before the next file is opened, because the pst
                        // field is reused for it.
                        pst.Dispose();
                    }
                    catch
                    {
                    }
                    try
                    {
                        if (toPst != null)
                        {
                            toPst.Dispose();
                        }
                    }
                    catch
                    { }
                }
            }
            catch (Exception ex)
            {
                // Logs the failure and disposes the current store. If pst is still null, Dispose
                // throws, and the empty catch takes it.
                try
                {
                    File.AppendAllText(logFile, ex.ToString());
                    pst.Dispose();
                }
                catch { }
            }
            finally
            {
                // Runs after both success and failure. The completion message opens the output
                // folder and resets incr, and then the form's controls are enabled again.
                ShowMessage(-2, string.Empty);
                ShowMessage(-233, "enabled");

                try
                {
                    File.AppendAllText(logFile, Environment.NewLine + "End... Logging...");
                }
                catch { }

            }
        }

        /// <summary>
        /// Writes the collected contact rows, preceded by SBContactHeader, to a file named Contacts
        /// plus two GUID characters and ".csv" in the source file's output folder. It does nothing
        /// when no rows were collected.
        /// </summary>
        private void Create_Contacts_CSV_For_Each_File(string myFileName)
        {
            try
            {
                if (SBContact.Length > 0)
                {
                    string origName = GetSafeFilename(Path.GetFileName(myFileName));

                    string OutputParentLocation = OutputLocation + "\\" + origName;
                    OutputParentLocation = OutputParentLocation.Replace("\\\\", "\\");

                    if (!Directory.Exists(OutputParentLocation))
                        Directory.CreateDirectory(OutputParentLocation);


                    string myContact = SBContactHeader.ToString() + SBContact.ToString();
                    // Drops one trailing comma if the combined text ends with one.
                    if (myContact.EndsWith(",")) myContact = myContact.Substring(0, myContact.Length - 1);
                    File.WriteAllText(OutputParentLocation + "\\Contacts" + Guid.NewGuid().ToString().Substring(0, 2) + ".csv", myContact);
                }
            }
            catch (Exception ex)
            {
                try { File.AppendAllText(logFile, ex.ToString()); } catch { }
            }
        }

        /// <summary>
        /// Builds a character class from every invalid file-name character, escaped, and returns
        /// false if any of them appears. An empty string returns true.
        /// </summary>
        public static bool IsValidFilename(string testName)
        {
            Regex containsABadCharacter = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]");

            return !containsABadCharacter.IsMatch(testName);
        }

        public string GetSafeFilename(string filename)
        {

            // First, every invalid file-name character becomes an underscore. For example, "Q1:
            // Plan.v2" becomes "Q1_ Plan.v2", and the regex below then drops the dot to give "Q1_
            // Planv2". Text made only of removed characters comes back empty.
            string strString = string.Join("_", filename.Split(System.IO.Path.GetInvalidFileNameChars()));

            // Remove anything that is not a letter, number, hyphen, underscore or space
            strString = Regex.Replace(strString, "[^0-9a-zA-Z-_ ]+", string.Empty);
            return strString;
        }

        /// <summary>
        /// No underscore step here: disallowed characters are simply dropped and backslashes are
        /// kept. For example, "\Inbox\Q&amp;A" becomes "\Inbox\QA".
        /// </summary>
        public string GetSafeFilenameForFolder(string filename)
        {
            
            // Remove anything that is not a letter, number, hyphen, underscore, backslash or space
            string strString = Regex.Replace(filename, "[^0-9a-zA-Z-_\\\\ ]+", string.Empty);
            return strString;
        }

        private delegate void _ShowMessage(int counter, string DFolder);
        /// <summary>
        /// Single UI-thread entry point for Save. "disabled" and "enabled" in DFolder toggle the
        /// controls, and otherwise the counter picks a message: 0 means loading, 1 means one
        /// message, -2 means completion, and anything else shows a count.
        /// </summary>
        private void ShowMessage(int counter, string DFolder)
        {
            try
            {
                if (txtFolder.InvokeRequired)
                {
                    _ShowMessage deleg = new _ShowMessage(this.ShowMessage);
                    this.Invoke(deleg, new object[] { counter, DFolder });
                }
                else
                {
                    if (DFolder == "disabled")
                    {
                        DisableAllControls(this);
                        return;
                    }
                    if (DFolder == "enabled")
                    {
                        EnableAllControls(this);
                        return;
                    }
                    if (counter == 0)
                    {
                        txtFolder.Text = "Loading...please wait...";
                        pbMarquee.Visible = true;
                        pbBlocks.Visible = false;
                        btnConvert.Enabled = false;
                        // Moves focus onto Pause, which stays enabled while the rest of the form
                        // is disabled.
                        btnPause.Focus();
                    }
                    else if (counter == 1)
                    {
                        txtFolder.Text = "Processing..." + Program.currentFileName + "...1 message processed";
                    }
                    else if (counter == -2)
                    {
                        txtFolder.Text = "All messages processed";
                        pbMarquee.Visible = false;
                        pbBlocks.Visible = true;
                        btnConvert.Enabled = true;
                        // Opening a folder path this way shows it in the shell's file browser.
                        Process.Start(OutputLocation);
                        if (Program.isDemo)
                            MessageBox.Show(Program.MESS);
                        incr = 0;
                    }
                    else
                    {
                        string message = counter.ToString() + " messages processed";
                        if (DFolder != string.Empty) message = message + "(" + DFolder + ")";
                        txtFolder.Text = "Processing..." + Program.currentFileName + "..." + message;
                    }
                }
            }
            catch (Exception ex)
            {
                try { File.AppendAllText(logFile, ex.ToString()); } catch { }
            }
        }

        private delegate void _ShowFolder(string Mess);
        private void ShowFolder(string Mess)
        {
            try
            {
                if (txtFolder.InvokeRequired)
                {
                    _ShowFolder deleg = new _ShowFolder(this.ShowFolder);
                    this.Invoke(deleg, new object[] { Mess });
                }
                else
                {
                    // Puts the file name in braces, unlike the other progress texts.
                    txtFolder.Text = "Processing...{" + Program.currentFileName + "}..." + Mess;
                }
            }
            catch (Exception ex)
            {
                try { File.AppendAllText(logFile, ex.ToString()); } catch { }
            }
        }

        private void chkFilter_Click(object sender, EventArgs e)
        {
            MessageBox.Show(Program.BusinessLicence);
        }

        private void lnkCheckQuery_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Shows a CheckQuery window modally. Control returns here when it is closed.
            CheckQuery mCheckQ = new CheckQuery();
            mCheckQ.ShowDialog();
        }

        private void btnBrowseOutput_Click(object sender, EventArgs e)
        {
            // The dialog result is not checked. The text box and both paths take SelectedPath as
            // it stands once the dialog closes, and logs go to the same folder as the output.
            folderBrowserDialog1.ShowDialog();
            txtOutput.Text = folderBrowserDialog1.SelectedPath;
            OutputLocationLogs = folderBrowserDialog1.SelectedPath;
            OutputLocation = folderBrowserDialog1.SelectedPath;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            toolTip1.ShowAlways = true;
        }

        private void NewExport_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Releases the file handle when the form closes. A running or paused worker is
                // stopped first, so it no longer reads the file when it is released.
                if (TH != null && TH.IsAlive)
                {
                    // Aborting a suspended thread throws ThreadStateException in .NET Framework,
                    // so a paused worker is resumed before it is aborted.
                    if ((TH.ThreadState & System.Threading.ThreadState.Suspended) != 0)
                        TH.Resume();
                    TH.Abort();
                }
                if (pst != null)
                    pst.Dispose();
            }
            catch
            { }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult dResult = DialogResult.None;
                // The second button, No, is the default, so pressing Enter cancels the stop.
                dResult = MessageBox.Show("Are you sure that you want to stop the running process and close the export form?", "Stop Process", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

                if (dResult == DialogResult.No)
                    return;

                try
                {
                    // If no run has started, TH is null and the catch takes the error. If the
                    // worker is paused, Abort throws here, and FormClosing, raised by the Close
                    // call, resumes and aborts it instead.
                    TH.Abort();
                }
                catch
                { }
                Close();
            }
            catch
            { }
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            try
            {
                // Suspend halts the worker wherever it is. The Pause button hides itself, and
                // Resume shows in its place.
                TH.Suspend();
                // While paused, the still block bar replaces the moving marquee. If TH is null
                // because no run has started, Suspend throws, and the catch leaves the buttons as
                // they were.
                pbMarquee.Visible = false;
                pbBlocks.Visible = true;
                btnPause.Visible = false;
                btnResume.Visible = true;
            }
            catch
            { }
        }

        private void btnResume_Click(object sender, EventArgs e)
        {
            try
            {
                // Resume lets the suspended worker go on. The Resume button hides itself, and Pause
                // shows again.
                TH.Resume();
                // Puts the marquee back while the worker runs again.
                pbMarquee.Visible = true;
                pbBlocks.Visible = false;
                btnResume.Visible = false;
                btnPause.Visible = true;
            }
            catch
            { }
        }

        /// <summary>
        /// Replaces the description for the vcf and msg output types. Any other type keeps the text
        /// set in InitializeComponent.
        /// </summary>
        private void EmlExport_Load(object sender, EventArgs e)
        {
            if (Program.outFileType == Program.outFileTypeEnum.vcf.ToString())
            {
                lblText.Text = "All the calendar items which are in PST file will get converted into ICS File Format.";
                lblText.Text = lblText.Text + Environment.NewLine + "and ICS Files will get converted accordingly.";
            }
            else if (Program.outFileType == Program.outFileTypeEnum.msg.ToString())
            {
                lblText.Text = "All the calendar items which are in PST file will get converted into MSG File Format.";
                lblText.Text = lblText.Text + Environment.NewLine + "and MSG files will get converted accordingly.";
            }
        }

        /// <summary>
        /// Wired to the panel's Paint event but adds no drawing, so the panel paints as usual.
        /// </summary>
        private void panel2_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Close raises FormClosing, which stops any running worker and releases the open store.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Back also just closes the form, and the same FormClosing cleanup runs.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void panel4_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
