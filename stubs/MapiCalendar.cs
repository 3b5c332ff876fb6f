// Stand-in for the appointment part of Aspose.Email (Aspose.Email.Mapi.MapiCalendar and
// Aspose.Email.Calendar), which needs a paid licence. An appointment saves as an iCalendar
// (RFC 5545) file with one VEVENT.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Aspose.Email.Calendar;

namespace Aspose.Email.Calendar
{
    public enum AppointmentSaveFormat
    {
        Ics
    }
}

namespace Aspose.Email.Mapi
{
    public class MapiCalendar : MapiMessage
    {
        internal MapiCalendar(MapiMessage message) : base(message) { }

        public string Subject { get { return Get("Subject"); } }
        public string Body { get { return Get("Body"); } }

        /// <summary>
        /// The format argument is ignored in this stub, which always writes an iCalendar file,
        /// unlike Aspose.Email, whose AppointmentSaveFormat can also save an appointment as an
        /// Outlook .msg file.
        /// </summary>
        public void Save(string fileName, AppointmentSaveFormat format)
        {
            StringBuilder ics = new StringBuilder();
            ics.Append("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//PstMailboxConverter//Aspose.Email stand-in//EN\r\n");
            ics.Append("BEGIN:VEVENT\r\nUID:" + Guid.NewGuid().ToString() + "\r\n");
            ics.Append("DTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'") + "\r\n");
            AppendDate(ics, "DTSTART", Get("StartDate"));
            AppendDate(ics, "DTEND", Get("EndDate"));
            AppendText(ics, "SUMMARY", Subject);
            AppendText(ics, "DESCRIPTION", Body);
            AppendText(ics, "LOCATION", Get("Location"));
            ics.Append("END:VEVENT\r\nEND:VCALENDAR\r\n");
            File.WriteAllText(fileName, ics.ToString());
        }

        static void AppendDate(StringBuilder ics, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                ics.Append(name + ":" + DateTime.Parse(value, CultureInfo.InvariantCulture).ToString("yyyyMMdd'T'HHmmss") + "\r\n");
        }

        /// <summary>
        /// Writes a TEXT property, escaped as RFC 5545 says: backslash, semicolon, comma and line
        /// breaks.
        /// </summary>
        static void AppendText(StringBuilder ics, string name, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            value = value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\r", "\\n").Replace("\n", "\\n");
            ics.Append(name + ":" + value + "\r\n");
        }
    }
}
