/*
 * Exports the contacts of the mailbox (PST) files listed in Program's static fields as separate
 * vCard files, one combined vCard file, MSG files or a CSV table. btnConvert_Click copies the
 * form's choices into Program and starts Save on a worker thread. Save opens each mailbox in turn,
 * CrawlFolders walks its folder tree depth-first, and Extract_Contacts writes each contact in the
 * chosen format. Progress and control state reach the UI only through ShowMessage and ExportCard,
 * which marshal with Invoke. Pause, Resume, Stop and form closing all act on that one worker
 * thread.
 */
using Aspose.Email.Storage.Pst;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Aspose.Email.Mapi;
using System.Text.RegularExpressions;
using System.Threading;

namespace PstMailboxConverter
{
	/// <summary>
	/// A fixed-size dialog that drives one export run at a time. Its instance fields below hold the
	/// run's state and are written mostly by the worker thread. While a run is active,
	/// DisableAllControls keeps the browse and convert controls off, so the user cannot change the
	/// fields they write underneath the worker.
	/// </summary>
	public class VCardExport : System.Windows.Forms.Form
	{
		
		/// <summary>
		/// The block bar shows when the form is idle or paused, and pbMarquee, the animated bar,
		/// shows while the worker runs. ShowMessage, ExportCard and the pause and resume handlers
		/// swap the two.
		/// </summary>
		System.Windows.Forms.ProgressBar pbBlocks;
        /// <summary>
        /// Read-only, so the browse dialog is its only source. btnConvert_Click refuses to start
        /// while it is blank.
        /// </summary>
        System.Windows.Forms.TextBox txtOutput;
        System.Windows.Forms.Label lblBrowse;
        System.Windows.Forms.Button btnBrowseOutput;
        System.Windows.Forms.Button btnConvert;
        /// <summary>
        /// The single status line. Every progress message from ShowMessage, ExportCard and
        /// ShowFolder replaces its text.
        /// </summary>
        System.Windows.Forms.TextBox txtFolder;
        System.Windows.Forms.ProgressBar pbMarquee;
        System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        System.Windows.Forms.ToolTip toolTip1;
        System.Windows.Forms.ToolTip toolTip2;
        /// <summary>
        /// Pause and Resume sit at the same position in the bottom panel. Only one of them is
        /// visible at a time.
        /// </summary>
        System.Windows.Forms.Button btnPause;
        System.Windows.Forms.Button btnStop;
        System.Windows.Forms.Button btnResume;
        System.Windows.Forms.Label lblText;
        System.Windows.Forms.Panel panel4;
        System.Windows.Forms.Panel pnlBottomControls;
        /// <summary>
        /// The version buttons sit in pnlVCF, while the single and multiple buttons sit in grpVCF.
        /// Being in different containers, they form two independent radio groups.
        /// </summary>
        System.Windows.Forms.RadioButton rdVersion3;
        System.Windows.Forms.RadioButton rdVersion2;
        System.Windows.Forms.GroupBox grpVCF;
        System.Windows.Forms.Label label2;
        System.Windows.Forms.RadioButton rdMultiple;
        System.Windows.Forms.RadioButton rdSingle;
        System.Windows.Forms.Panel pnlVCF;
        System.Windows.Forms.RadioButton rdVersion4;

        /// <summary>
        /// Owns the two tooltips, so disposing it in Dispose releases them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Signature of ExportCard, so that a call from the worker can be re-posted to the UI
		/// thread through Invoke.
		/// </summary>
		delegate void ExportVCard(string VCard, int Count);

        ArrayList arrItems = new ArrayList();
		string ParentFolder = string.Empty;
        /// <summary>
        /// The worker thread running Save. It stays null until the first Convert click and is
        /// replaced on each click. Pause, Resume, Stop and FormClosing all act on it.
        /// </summary>
        Thread TH = null;
        /// <summary>
        /// Holds the CSV rows of the current mailbox file. Save replaces it for each file, and it
        /// stays null until a run reaches its first file.
        /// </summary>
        StringBuilder SBContact = null;
        /// <summary>
        /// The full version line written in place of any line that starts with "version". Only the
        /// 3.0 and 4.0 choices set it.
        /// </summary>
        string VCF_VERSION = string.Empty;
        /// <summary>
        /// Counts the vCards reported to ExportCard. It is only ever incremented, so it counts
        /// every card since the form was created.
        /// </summary>
        int incrx = 0;
        /// <summary>
        /// Path.GetTempPath returns a path ending in a directory separator, so appending
        /// "tempfiles" directly gives a subfolder of the temp folder.
        /// </summary>
        string SpecialFolder = System.IO.Path.GetTempPath();
        /// <summary>
        /// Collects the full text of every card of the current mailbox file in single-file mode.
        /// Save clears it before each file.
        /// </summary>
        StringBuilder sbSingleVCard = new StringBuilder();
        /// <summary>
        /// Three characters of a new GUID, picked once for each mailbox file, so that each file
        /// gets its own combined vCard name.
        /// </summary>
        string singleVCFName = string.Empty;
        /// <summary>
        /// Demo limit counter. It goes up once for each folder entered and once for each contact
        /// exported, and every check stops work once it passes 25. Nothing in this form resets it.
        /// </summary>
        int incrDemo = 0;
        /// <summary>
        /// Folder that receives the log file. The browse handler sets it to the same path as
        /// OutputLocation.
        /// </summary>
        string OutputLocationLogs = string.Empty;
        /// <summary>
        /// The mailbox the worker currently has open. It is kept as a field so FormClosing can
        /// release it if the window closes mid-run.
        /// </summary>
        PersonalStorage pst = null;
        /// <summary>
        /// Path of the current run's log file, set at the start of Save. Every catch in the class
        /// appends to it inside its own try, so a failure to log is ignored.
        /// </summary>
        string logFile = string.Empty;
        /// <summary>
        /// The single CSV header row: 34 quoted column names, in the same order in which
        /// Extract_Contacts appends each contact's values.
        /// </summary>
        StringBuilder SBContactHeader = null;
        /// <summary>
        /// Full path of the open mailbox's root folder. It is removed from each folder path so that
        /// output folders start below the root.
        /// </summary>
        string TopFolder1 = string.Empty;
        /// <summary>
        /// Number of contacts processed in the current run, across all mailbox files. It numbers
        /// output file names and progress text, and it is reset by btnConvert_Click, by Save and by
        /// the completion message.
        /// </summary>
        int incr = 0;
        /// <summary>
        /// The chosen output folder. It is the root for the per-mailbox folders, the combined vCard
        /// files, the PST outputs and the CSVs, and it is opened in the shell when a run ends.
        /// </summary>
        string OutputLocation = string.Empty;

        public VCardExport()
		{	
			InitializeComponent();
		}

        /// <summary>
        /// Disposes the designer container, and with it the tooltips it owns, before the base form
        /// is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the designer layout and wires the events: the Convert, Browse, Pause, Stop and
        /// Resume buttons, FormClosing and Load. Resume starts hidden under Pause, 3.0 and multiple
        /// files start checked, and the marquee bar starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VCardExport));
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
            this.lblText = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.pnlBottomControls = new System.Windows.Forms.Panel();
            this.rdVersion3 = new System.Windows.Forms.RadioButton();
            this.rdVersion2 = new System.Windows.Forms.RadioButton();
            this.grpVCF = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.rdMultiple = new System.Windows.Forms.RadioButton();
            this.rdSingle = new System.Windows.Forms.RadioButton();
            this.pnlVCF = new System.Windows.Forms.Panel();
            this.rdVersion4 = new System.Windows.Forms.RadioButton();
            this.pnlBottomControls.SuspendLayout();
            this.grpVCF.SuspendLayout();
            this.pnlVCF.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbBlocks
            // 
            this.pbBlocks.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pbBlocks.Location = new System.Drawing.Point(0, 340);
            this.pbBlocks.MarqueeAnimationSpeed = 1;
            this.pbBlocks.Maximum = 1;
            this.pbBlocks.Name = "pbBlocks";
            this.pbBlocks.Size = new System.Drawing.Size(883, 11);
            this.pbBlocks.Step = 1;
            this.pbBlocks.TabIndex = 53;
            // 
            // txtOutput
            // 
            this.txtOutput.BackColor = System.Drawing.Color.White;
            this.txtOutput.Location = new System.Drawing.Point(8, 56);
            this.txtOutput.Multiline = true;
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.ReadOnly = true;
            this.txtOutput.Size = new System.Drawing.Size(726, 30);
            this.txtOutput.TabIndex = 50;
            // 
            // lblBrowse
            // 
            this.lblBrowse.AutoSize = true;
            this.lblBrowse.BackColor = System.Drawing.Color.Transparent;
            this.lblBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBrowse.ForeColor = System.Drawing.Color.Black;
            this.lblBrowse.Location = new System.Drawing.Point(12, 31);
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
            this.btnBrowseOutput.ForeColor = System.Drawing.Color.Black;
            this.btnBrowseOutput.Image = ((System.Drawing.Image)(resources.GetObject("btnBrowseOutput.Image")));
            this.btnBrowseOutput.Location = new System.Drawing.Point(753, 56);
            this.btnBrowseOutput.Name = "btnBrowseOutput";
            this.btnBrowseOutput.Size = new System.Drawing.Size(114, 32);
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
            this.btnConvert.ForeColor = System.Drawing.Color.Black;
            this.btnConvert.Image = ((System.Drawing.Image)(resources.GetObject("btnConvert.Image")));
            this.btnConvert.Location = new System.Drawing.Point(335, 7);
            this.btnConvert.Name = "btnConvert";
            this.btnConvert.Size = new System.Drawing.Size(197, 32);
            this.btnConvert.TabIndex = 55;
            this.btnConvert.Text = "Convert Now";
            this.btnConvert.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnConvert.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnConvert.UseVisualStyleBackColor = false;
            this.btnConvert.Click += new System.EventHandler(this.btnConvert_Click);
            // 
            // txtFolder
            // 
            this.txtFolder.BackColor = System.Drawing.Color.White;
            this.txtFolder.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtFolder.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txtFolder.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtFolder.ForeColor = System.Drawing.Color.Navy;
            this.txtFolder.Location = new System.Drawing.Point(0, 311);
            this.txtFolder.Multiline = true;
            this.txtFolder.Name = "txtFolder";
            this.txtFolder.Size = new System.Drawing.Size(883, 29);
            this.txtFolder.TabIndex = 61;
            this.txtFolder.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // pbMarquee
            // 
            this.pbMarquee.Location = new System.Drawing.Point(8, 312);
            this.pbMarquee.MarqueeAnimationSpeed = 1;
            this.pbMarquee.Maximum = 1;
            this.pbMarquee.Name = "pbMarquee";
            this.pbMarquee.Size = new System.Drawing.Size(873, 11);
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
            this.btnPause.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPause.ForeColor = System.Drawing.Color.Black;
            this.btnPause.Image = ((System.Drawing.Image)(resources.GetObject("btnPause.Image")));
            this.btnPause.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPause.Location = new System.Drawing.Point(43, 7);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(115, 32);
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
            this.btnStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnStop.ForeColor = System.Drawing.Color.Black;
            this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
            this.btnStop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnStop.Location = new System.Drawing.Point(748, 7);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(115, 32);
            this.btnStop.TabIndex = 98;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = false;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnResume
            // 
            this.btnResume.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(236)))), ((int)(((byte)(252)))));
            this.btnResume.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnResume.Image = ((System.Drawing.Image)(resources.GetObject("btnResume.Image")));
            this.btnResume.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnResume.Location = new System.Drawing.Point(43, 7);
            this.btnResume.Name = "btnResume";
            this.btnResume.Size = new System.Drawing.Size(115, 36);
            this.btnResume.TabIndex = 100;
            this.btnResume.Text = "Resume";
            this.btnResume.UseVisualStyleBackColor = false;
            this.btnResume.Visible = false;
            this.btnResume.Click += new System.EventHandler(this.btnResume_Click);
            // 
            // lblText
            // 
            this.lblText.AutoSize = true;
            this.lblText.BackColor = System.Drawing.Color.Transparent;
            this.lblText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblText.ForeColor = System.Drawing.Color.Black;
            this.lblText.Location = new System.Drawing.Point(28, 89);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(704, 16);
            this.lblText.TabIndex = 101;
            this.lblText.Text = "All the contacts which are in PST file will get converted into VCF File Format  and VCards will get converted accordingly";
            // 
            // panel4
            // 
            this.panel4.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel4.BackgroundImage")));
            this.panel4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel4.Location = new System.Drawing.Point(-5, -1);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(958, 10);
            this.panel4.TabIndex = 218;
            // 
            // pnlBottomControls
            // 
            this.pnlBottomControls.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlBottomControls.BackgroundImage")));
            this.pnlBottomControls.Controls.Add(this.btnConvert);
            this.pnlBottomControls.Controls.Add(this.btnStop);
            this.pnlBottomControls.Controls.Add(this.btnPause);
            this.pnlBottomControls.Controls.Add(this.btnResume);
            this.pnlBottomControls.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottomControls.Location = new System.Drawing.Point(0, 351);
            this.pnlBottomControls.Name = "pnlBottomControls";
            this.pnlBottomControls.Size = new System.Drawing.Size(883, 45);
            this.pnlBottomControls.TabIndex = 219;
            // 
            // rdVersion3
            // 
            this.rdVersion3.AutoSize = true;
            this.rdVersion3.Checked = true;
            this.rdVersion3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdVersion3.ForeColor = System.Drawing.Color.Black;
            this.rdVersion3.Location = new System.Drawing.Point(322, 90);
            this.rdVersion3.Name = "rdVersion3";
            this.rdVersion3.Size = new System.Drawing.Size(128, 17);
            this.rdVersion3.TabIndex = 10020;
            this.rdVersion3.TabStop = true;
            this.rdVersion3.Text = "v-card version 3.0";
            this.rdVersion3.UseVisualStyleBackColor = true;
            // 
            // rdVersion2
            // 
            this.rdVersion2.AutoSize = true;
            this.rdVersion2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdVersion2.ForeColor = System.Drawing.Color.Black;
            this.rdVersion2.Location = new System.Drawing.Point(130, 90);
            this.rdVersion2.Name = "rdVersion2";
            this.rdVersion2.Size = new System.Drawing.Size(128, 17);
            this.rdVersion2.TabIndex = 10019;
            this.rdVersion2.Text = "v-card version 2.1";
            this.rdVersion2.UseVisualStyleBackColor = true;
            // 
            // grpVCF
            // 
            this.grpVCF.Controls.Add(this.label2);
            this.grpVCF.Controls.Add(this.rdMultiple);
            this.grpVCF.Controls.Add(this.rdSingle);
            this.grpVCF.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.grpVCF.Location = new System.Drawing.Point(56, 20);
            this.grpVCF.Name = "grpVCF";
            this.grpVCF.Size = new System.Drawing.Size(660, 52);
            this.grpVCF.TabIndex = 10018;
            this.grpVCF.TabStop = false;
            this.grpVCF.Text = "VCF Type";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label2.Location = new System.Drawing.Point(369, 31);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(243, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "(one file will be created for each file)";
            // 
            // rdMultiple
            // 
            this.rdMultiple.AutoSize = true;
            this.rdMultiple.Checked = true;
            this.rdMultiple.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdMultiple.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.rdMultiple.Location = new System.Drawing.Point(75, 16);
            this.rdMultiple.Name = "rdMultiple";
            this.rdMultiple.Size = new System.Drawing.Size(195, 19);
            this.rdMultiple.TabIndex = 1;
            this.rdMultiple.TabStop = true;
            this.rdMultiple.Text = "Multiple VCard Files (*.vcf)";
            this.rdMultiple.UseVisualStyleBackColor = true;
            // 
            // rdSingle
            // 
            this.rdSingle.AutoSize = true;
            this.rdSingle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdSingle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.rdSingle.Location = new System.Drawing.Point(339, 9);
            this.rdSingle.Name = "rdSingle";
            this.rdSingle.Size = new System.Drawing.Size(302, 19);
            this.rdSingle.TabIndex = 0;
            this.rdSingle.Text = "Single VCard File Having all contacts (*.vcf)";
            this.rdSingle.UseVisualStyleBackColor = true;
            // 
            // pnlVCF
            // 
            this.pnlVCF.BackColor = System.Drawing.Color.Transparent;
            this.pnlVCF.Controls.Add(this.rdVersion4);
            this.pnlVCF.Controls.Add(this.rdVersion3);
            this.pnlVCF.Controls.Add(this.rdVersion2);
            this.pnlVCF.Controls.Add(this.grpVCF);
            this.pnlVCF.Location = new System.Drawing.Point(23, 128);
            this.pnlVCF.Name = "pnlVCF";
            this.pnlVCF.Size = new System.Drawing.Size(802, 125);
            this.pnlVCF.TabIndex = 10021;
            // 
            // rdVersion4
            // 
            this.rdVersion4.AutoSize = true;
            this.rdVersion4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdVersion4.ForeColor = System.Drawing.Color.Black;
            this.rdVersion4.Location = new System.Drawing.Point(514, 90);
            this.rdVersion4.Name = "rdVersion4";
            this.rdVersion4.Size = new System.Drawing.Size(128, 17);
            this.rdVersion4.TabIndex = 10021;
            this.rdVersion4.Text = "v-card version 4.0";
            this.rdVersion4.UseVisualStyleBackColor = true;
            // 
            // VCardExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(883, 396);
            this.Controls.Add(this.pnlVCF);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.txtFolder);
            this.Controls.Add(this.btnBrowseOutput);
            this.Controls.Add(this.txtOutput);
            this.Controls.Add(this.lblBrowse);
            this.Controls.Add(this.pbMarquee);
            this.Controls.Add(this.pbBlocks);
            this.Controls.Add(this.pnlBottomControls);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VCardExport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Export Options";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewExport_FormClosing);
            this.Load += new System.EventHandler(this.EmlExport_Load);
            this.pnlBottomControls.ResumeLayout(false);
            this.grpVCF.ResumeLayout(false);
            this.grpVCF.PerformLayout();
            this.pnlVCF.ResumeLayout(false);
            this.pnlVCF.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
		
		/// <summary>
		/// Checks the output folder, records the format choices in Program's static fields, and
		/// starts Save on a new thread. The handler then returns at once while the export runs in
		/// the background.
		/// </summary>
		private void btnConvert_Click(object sender, System.EventArgs e)
		{
            // Only a blank path is rejected here. The browse dialog is the only way to fill this
            // read-only box, so the folder is not checked for existence.
            if (txtOutput.Text.Trim() == string.Empty)
            {
                MessageBox.Show("Please select output location.");
                return;
            }
               
            // Reset first, so that a single-file choice from a previous run does not carry over
            // when Multiple is now checked.
            Program.isSingleVCF = false;
            if (rdSingle.Checked)
                Program.isSingleVCF = true;

            // 2.1 applies when neither 3.0 nor 4.0 is checked. In that case VCF_VERSION keeps its
            // old value, because the 2.1 paths never rewrite the version line.
            Program.vcfVersion = "2.1";

            if (rdVersion3.Checked)
            {
                Program.vcfVersion = "3.0";
                VCF_VERSION = "VERSION:3.0";
            }
            else if (rdVersion4.Checked)
            {
                Program.vcfVersion = "4.0";
                VCF_VERSION = "VERSION:4.0";
            }
            
            // Restarting the count makes file numbers begin at 1 again for this run, so the first
            // contact named Ann Lee becomes "Ann Lee_1.vcf".
            incr = 0;
            // Save runs off the UI thread so the window keeps responding. Save disables the
            // controls itself through ShowMessage as one of its first steps.
            TH = new Thread(Save);
            TH.Start();
            return;
           
		}

        /// <summary>
        /// Progress callback for vCard exports. When called from the worker, it re-posts itself to
        /// the UI thread with Invoke, which blocks the worker until the text has been written.
        /// </summary>
        private void ExportCard(string VCard, int Count)
        {
            try
            {
                // Checking txtFolder is enough, because every control here belongs to the form's
                // single UI thread.
                if (this.txtFolder.InvokeRequired)
                {
                    ExportVCard e = new ExportVCard(this.ExportCard);
                    this.Invoke(e, new Object[] { VCard, Count });
                }
                else
                {
                    // Count values -1 and -2 are markers, not counts. On -1 the marquee is shown
                    // and then hidden at once, so the net result is the block bar visible and the
                    // marquee hidden.
                    if (Count == -1)
                    {
                        txtFolder.Text = "Processing... please wait...";
                        pbMarquee.Visible = true;
                        pbMarquee.Visible = false;
                        pbBlocks.Visible = true;
                    }
                    else if (Count == -2)
                    {
                        // On -2 the net result is the reverse: the marquee is visible and the
                        // block bar hidden.
                        txtFolder.Text = "All Contacts Exported Successfully";
                        pbMarquee.Visible = false;
                        pbMarquee.Visible = true;
                        pbBlocks.Visible = false;
                        
                    }
                    else
                    {
                        // Any other Count is shown as given. For example, file name "archive" with
                        // Count 12 gives "Processing...archive... 12 Messages Processed".
                        txtFolder.Text = "Processing..." + Program.currentFileName + "... " + Count.ToString() + " Messages Processed";
                    }
                }
            }
            catch (Exception err) { try { System.IO.File.AppendAllText(logFile, err.ToString()); } catch { } }

        }
        
        /// <summary>
        /// Reads a saved vCard and returns its text with every line whose lowercase form starts
        /// with "version" replaced by VCF_VERSION. For example, "VERSION:2.1" becomes "VERSION:3.0"
        /// when 3.0 was picked. Each line is re-ended with Environment.NewLine, so the result
        /// always ends with a newline.
        /// </summary>
        private string replaceInFile(string tDir, string tFile)
        {
            // The whole file is read into memory. If the file is missing, the exception reaches
            // the caller, where the per-contact try in Extract_Contacts logs it and skips that
            // contact.
            string[] ftext = System.IO.File.ReadAllLines(tFile);

            StringBuilder SBNew = new StringBuilder();

            foreach (string ft in ftext)
            {
                if (ft.ToLower().StartsWith("version"))
                    SBNew.AppendLine(VCF_VERSION);
                else
                    SBNew.AppendLine(ft);
            }
            
            return SBNew.ToString();
        }

        /// <summary>
        /// Exports every contact item of one folder. For vCard and MSG output it writes files under
        /// a per-mailbox directory that mirrors the folder's path. For CSV (isCSV true) it only
        /// appends one row per contact to SBContact, and Save writes the table later. pst is the
        /// mailbox the folder came from and is used to load each item.
        /// </summary>
        private void Extract_Contacts(FolderInfo folderINFO, string fileName, bool isCSV, PersonalStorage pst)
        {
            try
            {
                // Entering a folder counts toward the demo limit too. Once the counter has passed
                // 25, the folder returns before anything is written, including the combined vCard
                // file.
                if (Program.isDemo)
                {
                    incrDemo++;
                    if (incrDemo > 25)
                        return;
                }

                // The folder's item list is read once here. Each full item is loaded one at a time
                // inside the loop below.
                MessageInfoCollection MSGcontents = folderINFO.GetContents();
                string FolderName = string.Empty;

                #region for excel

                // Only the file-writing formats need a directory. CSV rows carry no path, so
                // FolderName stays empty on the CSV path.
                if (isCSV == false)
                {
                    string f_name = string.Empty;
                    try
                    {
                        f_name = folderINFO.DisplayName;
                    }
                    catch (Exception err)
                    {
                        try { System.IO.File.AppendAllText(logFile, err.ToString()); } catch { }
                    }

                    // Full path of this folder inside the mailbox, including the root's own path,
                    // which the next step removes.
                    string fName = folderINFO.RetrieveFullPath();
                    if (!string.IsNullOrEmpty(TopFolder1))
                        fName = fName.Replace(TopFolder1, string.Empty);

                    // The mailbox file name without its directory, reduced to the characters
                    // GetSafeFilename keeps. For example, "Team Box (old).pst" becomes "Team Box
                    // oldpst".
                    string FileN = GetSafeFilename(Path.GetFileName(fileName));

                    // Output folders mirror the mailbox. With output "D:\Out", file "my.pst" and
                    // folder path "\Contacts\Work" below the root, this gives
                    // "D:\Out\mypst\Contacts\Work". The dot is removed by GetSafeFilename, and a
                    // doubled backslash after the first character is then collapsed, so a network
                    // share path keeps its leading "\\".
                    FolderName = OutputLocation + "\\" + FileN + "\\" + GetSafeFilenameForFolder(fName);
                    FolderName = FolderName.Substring(0, 1) + FolderName.Substring(1).Replace("\\\\", "\\");

                    // Counts items of every class, so a folder holding only non-contact items
                    // still counts as non-empty.
                    int cCount = folderINFO.ContentCount;

                    // The directory is created for a folder with items, and for an empty folder
                    // too unless Program.ignoreEmpty is set. CreateDirectory also creates any
                    // missing parent directories.
                    if (!Directory.Exists(FolderName))
                    {
                        if (cCount > 0)
                            Directory.CreateDirectory(FolderName);
                        else if (!Program.ignoreEmpty)
                            Directory.CreateDirectory(FolderName);
                        
                    }

                }
                #endregion for excel

                // Each item is handled inside its own try, so a failing item is logged and the
                // loop moves on to the next one.
                foreach (MessageInfo MessageInformation in MSGcontents)
                {
                    try
                    {
                        // This is an exact comparison. Items of any other class are skipped
                        // without being counted, including classes that only begin with
                        // "IPM.Contact".
                        if (MessageInformation.MessageClass != "IPM.Contact")
                            continue;

                        // The full item is loaded from the mailbox and converted to a MAPI
                        // contact. If the load or the cast fails, the catch below logs it and
                        // skips the item.
                        MapiContact c = (MapiContact)pst.ExtractMessage(MessageInformation).ToMapiMessageItem();
                        string tFileName = string.Empty;


                        // Program.outFileType holds an enum member's name as text, so the formats
                        // are told apart by string comparison.
                        if (Program.outFileType == Program.outFileTypeEnum.vcf.ToString())
                        {
                            if (Program.isSingleVCF)
                            {
                                #region single vcf

                                // Each card passes through a uniquely named file in the temp
                                // folder, because the contact can only be saved to a file and then
                                // read back as text.
                                string tDir = SpecialFolder + "tempfiles";
                                string tFileN = Guid.NewGuid().ToString();
                                string tFile = tDir + "\\" + tFileN + ".vcf";
                                if (!Directory.Exists(tDir))
                                    Directory.CreateDirectory(tDir);

                                // The library writes the card text here. Its version line is the
                                // one replaceInFile rewrites for 3.0 and 4.0.
                                c.Save(tFile, ContactSaveFormat.VCard);


                                string fullVcf = string.Empty;
                                
                                // For 3.0 and 4.0 the version line is rewritten. For 2.1 the text
                                // is used as saved, with one newline added.
                                if (Program.vcfVersion == "3.0" || Program.vcfVersion == "4.0")
                                    fullVcf = replaceInFile(tDir, tFile);
                                else
                                {
                                    fullVcf = File.ReadAllText(tFile) + Environment.NewLine;
                                }

                                string VCardName = c.NameInfo.DisplayName;

                                // AppendLine adds another newline after each card, so cards in the
                                // combined file are separated by blank lines.
                                sbSingleVCard.AppendLine(fullVcf);

                                if (VCardName == null)
                                    VCardName = "v-card";

                                // This progress call uses incrx, and the shared call after the
                                // format branches reports again with incr, so the status text
                                // changes twice per card.
                                ExportCard(VCardName, incrx + 1);
                                incrx++;

                                try
                                {
                                    // The temp file is removed once its text is in the buffer. A
                                    // failed delete is ignored and leaves the file in the temp
                                    // folder.
                                    File.Delete(tFile);
                                }
                                catch
                                {
                                }
                                #endregion single vcf
                                
                            }
                            else
                            {
                                #region for multiple vcf

                                // The file name comes from the first non-null of the display,
                                // given, middle and surname fields.
                                string s1 = string.Empty;

                                if (c.NameInfo.DisplayName != null)
                                    s1 = c.NameInfo.DisplayName;
                                else if (c.NameInfo.GivenName != null)
                                    s1 = c.NameInfo.GivenName;
                                else if (c.NameInfo.MiddleName != null)
                                    s1 = c.NameInfo.MiddleName;
                                else if (c.NameInfo.Surname != null)
                                    s1 = c.NameInfo.Surname;

                                // A blank name gives only the number. Otherwise the filtered name
                                // gets a number suffix: display name "Ann Lee" as the fourth
                                // contact of the run gives "Ann Lee_4.vcf". A name made only of
                                // non-Latin letters filters to nothing and gives a name like
                                // "_4.vcf". Because of the number, two contacts with the same name
                                // in one run do not share a file.
                                if (s1.Trim() == string.Empty)
                                    tFileName = FolderName + "\\" + (incr + 1).ToString() + ".vcf";
                                else
                                    tFileName = FolderName + "\\" + GetSafeFilename(s1) + "_" + (incr + 1).ToString() + ".vcf";

                                // For 3.0 and 4.0 the card is saved to a temp file, rewritten by
                                // replaceInFile and then written under the final name. For 2.1 it
                                // is saved straight to the final name.
                                if (Program.vcfVersion == "3.0" || Program.vcfVersion == "4.0")
                                {
                                    string tDir = SpecialFolder + "tempfiles";
                                    string tFileN = Guid.NewGuid().ToString();
                                    string tFile = tDir + "\\" + tFileN + ".vcf";
                                    if (!Directory.Exists(tDir))
                                        Directory.CreateDirectory(tDir);

                                    c.Save(tFile, ContactSaveFormat.VCard);

                                    string fullVcf = replaceInFile(tDir, tFile);
                                    // This repeats the test of the enclosing if, so the write
                                    // always happens on this path. The temp file is deleted after.
                                    if (Program.vcfVersion == "3.0" || Program.vcfVersion == "4.0")
                                        File.WriteAllText(tFileName, fullVcf);
                                    try { File.Delete(tFile); } catch { }
                                }
                                else
                                    c.Save(tFileName, ContactSaveFormat.VCard);

                                string VCardName = c.NameInfo.DisplayName;

                                if (VCardName == null)
                                    VCardName = "v-card";

                                ExportCard(VCardName, incrx + 1);
                                incrx++;

                                #endregion for multiple vcf
                            }
                        }
                        else if (Program.outFileType == Program.outFileTypeEnum.msg.ToString())
                        {
                            #region for .msg

                            // MSG names use only the display name. A null or blank display name
                            // gives just the number, such as "7.msg".
                            if (c.NameInfo.DisplayName == null || c.NameInfo.DisplayName.Trim() == string.Empty)
                                tFileName = FolderName + "\\" + (incr + 1).ToString() + ".msg";
                            else
                                tFileName = FolderName + "\\" + GetSafeFilename(c.NameInfo.DisplayName) + "_" + (incr + 1).ToString() + ".msg";

                            c.Save(tFileName, ContactSaveFormat.Msg);

                            #endregion for .msg
                        }
                        else
                        {

                            #region for csv

                            // Each column is read inside its own try, so a missing sub-object or a
                            // null value empties only that one column.
                            string DisplayName = string.Empty;
                            try
                            {
                                DisplayName = c.NameInfo.DisplayName.Trim();
                            }
                            catch
                            {
                            }
                            // Each CSV value is trimmed, its commas and CR/LF characters are
                            // removed, its quotes are doubled, and it is wrapped in quotes followed
                            // by a comma, so a value cannot spill into the next column or row.
                            // Calling Trim on a null field throws inside the try, which leaves the
                            // variable at string.Empty, so missing values are written as "".
                            if (DisplayName != null && DisplayName != string.Empty)
                                SBContact.Append("\"" + DisplayName.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            // The given name fills "First Name" and the surname fills "Last Name",
                            // so the values follow the header's column order exactly.
                            string GivenName = string.Empty;
                            try
                            {
                                GivenName = c.NameInfo.GivenName.Trim();
                            }
                            catch
                            {
                            }
                            if (GivenName != null && GivenName != string.Empty)
                                SBContact.Append("\"" + GivenName.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string MiddleName = string.Empty;
                            try
                            {
                                MiddleName = c.NameInfo.MiddleName.Trim();
                            }
                            catch
                            {
                            }
                            if (MiddleName != null && MiddleName != string.Empty)
                                SBContact.Append("\"" + MiddleName.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string Nickname = string.Empty;
                            try
                            {
                                Nickname = c.NameInfo.Nickname.Trim();
                            }
                            catch
                            {
                            }
                            if (Nickname != null && Nickname != string.Empty)
                                SBContact.Append("\"" + Nickname.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string Surname = string.Empty;
                            try
                            {
                                Surname = c.NameInfo.Surname.Trim();
                            }
                            catch
                            {
                            }
                            if (Surname != null && Surname != string.Empty)
                                SBContact.Append("\"" + Surname.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string BusinessHomePage = string.Empty;
                            try
                            {
                                BusinessHomePage = c.PersonalInfo.BusinessHomePage.Trim();
                            }
                            catch
                            {
                            }
                            if (BusinessHomePage != null && BusinessHomePage != string.Empty)
                                SBContact.Append("\"" + BusinessHomePage.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string HomeAddressaddress = string.Empty;
                            try
                            {
                                // The home address parts follow in the header's eight-column
                                // order: address, city, state, country, street, PO box, postal
                                // code and country code.
                                HomeAddressaddress = c.PhysicalAddresses.HomeAddress.Address.Trim();
                            }
                            catch
                            {
                            }
                            if (HomeAddressaddress != null && HomeAddressaddress != string.Empty)
                                SBContact.Append("\"" + HomeAddressaddress.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string HomeAddresscity = string.Empty;
                            try
                            {
                                HomeAddresscity = c.PhysicalAddresses.HomeAddress.City.Trim();
                            }
                            catch
                            {
                            }
                            if (HomeAddresscity != null && HomeAddresscity != string.Empty)
                                SBContact.Append("\"" + HomeAddresscity.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string HomeAddressstate = string.Empty;
                            try
                            {
                                HomeAddressstate = c.PhysicalAddresses.HomeAddress.StateOrProvince.Trim();
                            }
                            catch
                            {
                            }
                            if (HomeAddressstate != null && HomeAddressstate != string.Empty)
                                SBContact.Append("\"" + HomeAddressstate.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string HomeAddresscountry = string.Empty;
                            try
                            {
                                HomeAddresscountry = c.PhysicalAddresses.HomeAddress.Country.Trim();
                            }
                            catch
                            {
                            }
                            if (HomeAddresscountry != null && HomeAddresscountry != string.Empty)
                                SBContact.Append("\"" + HomeAddresscountry.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string HomeAddressstreet = string.Empty;
                            try
                            {
                                HomeAddressstreet = c.PhysicalAddresses.HomeAddress.Street.Trim();
                            }
                            catch
                            {
                            }
                            if (HomeAddressstreet != null && HomeAddressstreet != string.Empty)
                                SBContact.Append("\"" + HomeAddressstreet.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string HomeAddresspostOfficeBox = string.Empty;
                            try
                            {
                                HomeAddresspostOfficeBox = c.PhysicalAddresses.HomeAddress.PostOfficeBox.Trim();
                            }
                            catch
                            {
                            }
                            if (HomeAddresspostOfficeBox != null && HomeAddresspostOfficeBox != string.Empty)
                                SBContact.Append("\"" + HomeAddresspostOfficeBox.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string HomeAddresspostalCode = string.Empty;
                            try
                            {
                                HomeAddresspostalCode = c.PhysicalAddresses.HomeAddress.PostalCode.Trim();
                            }
                            catch
                            {
                            }
                            if (HomeAddresspostalCode != null && HomeAddresspostalCode != string.Empty)
                                SBContact.Append("\"" + HomeAddresspostalCode.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string HomeAddresscountryCode = string.Empty;
                            try
                            {
                                HomeAddresscountryCode = c.PhysicalAddresses.HomeAddress.CountryCode.Trim();
                            }
                            catch
                            {
                            }
                            if (HomeAddresscountryCode != null && HomeAddresscountryCode != string.Empty)
                                SBContact.Append("\"" + HomeAddresscountryCode.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string WorkAddressaddress = string.Empty;
                            try
                            {
                                // The work address fills the eight "Business ..." columns, in the
                                // same part order as the home address.
                                WorkAddressaddress = c.PhysicalAddresses.WorkAddress.Address.Trim();
                            }
                            catch
                            {
                            }
                            if (WorkAddressaddress != null && WorkAddressaddress != string.Empty)
                                SBContact.Append("\"" + WorkAddressaddress.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string WorkAddresscity = string.Empty;
                            try
                            {
                                WorkAddresscity = c.PhysicalAddresses.WorkAddress.City.Trim();
                            }
                            catch
                            {
                            }
                            if (WorkAddresscity != null && WorkAddresscity != string.Empty)
                                SBContact.Append("\"" + WorkAddresscity.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string WorkAddressstate = string.Empty;
                            try
                            {
                                WorkAddressstate = c.PhysicalAddresses.WorkAddress.StateOrProvince.Trim();
                            }
                            catch
                            {
                            }
                            if (WorkAddressstate != null && WorkAddressstate != string.Empty)
                                SBContact.Append("\"" + WorkAddressstate.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");


                            string WorkAddresscountry = string.Empty;
                            try
                            {
                                WorkAddresscountry = c.PhysicalAddresses.WorkAddress.Country.Trim();
                            }
                            catch
                            {
                            }
                            if (WorkAddresscountry != null && WorkAddresscountry != string.Empty)
                                SBContact.Append("\"" + WorkAddresscountry.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string WorkAddressstreet = string.Empty;
                            try
                            {
                                WorkAddressstreet = c.PhysicalAddresses.WorkAddress.Street.Trim();
                            }
                            catch
                            {
                            }
                            if (WorkAddressstreet != null && WorkAddressstreet != string.Empty)
                                SBContact.Append("\"" + WorkAddressstreet.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string WorkAddresspostOfficeBox = string.Empty;
                            try
                            {
                                WorkAddresspostOfficeBox = c.PhysicalAddresses.WorkAddress.PostOfficeBox.Trim();
                            }
                            catch
                            {
                            }
                            if (WorkAddresspostOfficeBox != null && WorkAddresspostOfficeBox != string.Empty)
                                SBContact.Append("\"" + WorkAddresspostOfficeBox.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string WorkAddresspostalCode = string.Empty;
                            try
                            {
                                WorkAddresspostalCode = c.PhysicalAddresses.WorkAddress.PostalCode.Trim();
                            }
                            catch
                            {
                            }
                            if (WorkAddresspostalCode != null && WorkAddresspostalCode != string.Empty)
                                SBContact.Append("\"" + WorkAddresspostalCode.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string WorkAddresscountryCode = string.Empty;
                            try
                            {
                                WorkAddresscountryCode = c.PhysicalAddresses.WorkAddress.CountryCode.Trim();
                            }
                            catch
                            {
                            }
                            if (WorkAddresscountryCode != null && WorkAddresscountryCode != string.Empty)
                                SBContact.Append("\"" + WorkAddresscountryCode.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            // From here on, values are not trimmed when read. A null value
                            // therefore never reaches Trim, while a whitespace-only value passes
                            // the check and is still written as an empty quoted field after
                            // trimming.
                            string company = string.Empty;
                            try
                            {
                                company = c.ProfessionalInfo.CompanyName;
                            }
                            catch
                            {
                            }
                            if (company != null && company != string.Empty)
                                SBContact.Append("\"" + company.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string departmentName = string.Empty;
                            try
                            {
                                departmentName = c.ProfessionalInfo.DepartmentName;
                            }
                            catch
                            {
                            }
                            if (departmentName != null && departmentName != string.Empty)
                                SBContact.Append("\"" + departmentName.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string title = string.Empty;
                            try
                            {
                                title = c.ProfessionalInfo.Title;
                            }
                            catch
                            {
                            }
                            if (title != null && title != string.Empty)
                                SBContact.Append("\"" + title.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string businessTelephoneNumber = string.Empty;
                            try
                            {
                                businessTelephoneNumber = c.Telephones.BusinessTelephoneNumber;
                            }
                            catch
                            {
                            }
                            if (businessTelephoneNumber != null && businessTelephoneNumber != string.Empty)
                                SBContact.Append("\"" + businessTelephoneNumber.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string defaultTelephoneNumber = string.Empty;
                            try
                            {
                                defaultTelephoneNumber = c.Telephones.DefaultTelephoneNumber;
                            }
                            catch
                            {
                            }
                            if (defaultTelephoneNumber != null && defaultTelephoneNumber != string.Empty)
                                SBContact.Append("\"" + defaultTelephoneNumber.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string primaryTelephoneNumber = string.Empty;
                            try
                            {
                                primaryTelephoneNumber = c.Telephones.PrimaryTelephoneNumber;
                            }
                            catch
                            {
                            }
                            if (primaryTelephoneNumber != null && primaryTelephoneNumber != string.Empty)
                                SBContact.Append("\"" + primaryTelephoneNumber.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            // Only the business fax number feeds the "Business Fax" column.
                            string faxNumber = string.Empty;
                            try
                            {
                                faxNumber = c.ElectronicAddresses.BusinessFax.FaxNumber;
                            }
                            catch
                            {
                            }
                            if (faxNumber != null && faxNumber != string.Empty)
                                SBContact.Append("\"" + faxNumber.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            // The default address and Email1 to Email3 each fill their own column,
                            // so the same address can appear in more than one column.
                            string defaultEmailAddress = string.Empty;
                            try
                            {
                                defaultEmailAddress = c.ElectronicAddresses.DefaultEmailAddress.EmailAddress;
                            }
                            catch
                            {
                            }
                            if (defaultEmailAddress != null && defaultEmailAddress != string.Empty)
                                SBContact.Append("\"" + defaultEmailAddress.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string Email1 = string.Empty;
                            try
                            {
                                Email1 = c.ElectronicAddresses.Email1.EmailAddress;
                            }
                            catch
                            {
                            }
                            if (Email1 != null && Email1 != string.Empty)
                                SBContact.Append("\"" + Email1.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string Email2 = string.Empty;
                            try
                            {
                                Email2 = c.ElectronicAddresses.Email2.EmailAddress;
                            }
                            catch
                            {
                            }
                            if (Email2 != null && Email2 != string.Empty)
                                SBContact.Append("\"" + Email2.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string Email3Address = string.Empty;
                            try
                            {
                                Email3Address = c.ElectronicAddresses.Email3.EmailAddress;
                            }
                            catch
                            {
                            }
                            if (Email3Address != null && Email3Address != string.Empty)
                                SBContact.Append("\"" + Email3Address.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\",");
                            else
                                SBContact.Append("\"\",");

                            string personalInfoNotes = string.Empty;
                            try
                            {
                                personalInfoNotes = c.PersonalInfo.Notes;
                            }
                            catch
                            {
                            }
                            // Notes are the last column, so this value ends with a closing quote
                            // and CRLF instead of a comma, which completes the row. Notes whose
                            // lowercase text contains "generator" are written as an empty field.
                            if (personalInfoNotes != null && personalInfoNotes != string.Empty && !personalInfoNotes.ToLower().Contains("generator"))
                                SBContact.Append("\"" + personalInfoNotes.Trim().Replace(Environment.NewLine, string.Empty).Replace(",", string.Empty).Trim().Replace("\r\n", string.Empty).Trim().Replace("\r", string.Empty).Trim().Replace("\n", string.Empty).Trim().Replace("\"", "\"\"") + "\"\r\n");
                            else
                                SBContact.Append("\"\"\r\n");

                            #endregion
                        }
                        
                        // Runs for every exported contact in every format. incr is incremented
                        // before the call, so the first contact reports 1 and the next file name
                        // uses the new incr plus one.
                        ExportCard(tFileName, ++incr);


                        // In demo mode each exported contact adds one to the counter. A first
                        // folder enters with the counter at 1, and contacts 1 to 25 raise it to
                        // 26, which breaks the loop. The single-file write below still runs
                        // afterwards.
                        if (Program.isDemo)
                        {
                            incrDemo++;
                            if (incrDemo > 25)
                                break;
                        }

                    }
                    catch (Exception err)
                    {
                        #region exception

                        // Failures of a single item are logged and the loop continues. Such items
                        // advance neither incr nor the demo counter.
                        try { System.IO.File.AppendAllText(logFile, err.ToString()); } catch { }

                        #endregion exception
                    }
                }

                #region extra for vcf single

                if (Program.outFileType == Program.outFileTypeEnum.vcf.ToString())
                {
                    if (Program.isSingleVCF)
                    {
                        if (sbSingleVCard.Length > 0)
                        {
                            // The combined file takes three hex characters of a GUID picked once for
                            // each mailbox file in Save, for example "single_VCF_3fa.vcf". This
                            // block runs at the end of each call for a folder, whenever the buffer
                            // holds any text, and rewrites that file with every card so far.
                            string exportsingleVCardFile = OutputLocation + "\\single_VCF_" + singleVCFName + ".vcf";
                            File.WriteAllText(exportsingleVCardFile, sbSingleVCard.ToString());
                        }
                    }
                }
                #endregion extra for vcf single

            }
            catch (Exception err)
            {
                // Failures outside the item loop, such as reading the folder contents or creating
                // its directory, end this folder's export. The crawl then continues with the next
                // folder.
                try { System.IO.File.AppendAllText(logFile, err.ToString()); } catch { }
            }
        }
        	
		/// <summary>
		/// Walks a folder list depth-first. Each folder whose full path appears in results (the
		/// selected folders of this mailbox file) is exported, and then the walk descends into its
		/// subfolders. fileName, Frompst and exportType are passed down unchanged to every level,
		/// and Save always passes "contacts".
		/// </summary>
		private void CrawlFolders(FolderInfoCollection collection, List<NodeClass> results, string fileName, PersonalStorage Frompst, string exportType, PersonalStorage toPst)
		{
            try
            {
                // The demo counter is checked on entry, for each folder, before each export and
                // before each descent, so the walk unwinds quickly once the limit is passed.
                if (Program.isDemo)
                {
                    if (incrDemo > 25)
                        return;
                }

                

                foreach (FolderInfo folder in collection)
                {
                    if (Program.isDemo)
                    {
                        if (incrDemo > 25)
                            return;
                    }

                    // A folder counts as selected only when its full path equals a selected path
                    // exactly, including case.
                    NodeClass node = results.Find(delegate(NodeClass x) { return x.NodeFullPath.Equals(folder.RetrieveFullPath()); });
                    if (node != null)
                    {
                        // With ignoreEmpty set, only folders that hold items are exported.
                        // Otherwise every selected folder is.
                        if ((Program.ignoreEmpty && folder.ContentCount > 0) || !Program.ignoreEmpty)
                        {

                            if (exportType == "contacts")
                            {
                                // Only contact folders are exported. A selected mail or calendar
                                // folder is passed over, but its subfolders are still walked.
                                if (folder.ContainerClass == "IPF.Contact")
                                {
                                    if (incrDemo > 25)
                                        return;

                                    // The isCSV flag tells Extract_Contacts to append rows instead
                                    // of creating a directory and files.
                                    if (Program.outFileType == Program.outFileTypeEnum.csv.ToString())
                                        Extract_Contacts(folder, fileName, true, Frompst);
                                    else
                                        Extract_Contacts(folder, fileName, false, Frompst);
                                }
                            }
                        }
                    }

                    // Subfolders are walked whether or not their parent was selected, so a
                    // selected folder deep in the tree is still reached.
                    FolderInfoCollection c = folder.GetSubFolders();
                    if (c.Count > 0)
                    {
                        if (incrDemo > 25)
                            return;

                        CrawlFolders(c, results, fileName, Frompst, exportType, toPst);
                    }
                }

            }
            catch (Exception err)
            {
                // An exception here, such as a failure reading subfolders, is logged and ends the
                // walk of this list and its remaining siblings. Outer levels then carry on with
                // their own remaining folders.
                try { System.IO.File.AppendAllText(logFile, err.ToString()); } catch { }
            }
		}

        
        #region disable controls

        /// <summary>
        /// Recursively disables every control under the given one, except Stop, Pause, Resume and
        /// the bottom panel. The bottom panel is skipped and not descended into, so btnConvert,
        /// which sits inside it, is disabled separately first.
        /// </summary>
        private void DisableAllControls(Control control)
        {
            btnConvert.Enabled = false;
            foreach (Control c in control.Controls)
            {
                #region for stop and pause boxes

                if (c.Name == "btnStop" || c.Name == "btnPause" || c.Name == "btnResume" || c.Name == "pnlBottomControls")
                    continue;


                #endregion

                c.Enabled = false;
                DisableAllControls(c);
            }
        }

        /// <summary>
        /// Re-enables every nested control with no exceptions, which also brings back btnConvert
        /// after a run.
        /// </summary>
        private void EnableAllControls(Control control)
        {
            foreach (Control c in control.Controls)
            {
                c.Enabled = true;
                EnableAllControls(c);
            }
        }
        #endregion
        
        /// <summary>
        /// Worker body started by btnConvert_Click. For each mailbox file in Program.arrFiles that
        /// has selected folders, it opens the file, resets the per-file buffers, crawls the tree,
        /// writes the CSV when that format is chosen, and disposes the mailbox. The finally block
        /// always reports completion and re-enables the controls, even after an error.
        /// </summary>
        private void Save()
        {
            try
            {
                try
                {
                    #region

                    // The combined vCard buffer and the contact count both start empty for each
                    // run.
                    sbSingleVCard.Clear();
                    incr = 0;

                    //logFile
                    logFile = OutputLocationLogs + "\\LogFile" + Guid.NewGuid().ToString().Substring(0, 3) + ".txt";
                    // Three GUID characters give each run a new log name, such as
                    // "D:\Out\LogFile9c1.txt". Collapsing doubled backslashes after the first
                    // character turns the result for a drive root, "D:\\LogFile...", into a single
                    // separator, while a leading "\\" share prefix is kept.
                    logFile = logFile.Substring(0, 1) + logFile.Substring(1).Replace("\\\\", "\\");

                    try
                    {
                        // Writing a first entry creates the file. If this fails, later appends
                        // keep failing and are silently ignored.
                        File.AppendAllText(logFile, "Start Logs");
                    }
                    catch
                    {
                    }

                    // Counter 0 switches the UI into its working state: status text set, marquee
                    // shown and Convert off.
                    ShowMessage(0, string.Empty);

                    // For the "disabled" message the counter is ignored, and every control except
                    // Stop, Pause and Resume is disabled.
                    ShowMessage(-233, "disabled");

                    #region for csv

                    // The header is built once per run and placed in front of each mailbox's CSV
                    // by Create_Contacts_CSV_For_Each_File.
                    if (Program.outFileType == Program.outFileTypeEnum.csv.ToString())
                    {
                        SBContactHeader = new StringBuilder();
                        SBContactHeader.Clear();

                        SBContactHeader.Append("\"Display Name\",");
                        SBContactHeader.Append("\"First Name\",");
                        SBContactHeader.Append("\"Middle Name\",");
                        SBContactHeader.Append("\"Nick Name\",");
                        SBContactHeader.Append("\"Last Name\",");
                        SBContactHeader.Append("\"Business Home Page\",");
                        SBContactHeader.Append("\"Home Address\",");
                        SBContactHeader.Append("\"Home City\",");
                        SBContactHeader.Append("\"Home State\",");
                        SBContactHeader.Append("\"Home Country\",");
                        SBContactHeader.Append("\"Home Street\",");
                        SBContactHeader.Append("\"Home Address PO Box\",");
                        SBContactHeader.Append("\"Home Postal Code\",");
                        SBContactHeader.Append("\"Home Country Code\",");
                        SBContactHeader.Append("\"Business Address\",");
                        SBContactHeader.Append("\"Business City\",");
                        SBContactHeader.Append("\"Business State\",");
                        SBContactHeader.Append("\"Business Country\",");
                        SBContactHeader.Append("\"Business Street\",");
                        SBContactHeader.Append("\"Business Address PO Box\",");
                        SBContactHeader.Append("\"Business Postal Code\",");
                        SBContactHeader.Append("\"Business Country Code\",");
                        SBContactHeader.Append("\"Company\",");
                        SBContactHeader.Append("\"Department Name\",");
                        SBContactHeader.Append("\"Title\",");
                        SBContactHeader.Append("\"Business Telephone Number\",");
                        SBContactHeader.Append("\"Default Telephone Number\",");
                        SBContactHeader.Append("\"Primary Telephone Number\",");
                        SBContactHeader.Append("\"Business Fax\",");
                        SBContactHeader.Append("\"E-mail Address\",");
                        SBContactHeader.Append("\"E-mail 1 Address\",");
                        SBContactHeader.Append("\"E-mail 2 Address\",");
                        SBContactHeader.Append("\"E-mail 3 Address\",");
                        SBContactHeader.Append("\"Notes\"\r\n");
                    }
                    #endregion

                    PersonalStorage toPst = null;

					foreach (string myFileName in Program.arrFiles)
                    {
                        Program.cFileName = myFileName;
                        // A selected folder belongs to this mailbox file when its
                        // NodeClass.FileName matches the path, ignoring case.
                        Predicate<NodeClass> selectedFolderMatch = delegate(NodeClass x) { return x.FileName.ToLower() == myFileName.ToLower(); };
                        List<NodeClass> selectedFolders = Program.arrSelectedFolders.FindAll(selectedFolderMatch);

                        // Files with no selected folders are never opened.
                        if (selectedFolders.Count == 0)
                            continue;

                        // The name shown in status text is capped at 20 characters: a 25-character
                        // name keeps its first 19 characters plus a dot.
                        Program.currentFileName = Path.GetFileNameWithoutExtension(myFileName);
  
                        if (Program.currentFileName.Length > 20)
                            Program.currentFileName = Program.currentFileName.Substring(0, 19) + ".";

                        #region export data

                        // Only these output kinds continue. Any other Program.outType leaves the
                        // file untouched, apart from disposing toPst.
                        if (Program.outType == Program.outTypeEnum.all.ToString() || Program.outType == Program.outTypeEnum.attachments.ToString() || Program.outType == Program.outTypeEnum.email.ToString() || Program.outType == Program.outTypeEnum.contacts.ToString() || Program.outType == Program.outTypeEnum.calendars.ToString())
                        {
                           
                            if (Program.outFileType == Program.outFileTypeEnum.pst.ToString())
                            {
                                #region to pst

                                try
                                {
                                    ShowMessage(0, string.Empty);
                                    // The new PST is named after the source file plus two GUID
                                    // characters, such as "archive_4f.pst", inside the output
                                    // folder.
                                    string toFile = OutputLocation + "\\" + GetSafeFilename(Path.GetFileNameWithoutExtension(myFileName).Trim()) + "_" + Guid.NewGuid().ToString().Substring(0, 2).Trim() + ".pst";

                                    //create pst                                 
                                    toPst = PersonalStorage.Create(toFile, FileFormatVersion.Unicode);

                                }
                                catch (Exception err)
                                {
                                    try { File.AppendAllText(logFile, err.ToString()); } catch { }
                                }
                                #endregion to pst
                            }


                            #region toend

                            try
                            {
                                pst = PersonalStorage.FromFile(myFileName);
                            }
                            catch (Exception err)
                            {
                                // An open failure is logged, and the run goes on with the next
                                // file.
                                try { File.AppendAllText(logFile, err.ToString()); } catch { }
                                continue;
                            }

                            // The root's full path, which Extract_Contacts later removes from each
                            // folder path so output folders begin below the root.
                            TopFolder1 = pst.RootFolder.RetrieveFullPath();
                            
                            //into csv also

                            if (Program.outFileType == Program.outFileTypeEnum.msg.ToString() || Program.outFileType == Program.outFileTypeEnum.contacts.ToString() || Program.outFileType == Program.outFileTypeEnum.vcf.ToString() || Program.outFileType == Program.outFileTypeEnum.csv.ToString())
                            {
                                #region export from pst                                    
                                try
                                {
                                    string exportType = Program.outFileType;

                                    // The type handed to CrawlFolders is always "contacts", the
                                    // only type it acts on, whatever the output format.
                                    exportType = "contacts";

                                    // A fresh buffer for each mailbox file means each CSV holds
                                    // only that file's contacts. The same goes for the single
                                    // vCard file, which also gets its own name.
                                    SBContact = new StringBuilder();
                                    SBContact.Clear();
                                    sbSingleVCard.Clear();
                                    singleVCFName = Guid.NewGuid().ToString().Substring(0, 3);

                                    Program.PSTRootFolder = pst.RootFolder.DisplayName;
                                    // The crawl starts at the root's subfolders, so items stored
                                    // directly in the root folder are not exported.
                                    CrawlFolders(pst.RootFolder.GetSubFolders(), selectedFolders, myFileName, pst, exportType, toPst);

                                }
                                catch
                                {
                                }

                                // Runs after the crawl even if the crawl failed, since that
                                // failure is dropped above. Contacts gathered before the failure
                                // still reach the CSV.
                                if (Program.outFileType == Program.outFileTypeEnum.csv.ToString())
                                {
                                    Create_Contacts_CSV_For_Each_File(myFileName);
                                }


                                #endregion export from pst
                            }
                            #endregion

                            #region close the object

                            try
                            {
                                // The source mailbox is released after each file, so it is not
                                // held open while the next file is processed.
                                pst.Dispose();
                            }
                            catch
                            {
                            }
                            #endregion close the object
                        }
                        #endregion export data

                        #region for pst

                        try
                        {
                            if (toPst != null)
                            {
                                toPst.Dispose();
                            }
                        }
                        catch
                        {
                        }
                        #endregion for pst
                    }

                }
                catch (Exception err)
                {
                    // An error outside the per-file try blocks ends the whole loop. It is logged
                    // and the open mailbox is disposed, but if the logging itself throws, the
                    // Dispose is skipped.
                    try
                    {
                        File.AppendAllText(logFile, err.ToString());
                        pst.Dispose();
                    }
                    catch
                    {
                    }
                }
              

                #endregion
            }
            finally
            {
                // Runs on success, failure or abort. The -2 message shows completion, opens the
                // output folder and clears incr, and then "enabled" restores every control.
                ShowMessage(-2, string.Empty);
                ShowMessage(-233, "enabled");

                try
                {
                    File.AppendAllText(logFile, Environment.NewLine + "End... Logging...");
                }
                catch
                {
                }
            }


        }

        /// <summary>
        /// Writes one mailbox file's collected CSV rows to a new file under OutputLocation, in a
        /// subfolder named after the filtered mailbox name, with a name like "Contacts7b.csv". A
        /// mailbox with no exported contacts leaves SBContact empty and gets no CSV.
        /// </summary>
        private void Create_Contacts_CSV_For_Each_File(string myFileName)
        {
            try
            {
                #region for csv

                if (SBContact.Length > 0)
                {

                    #region mailbox wise

                    string FileN = GetSafeFilename(Path.GetFileName(myFileName));

                    string FolderName = OutputLocation + "\\" + FileN;
                    // The same doubled-backslash collapse as in Extract_Contacts, which keeps a
                    // leading "\\" share prefix.
                    FolderName = FolderName.Substring(0, 1) + FolderName.Substring(1).Replace("\\\\", "\\");

                    if (!Directory.Exists(FolderName))
                        Directory.CreateDirectory(FolderName);
                    #endregion mailbox wise




                    // The header comes first, then the rows. A trailing comma, if the text ends
                    // with one, is removed.
                    string contents = SBContactHeader.ToString() + SBContact.ToString();

                    if (contents.EndsWith(","))
                        contents = contents.Substring(0, contents.Length - 1);

                    File.WriteAllText(FolderName + "\\Contacts" + Guid.NewGuid().ToString().Substring(0, 2) + ".csv", contents);
                }
                #endregion for csv
            }
            catch (Exception err)
            {
                try { File.AppendAllText(logFile, err.ToString()); }
                catch { }
            }
        }





        /// <summary>
        /// Returns false when the name contains any character the platform forbids in file names.
        /// The set is escaped so that characters such as "\" are taken literally inside the regex
        /// class.
        /// </summary>
        public static bool IsValidFilename(string testName)
        {
            Regex containsABadCharacter = new Regex("[" + Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars())) + "]");

            if (containsABadCharacter.IsMatch(testName))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Replaces each forbidden file-name character with "_", then deletes every run of
        /// characters outside ASCII letters, digits, space and the few marks in the pattern. For
        /// example, "A/B: Lee" becomes "A_B_ Lee" and "José" becomes "Jos". A name made only of
        /// dropped characters becomes empty.
        /// </summary>
        public string GetSafeFilename(string filename)
		{
			string s= string.Join("_", filename.Split(System.IO.Path.GetInvalidFileNameChars()));

            //for folder names mainly subjects
            s= System.Text.RegularExpressions.Regex.Replace(s, "[^0-9a-zA-Z-_ ]+", string.Empty);

            return s;
		}

        /// <summary>
        /// The same filter as the second step of GetSafeFilename, but backslashes are kept so a
        /// folder path stays multi-level: "\Contacts\Work (old)" becomes "\Contacts\Work old".
        /// Forbidden characters are deleted here rather than turned into "_".
        /// </summary>
        public string GetSafeFilenameForFolder(string filename)
        {
            string s = System.Text.RegularExpressions.Regex.Replace(filename, "[^0-9a-zA-Z-_\\\\ ]+", string.Empty);

            return s;
        }
        
        /// <summary>
        /// Signature of ShowMessage, used to re-post a worker call onto the UI thread.
        /// </summary>
        delegate void _ShowMessage(int counter, string DFolder);
		/// <summary>
		/// UI entry point for Save. When called from the worker it re-invokes itself on the UI
		/// thread through Invoke, which waits for completion. DFolder "disabled" or "enabled"
		/// switches the controls and ignores counter. Otherwise counter selects the message: 0
		/// means start, 1 means one message, -2 means finished, and any other value is shown as a
		/// count.
		/// </summary>
		private void ShowMessage(int counter , string DFolder)
		{
            try
            {
                if (this.txtFolder.InvokeRequired)
                {
                    _ShowMessage e = new _ShowMessage(this.ShowMessage);
                    this.Invoke(e, new Object[] { counter, DFolder });
                }
                else
                {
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
                    

                    if (counter == 0)
                    {
                        txtFolder.Text = "Loading...please wait...";
                        this.pbMarquee.Visible = true;
                        this.pbBlocks.Visible = false;
                        this.btnConvert.Enabled = false;
                        btnPause.Focus();
                    }       
                    else if (counter == 1)
                    {
                        txtFolder.Text = "Processing..." + Program.currentFileName + "...1 message processed";
                    }
                    else if (counter == -2)
                    {
                        // Completion: the output folder is opened through the shell, incr is
                        // cleared for the next run, and in demo mode a notice is shown.
                        txtFolder.Text = "All messages processed";
                        this.pbMarquee.Visible = false;
                        this.pbBlocks.Visible = true;
                        this.btnConvert.Enabled = true;
                        System.Diagnostics.Process.Start(OutputLocation);
                        incr = 0;

                        if(Program.isDemo)
                        MessageBox.Show("As you are using trial version, so maximum 25 vcf files will get created" + Environment.NewLine + "Click on Buy now to purchase the full version");

                        
                    }
                    else
                    {
                        // For example, counter 7 with DFolder "Inbox" gives
                        // "Processing...archive...7 messages processed(Inbox)".
                        string prefixMessage = counter.ToString() + " messages processed";

                        if (DFolder != string.Empty)
                            prefixMessage += "(" + DFolder + ")";

                        txtFolder.Text = "Processing..." + Program.currentFileName + "..." + prefixMessage;
                    }
                }
            }
            catch (Exception err) { try { File.AppendAllText(logFile, err.ToString()); } catch { } }
		}

        delegate void _ShowFolder(string Mess);
        /// <summary>
        /// Shows free-form status text around the current file name and marshals to the UI thread
        /// the same way ShowMessage does, for example "Processing...{archive}...Contacts".
        /// </summary>
        private void ShowFolder(string Mess)
        {
            try
            {
                if (this.txtFolder.InvokeRequired)
                {
                    _ShowFolder e = new _ShowFolder(this.ShowFolder);
                    this.Invoke(e, new Object[] { Mess });
                }
                else
                {
                    txtFolder.Text = "Processing...{" + Program.currentFileName + "}..." + Mess;
                }
            }
            catch (Exception err) { try { File.AppendAllText(logFile, err.ToString()); } catch { } }
        }

        /// <summary>
        /// Opens a CheckQuery dialog modally, so this form waits until that dialog closes.
        /// </summary>
        private void lnkCheckQuery_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			CheckQuery query = new CheckQuery();
			query.ShowDialog();
		}

        /// <summary>
        /// The dialog result is not checked, so after Cancel the three fields take whatever
        /// SelectedPath already held. Logs and exports always share one folder.
        /// </summary>
        private void btnBrowseOutput_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.ShowDialog();
            txtOutput.Text = folderBrowserDialog1.SelectedPath;
            OutputLocationLogs = folderBrowserDialog1.SelectedPath;
            OutputLocation = folderBrowserDialog1.SelectedPath;      
        }

		/// <summary>
		/// Makes toolTip1 show even while the form is inactive.
		/// </summary>
		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			toolTip1.ShowAlways = true;
		}

       
        private void NewExport_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            try
            {
                // Releases the mailbox file the worker may still hold open, so it is not locked
                // after the form closes. A running or paused worker is stopped first, so it no
                // longer reads the file when it is released.
                if (TH != null && TH.IsAlive)
                {
                    // Aborting a suspended thread raises an exception instead of stopping it, so a
                    // paused worker is resumed first.
                    if ((TH.ThreadState & ThreadState.Suspended) != 0)
                        TH.Resume();
                    TH.Abort();
                }
                if (pst != null)
                    pst.Dispose();

            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks for confirmation, with No as the default button, then aborts the worker and closes
        /// the form, which runs NewExport_FormClosing. If no run was started, TH is null, the inner
        /// catch absorbs the failed Abort, and the form still closes.
        /// </summary>
        private void btnStop_Click(object sender, System.EventArgs e)
        {
            try
            {
                DialogResult result = DialogResult.None;
                result = MessageBox.Show("Are you sure that you want to stop the running process and close the export form?", "Stop Process", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.No)
                    return;

                try
                {
                    // On a paused worker this Abort throws and is swallowed here. FormClosing then
                    // resumes the worker and aborts it.
                    TH.Abort();
                }
                catch
                {
                }
                this.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// If no worker exists yet, or it cannot be suspended, the exception skips the button swap
        /// and the UI stays as it was.
        /// </summary>
        private void btnPause_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The worker is frozen wherever it happens to be. Pause hides its own button, and
                // Resume shows in its place.
                TH.Suspend();
                // The block bar replaces the marquee, so the paused state shows no motion.
                pbMarquee.Visible = false;
                pbBlocks.Visible = true;
                btnPause.Visible = false;
                btnResume.Visible = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// If resuming fails, the exception skips the swap and the Resume button stays visible.
        /// </summary>
        private void btnResume_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The frozen worker goes on from where it stopped. Resume hides its own button,
                // and Pause shows again.
                TH.Resume();
                pbMarquee.Visible = true;
                pbBlocks.Visible = false;
                btnResume.Visible = false;
                btnPause.Visible = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adjusts the description and height to Program.outFileType. Only vcf shows the vCard
        /// options panel and makes the form taller. msg gets its own wording, and every other type
        /// shares the CSV wording.
        /// </summary>
        private void EmlExport_Load(object sender, EventArgs e)
        {

            if (Program.outFileType == Program.outFileTypeEnum.vcf.ToString())
            {
                lblText.Text = "All the contacts which are in PST file will get converted into VCF File Format and VCards will get converted accordingly.";
                pnlVCF.Visible = true;
                Size = new System.Drawing.Size(893, 429);
            }
            else if (Program.outFileType == Program.outFileTypeEnum.msg.ToString())
            {
                lblText.Text = "All the contacts which are in PST file will get converted into MSG File Format and MSG files will get converted accordingly.";
                pnlVCF.Visible = false;
                Size = new System.Drawing.Size(893, 300);
            }
            else
            {
                lblText.Text = "All the contacts which are in PST file will get converted into CSV File Format and CSV file will get converted accordingly.";
                pnlVCF.Visible = false;
                Size = new System.Drawing.Size(893, 300);
            }
        }
    }
}
