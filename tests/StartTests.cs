/*
 * Checks that CreateForm picks the form type from the first argument, and that it fills Program's
 * static file list, folder selection and output type. Every folder of the mailbox, root included,
 * is selected in depth-first order and tagged with its file. A "csv" contacts request still gets
 * the vCard form.
 */
using System.Linq;
using Xunit;
using static PstMailboxConverter.Tests.FormRunner;

namespace PstMailboxConverter.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartPicksTheFormForTheOutputAndSelectsEveryFolder()
        {
            string mailbox = WriteMailbox(NewFolder(), "mail.pst",
                Folder("Calendar", "IPF.Appointment", Folder("Work", "IPF.Appointment")),
                Folder("Contacts", "IPF.Contact"));

            Assert.IsType<ICSExport>(Program.CreateForm(new[] { "calendars", "ics", mailbox }));
            Assert.Equal(new[] { mailbox }, Program.arrFiles);
            Assert.Equal(new[] { "\\Root", "\\Root\\Calendar", "\\Root\\Calendar\\Work", "\\Root\\Contacts" }, Program.arrSelectedFolders.Select(x => x.NodeFullPath));
            Assert.All(Program.arrSelectedFolders, x => Assert.Equal(mailbox, x.FileName));
            Assert.Equal("ics", Program.outFileType);

            Assert.IsType<VCardExport>(Program.CreateForm(new[] { "contacts", "csv", mailbox }));
            Assert.IsType<PstExport>(Program.CreateForm(new[] { "all", "pst", mailbox }));
        }
    }
}
