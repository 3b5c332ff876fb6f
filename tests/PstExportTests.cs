/*
 * Checks the full-mailbox copy to a new .pst. Every test converts a generated mailbox with mixed
 * folder types, then reads the copy back with Aspose's PersonalStorage and flattens it into folder
 * paths and item classes. Run tweaks the static folder selection and the Ignore Empty Folders box
 * before converting, and afterwards restores the static ignoreEmpty flag. The assertions cover
 * which items and folders survive, the trial limit, and how an unreadable input file is reported.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aspose.Email.Storage.Pst;
using Xunit;
using static PstMailboxConverter.Tests.FormRunner;

namespace PstMailboxConverter.Tests
{
    public class PstExportTests
    {
        static string Mailbox()
        {
            // Calendar holds a note and Contacts a distribution list, and the expected copy drops
            // both. Archive has no items, so it exercises the ignore-empty option.
            return WriteMailbox(NewFolder(), "mail.pst",
                Folder("Calendar", "IPF.Appointment", Message("IPM.Appointment", "Subject", "Team meeting"), Message("IPM.Note", "Subject", "Not an appointment")),
                Folder("Contacts", "IPF.Contact", Message("IPM.Contact", "DisplayName", "Ann Lee"), Message("IPM.DistList", "DisplayName", "Team")),
                Folder("Tasks", "IPF.Task", Message("IPM.Task", "Subject", "Report")),
                Folder("Journal", "IPF.Journal", Message("IPM.Activity", "Subject", "Call")),
                Folder("SENT items", "IPF.Note", Message("IPM.Note", "Subject", "Hello"), Message("IPM.Note", "Subject", "Invoice")),
                Folder("Archive", "IPF.Note"));
        }

        /// <summary>
        /// Runs the copy form with Ignore Empty Folders set as given, after leaving out the
        /// unselected folders, and returns the message boxes and the copy that was written.
        /// </summary>
        static List<string> Run(string output, string mailbox, bool ignoreEmpty, params string[] unselected)
        {
            try
            {
                using (Form form = Program.CreateForm(new[] { "all", "pst", mailbox }))
                {
                    // CreateForm fills the static arrSelectedFolders, so folders are removed after
                    // it runs and before Convert. Paths here are source paths, such as
                    // "\\Root\\Tasks".
                    Program.arrSelectedFolders.RemoveAll(x => unselected.Contains(x.NodeFullPath));
                    Field<CheckBox>(form, "chkIgnoreEmpty").Checked = ignoreEmpty;
                    return Convert(form, output);
                }
            }
            finally
            {
                // Program.ignoreEmpty is static and outlives the form, so it is reset even if
                // Convert throws; otherwise a later test would start with an unticked value.
                Program.ignoreEmpty = true;
            }
        }

        /// <summary>
        /// Each folder of the copy as its path, followed by the class of each of its items.
        /// </summary>
        static List<string> Copy(string output)
        {
            List<string> tree = new List<string>();
            // The copy is the one file named mail_ plus two characters; Single throws if there are
            // none or several.
            using (PersonalStorage pst = PersonalStorage.FromFile(Directory.GetFiles(output, "mail_??.pst").Single()))
                Walk(pst.RootFolder, tree);
            return tree;
        }

        /// <summary>
        /// Depth-first walk: a folder's path, then each of its items indented by two spaces, then
        /// its subfolders. Item lines can therefore be counted by their leading spaces.
        /// </summary>
        static void Walk(FolderInfo folder, List<string> tree)
        {
            tree.Add(folder.RetrieveFullPath());
            tree.AddRange(folder.GetContents().Select(x => "  " + x.MessageClass));
            foreach (FolderInfo subFolder in folder.GetSubFolders())
                Walk(subFolder, tree);
        }

        [Fact]
        public void SelectedFoldersAreCopiedIntoANewPst()
        {
            string output = NewFolder();
            List<string> status = new List<string>();
            List<string> messages;
            using (Form form = Program.CreateForm(new[] { "all", "pst", Mailbox() }))
            {
                TextBox txtFolder = Field<TextBox>(form, "txtFolder");
                txtFolder.TextChanged += delegate { status.Add(txtFolder.Text); };
                messages = Convert(form, output);
            }

            // The source root lands under the copy's own root as "\\Root\\Root". "SENT items"
            // comes out as "Sent Items", and both off-class items are missing.
            Assert.Equal(new[] { "\\Root", "\\Root\\Root",
                "\\Root\\Root\\Calendar", "  IPM.Appointment",
                "\\Root\\Root\\Contacts", "  IPM.Contact",
                "\\Root\\Root\\Tasks", "  IPM.Task",
                "\\Root\\Root\\Journal", "  IPM.Activity",
                "\\Root\\Root\\Sent Items", "  IPM.Note", "  IPM.Note" }, Copy(output));
            using (PersonalStorage pst = PersonalStorage.FromFile(Directory.GetFiles(output, "mail_??.pst").Single()))
            {
                FolderInfo calendar = pst.RootFolder.GetSubFolder("Root", false).GetSubFolder("Calendar", false);
                // The appointment is read back to show that content, not just the class, was
                // copied.
                Aspose.Email.Mapi.MapiCalendar appointment = (Aspose.Email.Mapi.MapiCalendar)pst.ExtractMessage(calendar.GetContents()[0]).ToMapiMessageItem();
                Assert.Equal("Team meeting", appointment.Subject);
            }
            Assert.Equal(new[] { Program.MESS }, messages);
            // 6 is the count of copied items: one each from Calendar, Contacts, Tasks and Journal,
            // plus two from SENT items.
            Assert.Contains("Processing...{mail.pst}...Total messages processed:- 6 [SENT items]", status);
            Assert.Single(Directory.GetFiles(output, "LogFile_??.txt"));
        }

        [Fact]
        public void EmptyFolderIsCopiedOnlyWhenIgnoreEmptyFoldersIsUnticked()
        {
            string mailbox = Mailbox();
            string ticked = NewFolder();
            string unticked = NewFolder();

            Run(ticked, mailbox, true);
            Run(unticked, mailbox, false);

            Assert.DoesNotContain("\\Root\\Root\\Archive", Copy(ticked));
            Assert.Contains("\\Root\\Root\\Archive", Copy(unticked));
        }

        [Fact]
        public void FolderThatIsNotSelectedIsNotCopied()
        {
            string output = NewFolder();

            Run(output, Mailbox(), true, "\\Root\\Tasks");

            Assert.DoesNotContain("\\Root\\Root\\Tasks", Copy(output));
            Assert.Contains("\\Root\\Root\\Journal", Copy(output));
        }

        [Fact]
        public void TrialCopiesAtMost25Items()
        {
            string output = NewFolder();
            // Thirty items in the source against a limit of 25, so the cap has to cut across
            // folders.
            string mailbox = WriteMailbox(NewFolder(), "mail.pst",
                Folder("Inbox", "IPF.Note", Enumerable.Range(1, 20).Select(x => Message("IPM.Note", "Subject", "M" + x))),
                Folder("Tasks", "IPF.Task", Enumerable.Range(1, 10).Select(x => Message("IPM.Task", "Subject", "T" + x))));

            Run(output, mailbox, true);

            Assert.Equal(25, Copy(output).Count(x => x.StartsWith("  ")));
        }

        [Fact]
        public void FileThatIsNotAMailboxShowsItsErrorAndTheNextFileIsCopied()
        {
            string broken = Path.Combine(NewFolder(), "notes.pst");
            // The broken file is well-formed text but not a mailbox, so it is rejected with a
            // message and the run moves on instead of stopping.
            File.WriteAllText(broken, "<notes />");
            string output = NewFolder();
            List<string> messages;
            using (Form form = Program.CreateForm(new[] { "all", "pst", broken, Mailbox() }))
            {
                messages = Convert(form, output);
                Assert.Equal("All files processed", Field<TextBox>(form, "txtFolder").Text);
                // Once all files are done, the form is ready for another run.
                Assert.True(Field<Button>(form, "btnConvert").Enabled);
            }

            Assert.Contains("is not a mailbox", messages[0]);
            Assert.Equal(Program.MESS, messages[1]);
            Assert.Contains("\\Root\\Root\\Sent Items", Copy(output));
        }
    }
}
