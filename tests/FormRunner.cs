using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PstMailboxConverter.Tests
{
    /// <summary>
    /// Drives an export form as a user does, and writes the mailboxes that the tests read.
    /// </summary>
    public static class FormRunner
    {
        /// <summary>
        /// Sets the output folder as Browse does, clicks Convert Now, pumps messages until the
        /// worker ends and returns the texts of the message boxes shown, each closed with OK.
        /// </summary>
        public static List<string> Convert(Form form, string outputFolder)
        {
            form.Show();
            SetOutput(form, outputFolder);
            List<string> messages = new List<string>();
            using (System.Windows.Forms.Timer answer = AnswerMessageBoxes(messages, "OK"))
            {
                Field<Button>(form, "btnConvert").PerformClick();
                PumpUntil(() => Field<Thread>(form, "TH") == null || !Field<Thread>(form, "TH").IsAlive);
            }
            return messages;
        }

        public static void SetOutput(Form form, string outputFolder)
        {
            Field<TextBox>(form, "txtOutput").Text = outputFolder;
            SetField(form, "OutputLocationLogs", outputFolder);
            SetField(form, "OutputLocation", outputFolder);
        }

        /// <summary>
        /// While the caller pumps messages, records the text of each message box that opens and
        /// clicks its button with the next of the given texts; the last one answers the rest.
        /// </summary>
        public static System.Windows.Forms.Timer AnswerMessageBoxes(List<string> messages, params string[] buttons)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name == "MessageBoxForm" && x.Visible).ToList())
                {
                    string button = buttons[Math.Min(messages.Count, buttons.Length - 1)];
                    messages.Add(Field<string>(box, "msgbox_text"));
                    box.Controls.OfType<Button>().First(x => x.Text.Replace("&", string.Empty) == button).PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Pumps messages until done; a run that never gets there fails the test after a minute.
        /// </summary>
        public static void PumpUntil(Func<bool> done)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed > TimeSpan.FromMinutes(1))
                    throw new TimeoutException("The form never got there.");
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Application.DoEvents();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static void SetField(object owner, string name, object value)
        {
            owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pmc" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes a mailbox in the stand-in's XML form, with a root folder named Root.
        /// </summary>
        public static string WriteMailbox(string folder, string name, params XElement[] folders)
        {
            string path = Path.Combine(folder, name);
            new XElement("mailbox", new XAttribute("DisplayName", "Root"), new XAttribute("ContainerClass", string.Empty), folders).Save(path);
            return path;
        }

        public static XElement Folder(string name, string containerClass, params object[] content)
        {
            return new XElement("folder", new XAttribute("DisplayName", name), new XAttribute("ContainerClass", containerClass), content);
        }

        /// <summary>
        /// A message of that class; properties come as name, value pairs.
        /// </summary>
        public static XElement Message(string messageClass, params string[] properties)
        {
            XElement message = new XElement("message", new XAttribute("MessageClass", messageClass));
            for (int i = 0; i < properties.Length; i += 2)
                message.Add(new XElement(properties[i], properties[i + 1]));
            return message;
        }

        /// <summary>
        /// The text of an Outlook .msg file, a compound file whose strings are UTF-16.
        /// </summary>
        public static string MsgText(string path)
        {
            byte[] msg = File.ReadAllBytes(path);
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, msg.Take(4));
            return Encoding.Unicode.GetString(msg) + Encoding.Unicode.GetString(msg, 1, msg.Length - 1);
        }

        public static string[] Files(string folder, string pattern)
        {
            return Directory.GetFiles(folder, pattern, SearchOption.AllDirectories).Select(x => x.Substring(folder.Length + 1)).OrderBy(x => x).ToArray();
        }
    }
}
