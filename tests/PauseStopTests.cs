/*
 * Drives the converter forms through pause, resume, stop and close while a conversion runs on its
 * worker thread, for calendar, contact and copy output. Each test builds a fresh
 * five-item-per-folder mailbox with Start, then hooks the status box so a button is clicked at a
 * chosen item count. PauseAtFirstItem waits until the worker thread reports Suspended, and Written
 * measures progress on disk. The assertions compare that on-disk count before and after each
 * action, and check which buttons are visible.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static PstMailboxConverter.Tests.FormRunner;

namespace PstMailboxConverter.Tests
{
    public class PauseStopTests
    {
        static Form Start(string outType, string outFileType)
        {
            // Ten items in all: five appointments and five contacts, so calendar and contact runs
            // each export five and a full copy carries ten.
            string mailbox = WriteMailbox(NewFolder(), "mail.pst",
                Folder("Calendar", "IPF.Appointment", Enumerable.Range(1, 5).Select(x => Message("IPM.Appointment", "Subject", "A" + x))),
                Folder("Contacts", "IPF.Contact", Enumerable.Range(1, 5).Select(x => Message("IPM.Contact", "DisplayName", "C" + x))));
            return Program.CreateForm(new[] { outType, outFileType, mailbox });
        }

        /// <summary>
        /// The items written so far: files for ICS and vCards, messages in the copy for PST.
        /// </summary>
        static int Written(string output)
        {
            // Log files share the output folder, so they are left out of the count.
            string[] files = Directory.GetFiles(output, "*", SearchOption.AllDirectories).Where(x => !x.Contains("LogFile")).ToArray();
            // A copy is written as a single .pst whose text holds one "<message" per item.
            // Splitting text containing three of them yields four pieces, so the count is 3.
            if (files.Length == 1 && files[0].EndsWith(".pst"))
                return File.ReadAllText(files[0]).Split(new[] { "<message" }, System.StringSplitOptions.None).Length - 1;
            return files.Length;
        }

        /// <summary>
        /// Clicks the named button of the form the first time the status line counts that many
        /// items, while the worker waits for the status line.
        /// </summary>
        static void ClickAtCount(Form form, string button, int count)
        {
            TextBox txtFolder = Field<TextBox>(form, "txtFolder");
            bool clicked = false;
            // The handler has to be attached before Convert is clicked so that it sees the first
            // status update. The clicked flag makes each registration fire once, even though the
            // same count can show up in several later updates.
            txtFolder.TextChanged += delegate
            {
                // \b stops a count of 1 from matching inside "11 [" or "21 Messages Processed".
                // Both status forms are accepted: "N Messages Processed" and "N [folder]".
                if (!clicked && Regex.IsMatch(txtFolder.Text, "\\b" + count + " (Messages Processed|\\[)"))
                {
                    clicked = true;
                    Field<Button>(form, button).PerformClick();
                }
            };
        }

        /// <summary>
        /// Converts into output, clicks Pause when the first item is counted and returns the
        /// worker once it is suspended.
        /// </summary>
        static Thread PauseAtFirstItem(Form form, string output)
        {
            ClickAtCount(form, "btnPause", 1);
            form.Show();
            SetOutput(form, output);
            Field<Button>(form, "btnConvert").PerformClick();
            // The worker thread is read from the form's TH field, which Convert has just filled.
            Thread worker = Field<Thread>(form, "TH");
            PumpUntil(() => (worker.ThreadState & ThreadState.Suspended) != 0);
            return worker;
        }

        [Theory]
        [InlineData("calendars", "ics")]
        [InlineData("contacts", "vcf")]
        [InlineData("all", "pst")]
        public void PausedRunWritesNothingUntilResumeThenFinishes(string outType, string outFileType)
        {
            string output = NewFolder();
            using (Form form = Start(outType, outFileType))
            {
                Button btnPause = Field<Button>(form, "btnPause");
                Button btnResume = Field<Button>(form, "btnResume");
                List<string> messages = new List<string>();
                using (System.Windows.Forms.Timer answer = AnswerMessageBoxes(messages, "OK"))
                {
                    Thread worker = PauseAtFirstItem(form, output);

                    int written = Written(output);
                    string status = Field<TextBox>(form, "txtFolder").Text;
                    // With an always-true condition, each call simply lets the form process queued
                    // work. The two asserts after the loop show that during this time no file was
                    // written and the status text did not move.
                    for (int i = 0; i < 50; i++)
                        PumpUntil(() => true);
                    Assert.Equal(written, Written(output));
                    Assert.Equal(status, Field<TextBox>(form, "txtFolder").Text);
                    Assert.False(btnPause.Visible);
                    Assert.True(btnResume.Visible);
                    // Pause and Resume occupy the same spot on the same parent, so only the
                    // visible one can be clicked.
                    Assert.Equal(btnPause.Parent, btnResume.Parent);
                    Assert.Equal(btnPause.Location, btnResume.Location);

                    btnResume.PerformClick();
                    PumpUntil(() => !worker.IsAlive);
                }
                Assert.True(btnPause.Visible);
                Assert.False(btnResume.Visible);
            }
            // Ten for the copy because both folders go into one .pst; five for ics or vcf because
            // only one folder type matches.
            Assert.Equal(outFileType == "pst" ? 10 : 5, Written(output));
        }

        [Theory]
        [InlineData("calendars", "ics")]
        [InlineData("contacts", "vcf")]
        [InlineData("all", "pst")]
        public void StopAsksFirstThenEndsTheRunAndClosesTheForm(string outType, string outFileType)
        {
            string output = NewFolder();
            Form form = Start(outType, outFileType);
            // Stop is clicked twice, at the first and second counted items. The message-box
            // answers "No" then "Yes" decline the first confirmation so the run goes on, and
            // accept the second.
            ClickAtCount(form, "btnStop", 1);
            ClickAtCount(form, "btnStop", 2);
            List<string> messages = new List<string>();
            // Convert is clicked from a timer tick so that it runs inside Application.Run's
            // message loop, where message boxes and status updates can be handled.
            System.Windows.Forms.Timer start = new System.Windows.Forms.Timer { Interval = 20 };
            start.Tick += delegate
            {
                start.Stop();
                SetOutput(form, output);
                Field<Button>(form, "btnConvert").PerformClick();
            };
            start.Start();
            using (System.Windows.Forms.Timer answer = AnswerMessageBoxes(messages, "No", "Yes"))
                Application.Run(form);

            Assert.True(form.IsDisposed);
            PumpUntil(() => !Field<Thread>(form, "TH").IsAlive);
            Assert.Equal(2, messages.Count(x => x.StartsWith("Are you sure that you want to stop")));
            // Stopping at the second item allows at most two items on disk.
            Assert.InRange(Written(output), 0, 2);
        }

        [Theory]
        [InlineData("calendars", "ics")]
        [InlineData("contacts", "vcf")]
        [InlineData("all", "pst")]
        public void ClosingThePausedFormEndsItsRun(string outType, string outFileType)
        {
            string output = NewFolder();
            using (Form form = Start(outType, outFileType))
            {
                Thread worker = PauseAtFirstItem(form, output);

                // Closing while the worker is suspended must still let it end; otherwise PumpUntil
                // would never return.
                form.Close();
                PumpUntil(() => !worker.IsAlive);
            }
            Assert.InRange(Written(output), 0, 2);
        }
    }
}
