using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static PstMailboxConverter.Tests.FormRunner;

namespace PstMailboxConverter.Tests
{
    public class ICSExportTests
    {
        /// <summary>
        /// Returns the texts of the message boxes the run showed. The form is disposed once Convert
        /// returns.
        /// </summary>
        static List<string> Run(string outFileType, string output, params string[] mailboxes)
        {
            using (Form form = Program.CreateForm(new[] { "calendars", outFileType }.Concat(mailboxes).ToArray()))
                return Convert(form, output);
        }

        static System.Xml.Linq.XElement Appointment(string subject)
        {
            return Message("IPM.Appointment", "Subject", subject);
        }

        [Fact]
        public void AppointmentsBecomeIcsFilesAndOtherItemsAreSkipped()
        {
            string dir = NewFolder();
            // The note is not an appointment and is not counted, so the subject-less appointment
            // gets number 2 and a file named by its number only. The first appointment is named by
            // its subject with the comma dropped, plus "_1".
            string mailbox = WriteMailbox(dir, "mail.pst", Folder("Calendar", "IPF.Appointment",
                Message("IPM.Appointment", "Subject", "Team, meeting", "Body", "Plan; then lunch", "Location", "Room 4",
                    "StartDate", "2026-01-05T09:00:00", "EndDate", "2026-01-05T10:00:00"),
                Message("IPM.Note", "Subject", "Not an appointment"),
                Message("IPM.Appointment", "Location", "Nowhere")));
            string output = NewFolder();
            List<string> status = new List<string>();
            using (Form form = Program.CreateForm(new[] { "calendars", "ics", mailbox }))
            {
                TextBox txtFolder = Field<TextBox>(form, "txtFolder");
                // Records every status text the form shows during the run, in order, so both the
                // interim and the final text can be checked.
                txtFolder.TextChanged += delegate { status.Add(txtFolder.Text); };
                Convert(form, output);

                // Once the worker ends, the form must enable the Convert button and the output box
                // again.
                Assert.True(Field<Button>(form, "btnConvert").Enabled);
                Assert.True(Field<TextBox>(form, "txtOutput").Enabled);
            }

            Assert.Equal(new[] { "mailpst/Calendar/2.ics", "mailpst/Calendar/Team meeting_1.ics" }, Files(output, "*.ics"));
            string ics = File.ReadAllText(Path.Combine(output, "mailpst/Calendar/Team meeting_1.ics"));
            Assert.Contains("BEGIN:VEVENT\r\n", ics);
            // A comma in the summary and a semicolon in the description are written escaped with a
            // backslash, as iCalendar text needs. The dates go from "2026-01-05T09:00:00" to the
            // basic form "20260105T090000".
            Assert.Contains("SUMMARY:Team\\, meeting\r\n", ics);
            Assert.Contains("DESCRIPTION:Plan\\; then lunch\r\n", ics);
            Assert.Contains("LOCATION:Room 4\r\n", ics);
            Assert.Contains("DTSTART:20260105T090000\r\n", ics);
            Assert.Contains("DTEND:20260105T100000\r\n", ics);
            // The status names the mailbox without its extension and counts only the converted
            // appointments. The output folder "mailpst" is the file name with its dot removed.
            Assert.Contains("Processing...mail...2 Messages Processed", status);
            Assert.Equal("All messages processed", status.Last());
            string log = File.ReadAllText(Directory.GetFiles(output, "LogFile*.txt").Single());
            // The skipped note leaves an InvalidCastException entry in the single LogFile*.txt
            // written to the output folder.
            Assert.Contains("InvalidCastException", log);
        }

        [Fact]
        public void AppointmentsBecomeMsgMailsWithSubjectAndBody()
        {
            string mailbox = WriteMailbox(NewFolder(), "mail.pst", Folder("Calendar", "IPF.Appointment",
                Message("IPM.Appointment", "Subject", "Team meeting", "Body", "Bring the plan")));
            string output = NewFolder();
            // With "msg" output, CreateForm still picks ICSExport, and the appointment is saved as
            // a mail message whose .msg carries the class IPM.Note.
            using (Form form = Program.CreateForm(new[] { "calendars", "msg", mailbox }))
            {
                Convert(form, output);
                Assert.StartsWith("All the calendar items", Field<Label>(form, "lblText").Text);
            }

            Assert.Equal(new[] { "mailpst/Calendar/Team meeting_1.msg" }, Files(output, "*.msg"));
            string text = MsgText(Path.Combine(output, "mailpst/Calendar/Team meeting_1.msg"));
            Assert.Contains("IPM.Note", text);
            Assert.Contains("Team meeting", text);
            Assert.Contains("Bring the plan", text);
        }

        [Fact]
        public void OnlySelectedCalendarFoldersAreExported()
        {
            string mailbox = WriteMailbox(NewFolder(), "mail.pst",
                Folder("Calendar", "IPF.Appointment", Appointment("Picked")),
                Folder("Holidays", "IPF.Appointment", Appointment("Not picked")),
                Folder("Notes", "IPF.Note", Appointment("Not a calendar folder")));
            string output = NewFolder();
            using (Form form = Program.CreateForm(new[] { "calendars", "ics", mailbox }))
            {
                // Holidays is dropped from the selection after CreateForm has selected every
                // folder. Notes stays selected and holds an appointment, yet gives no file,
                // because its container class is not a calendar one.
                Program.arrSelectedFolders.RemoveAll(x => x.NodeFullPath == "\\Root\\Holidays");
                Convert(form, output);
            }

            Assert.Equal(new[] { "mailpst/Calendar/Picked_1.ics" }, Files(output, "*.ics"));
        }

        [Fact]
        public void EmptyCalendarFolderGetsAFolderOnlyWhenEmptyFoldersAreNotIgnored()
        {
            string mailbox = WriteMailbox(NewFolder(), "mail.pst", Folder("Calendar", "IPF.Appointment"));
            string ignored = NewFolder();
            string kept = NewFolder();

            Run("ics", ignored, mailbox);
            // ignoreEmpty is static, so it is set back to true in finally to keep later tests on
            // the default.
            Program.ignoreEmpty = false;
            try
            {
                Run("ics", kept, mailbox);
            }
            finally
            {
                Program.ignoreEmpty = true;
            }

            Assert.False(Directory.Exists(Path.Combine(ignored, "mailpst")));
            Assert.True(Directory.Exists(Path.Combine(kept, "mailpst/Calendar")));
        }

        [Fact]
        public void TrialWritesAtMost25Files()
        {
            // 20 + 10 = 30 appointments in two folders; the trial cap of 25 applies to the whole
            // run, not to each folder.
            string mailbox = WriteMailbox(NewFolder(), "mail.pst",
                Folder("Calendar", "IPF.Appointment", Enumerable.Range(1, 20).Select(x => Appointment("A" + x))),
                Folder("More", "IPF.Appointment", Enumerable.Range(1, 10).Select(x => Appointment("B" + x))));
            string output = NewFolder();

            Run("ics", output, mailbox);

            Assert.Equal(25, Files(output, "*.ics").Length);
        }

        [Fact]
        public void ConvertWithoutOutputFolderAsksForOneAndWritesNothing()
        {
            string dir = NewFolder();
            string mailbox = WriteMailbox(dir, "mail.pst", Folder("Calendar", "IPF.Appointment", Appointment("A")));

            // With no output folder, the only message box asks for one, and nothing is written:
            // the mailbox's folder still holds just the mailbox.
            Assert.Equal(new[] { "Please select output location." }, Run("ics", string.Empty, mailbox));
            Assert.Equal(new[] { "mail.pst" }, Files(dir, "*"));
        }

        [Fact]
        public void MailboxThatDoesNotOpenIsLoggedAndTheNextIsExported()
        {
            string dir = NewFolder();
            string mailbox = WriteMailbox(dir, "mail.pst", Folder("Calendar", "IPF.Appointment", Appointment("A")));
            string spoiled = WriteMailbox(dir, "spoiled.pst", Folder("Calendar", "IPF.Appointment", Appointment("B")));
            string broken = Path.Combine(dir, "broken.pst");
            File.WriteAllText(broken, "not a mailbox");
            string output = NewFolder();

            // broken.pst already fails inside CreateForm, so it is only printed and has no
            // folders. spoiled.pst opens there and its folders are selected; it is then
            // overwritten, so it fails during Convert, which logs an XmlException and still
            // exports mail.pst.
            using (Form form = Program.CreateForm(new[] { "calendars", "ics", broken, spoiled, mailbox }))
            {
                File.WriteAllText(spoiled, "not a mailbox");
                Convert(form, output);
            }

            Assert.Equal(new[] { "mailpst/Calendar/A_1.ics" }, Files(output, "*.ics"));
            Assert.Contains("XmlException", File.ReadAllText(Directory.GetFiles(output, "LogFile*.txt").Single()));
        }
    }
}
