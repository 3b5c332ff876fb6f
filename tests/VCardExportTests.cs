/*
 * Checks the contacts export in its vcf, single-file vcf, msg and csv modes, plus name fallback,
 * the trial cap and failing inputs. Run opens the contacts form on a mailbox built by Contacts,
 * ticks the named radio buttons and converts into a new folder. The output is then read back as
 * text. Files are named after the mailbox ("mail.pst" becomes "mailpst") and the folder, and
 * distribution lists are never exported.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;
using static PstMailboxConverter.Tests.FormRunner;

namespace PstMailboxConverter.Tests
{
    public class VCardExportTests
    {
        /// <summary>
        /// Ann fills most card fields, and her company name and notes carry a comma and a line
        /// break so the escaping rules are tested.
        /// </summary>
        static readonly XElement Ann = Message("IPM.Contact", "DisplayName", "Ann Lee", "GivenName", "Ann", "Surname", "Lee",
            "CompanyName", "Acme, Ltd", "Email1", "ann@example.com", "Email2", "lee@example.org",
            "BusinessTelephoneNumber", "+44 20 7946 0018", "HomeStreet", "1 Elm Road", "HomeCity", "Leeds",
            "WorkCity", "London", "Notes", "First line\r\nsecond line");
        static readonly XElement Bob = Message("IPM.Contact", "DisplayName", "Bob Stone", "Email1", "bob@example.com");
        static readonly XElement Team = Message("IPM.DistList", "DisplayName", "Team");

        /// <summary>
        /// Runs the contacts form on the mailbox with the radio buttons named picked.
        /// </summary>
        static void Run(string outFileType, string output, string mailbox, params string[] choices)
        {
            using (Form form = Program.CreateForm(new[] { "contacts", outFileType, mailbox }))
            {
                foreach (string choice in choices)
                    Field<RadioButton>(form, choice).Checked = true;
                Convert(form, output);
            }
        }

        static string Contacts(params XElement[] contacts)
        {
            // An empty calendar folder sits beside the contacts, so a contact export has to skip
            // it.
            return WriteMailbox(NewFolder(), "mail.pst", Folder("Contacts", "IPF.Contact", contacts), Folder("Calendar", "IPF.Appointment"));
        }

        [Fact]
        public void ContactsBecomeOneVCardEach()
        {
            string output = NewFolder();

            Run("vcf", output, Contacts(Ann, Team, Bob), "rdVersion2");

            // Team is skipped, and the numbering counts only written cards: Bob is the third
            // message but gets _2.
            Assert.Equal(new[] { "mailpst/Contacts/Ann Lee_1.vcf", "mailpst/Contacts/Bob Stone_2.vcf" }, Files(output, "*.vcf"));
            string card = File.ReadAllText(Path.Combine(output, "mailpst/Contacts/Ann Lee_1.vcf"));
            Assert.StartsWith("BEGIN:VCARD\r\nVERSION:2.1\r\n", card);
            Assert.Contains("N:Lee;Ann;;;\r\n", card);
            Assert.Contains("FN:Ann Lee\r\n", card);
            Assert.Contains("ORG:Acme, Ltd;\r\n", card);
            Assert.Contains("TEL;WORK;VOICE:+44 20 7946 0018\r\n", card);
            Assert.Contains("ADR;HOME:;;1 Elm Road;Leeds;;;\r\n", card);
            Assert.Contains("ADR;WORK:;;;London;;;\r\n", card);
            Assert.Contains("EMAIL;PREF;INTERNET:ann@example.com\r\n", card);
            Assert.Contains("EMAIL;INTERNET:lee@example.org\r\n", card);
            // The note's CR LF is written in quoted-printable as =0D=0A.
            Assert.Contains("NOTE;ENCODING=QUOTED-PRINTABLE:First line=0D=0Asecond line\r\n", card);
            Assert.EndsWith("END:VCARD\r\n", card);
        }

        [Fact]
        public void ContactsBecomeOneSingleVCardFileAMailbox()
        {
            string output = NewFolder();
            string first = WriteMailbox(NewFolder(), "mail.pst", Folder("Contacts", "IPF.Contact", Ann, Team), Folder("Friends", "IPF.Contact", Bob));
            using (Form form = Program.CreateForm(new[] { "contacts", "vcf", first, Contacts(Message("IPM.Contact", "DisplayName", "Cy Ray")) }))
            {
                Field<RadioButton>(form, "rdSingle").Checked = true;
                Convert(form, output);
            }

            // One single_VCF file per mailbox with a three-hex-digit suffix. The first mailbox
            // merges its Contacts and Friends folders.
            Assert.All(Files(output, "*.vcf"), x => Assert.Matches("^single_VCF_[0-9a-f]{3}\\.vcf$", x));
            // Sorting by length puts the one-card file first.
            string[] texts = Files(output, "*.vcf").Select(x => File.ReadAllText(Path.Combine(output, x))).OrderBy(x => x.Length).ToArray();
            Assert.Equal(2, texts.Length);
            Assert.Equal(1, Count(texts[0], "BEGIN:VCARD"));
            Assert.Contains("FN:Cy Ray", texts[0]);
            Assert.Equal(2, Count(texts[1], "BEGIN:VCARD"));
            Assert.Equal(1, Count(texts[1], "FN:Ann Lee"));
            Assert.Equal(1, Count(texts[1], "FN:Bob Stone"));
            // Single files carry version 3.0 cards even though no version was picked.
            Assert.Equal(2, Count(texts[1], "VERSION:3.0"));
        }

        static int Count(string text, string part)
        {
            // Splitting on the part gives one more piece than there are occurrences: "xAyAz" split
            // on "A" is three pieces, so the count is 2.
            return text.Split(new[] { part }, System.StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void ContactsBecomeOutlookMsgContacts()
        {
            string output = NewFolder();

            Run("msg", output, Contacts(Ann, Team, Bob));

            Assert.Equal(new[] { "mailpst/Contacts/Ann Lee_1.msg", "mailpst/Contacts/Bob Stone_2.msg" }, Files(output, "*.msg"));
            string text = MsgText(Path.Combine(output, "mailpst/Contacts/Ann Lee_1.msg"));
            Assert.Contains("IPM.Contact", text);
            Assert.Contains("ann@example.com", text);
            Assert.Contains("Leeds", text);
        }

        [Fact]
        public void ContactsBecomeOneCsvTableAMailbox()
        {
            string output = NewFolder();

            Run("csv", output, Contacts(Ann, Team, Bob, Message("IPM.Contact", "DisplayName", "Cy \"Sandy\" Ray")));

            string csv = Files(output, "*.csv").Single();
            // One table per folder: the folder path plus two hex digits.
            Assert.Matches("^mailpst/Contacts[0-9a-f]{2}\\.csv$", csv);
            string[] rows = File.ReadAllText(Path.Combine(output, csv)).Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            // A header plus Ann, Bob and Cy. Team is dropped.
            Assert.Equal(4, rows.Length);
            // Splitting on "\",\"" gives 34 pieces per row, which only holds if values contain no
            // such sequence. This is why the comma in "Acme, Ltd" must be gone.
            Assert.All(rows, x => Assert.Equal(34, x.Split(new[] { "\",\"" }, System.StringSplitOptions.None).Length));
            Assert.StartsWith("\"Display Name\",\"First Name\",", rows[0]);
            Assert.StartsWith("\"Ann Lee\",\"Ann\",\"\",\"\",\"Lee\",", rows[1]);
            Assert.Contains("\"Acme Ltd\"", rows[1]);
            Assert.EndsWith("\"First linesecond line\"", rows[1]);
            Assert.StartsWith("\"Bob Stone\",", rows[2]);
            // The embedded quotes in Cy's name are doubled, in CSV style.
            Assert.StartsWith("\"Cy \"\"Sandy\"\" Ray\",\"\",", rows[3]);
        }

        [Fact]
        public void VersionLineIsRewrittenFromTheSaved21Card()
        {
            string mailbox = Contacts(Ann);
            string[] versions = { "rdVersion2", "rdVersion3", "rdVersion4" };
            string[][] cards = versions.Select(version =>
            {
                string output = NewFolder();
                Run("vcf", output, mailbox, version);
                return File.ReadAllLines(Path.Combine(output, "mailpst/Contacts/Ann Lee_1.vcf"));
            }).ToArray();

            Assert.Equal("VERSION:2.1", cards[0][1]);
            // The 3.0 and 4.0 cards match the 2.1 card line for line except for the version line
            // itself.
            Assert.Equal(cards[0].Select(x => x == "VERSION:2.1" ? "VERSION:3.0" : x), cards[1]);
            Assert.Equal(cards[0].Select(x => x == "VERSION:2.1" ? "VERSION:4.0" : x), cards[2]);
        }

        [Fact]
        public void FileNameFallsBackFromDisplayNameToGivenMiddleAndSurname()
        {
            string output = NewFolder();

            Run("vcf", output, Contacts(
                Message("IPM.Contact", "GivenName", "Ann", "Surname", "Lee"),
                Message("IPM.Contact", "MiddleName", "J", "Surname", "Stone"),
                Message("IPM.Contact", "Surname", "Ray"),
                Message("IPM.Contact", "DisplayName", " ", "GivenName", "Kim"),
                Message("IPM.Contact")), "rdVersion2");

            // Fallback goes from given name to middle name to surname. A blank display name gives
            // only the counter, as in 4, even when a given name is present, and an empty contact
            // gives 5.
            Assert.Equal(new[] { "mailpst/Contacts/4.vcf", "mailpst/Contacts/5.vcf", "mailpst/Contacts/Ann_1.vcf", "mailpst/Contacts/J_2.vcf", "mailpst/Contacts/Ray_3.vcf" }, Files(output, "*.vcf"));
        }

        [Fact]
        public void TrialWritesAtMost25Files()
        {
            string output = NewFolder();

            Run("vcf", output, Contacts(Enumerable.Range(1, 30).Select(x => Message("IPM.Contact", "DisplayName", "C" + x)).ToArray()), "rdVersion2");

            Assert.Equal(25, Files(output, "*.vcf").Length);
        }

        [Fact]
        public void ConvertWithoutOutputFolderAsksForOneAndWritesNothing()
        {
            string mailbox = Contacts(Ann);
            using (Form form = Program.CreateForm(new[] { "contacts", "vcf", mailbox }))
            {
                Assert.Equal(new[] { "Please select output location." }, Convert(form, string.Empty));
                // TH staying null shows that no worker thread was started.
                Assert.Null(Field<System.Threading.Thread>(form, "TH"));
            }
        }

        [Fact]
        public void MailboxThatDoesNotOpenIsLoggedAndTheNextIsExported()
        {
            string broken = Path.Combine(NewFolder(), "broken.pst");
            File.WriteAllText(broken, "not a mailbox");
            string spoiled = WriteMailbox(NewFolder(), "spoiled.pst", Folder("Contacts", "IPF.Contact", Bob));
            string output = NewFolder();

            using (Form form = Program.CreateForm(new[] { "contacts", "vcf", broken, spoiled, Contacts(Ann) }))
            {
                // The spoiled file was a valid mailbox when CreateForm read its folders, and it is
                // overwritten so that opening fails only during Convert.
                File.WriteAllText(spoiled, "not a mailbox");
                Convert(form, output);
                Assert.True(Field<Button>(form, "btnConvert").Enabled);
            }

            Assert.Equal(new[] { "mailpst/Contacts/Ann Lee_1.vcf" }, Files(output, "*.vcf"));
            // Both failures end up in the single log file as XmlException, and Bob from the
            // spoiled file is not exported.
            Assert.Contains("XmlException", File.ReadAllText(Directory.GetFiles(output, "LogFile*.txt").Single()));
        }
    }
}
