// Stand-in for the MAPI message part of Aspose.Email (Aspose.Email.Mapi), which needs a paid
// licence. A message is its MessageClass and a set of named text properties, as the XML mailbox
// of PersonalStorage keeps them. Contacts save as vCard 2.1 text, or as an Outlook .msg through
// the MsgKit package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Aspose.Email.Mapi
{
    public enum ContactSaveFormat
    {
        VCard,
        Msg
    }

    public class MapiMessage
    {
        internal string MessageClass;
        internal Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// Both constructors are internal, so in this stub a message can only be built from a
        /// mailbox XML element or from another message. Aspose.Email's MapiMessage has public
        /// constructors.
        /// </summary>
        internal MapiMessage(XElement message)
        {
            MessageClass = (string)message.Attribute("MessageClass");
            foreach (XElement property in message.Elements())
                properties[property.Name.LocalName] = property.Value;
        }

        internal MapiMessage(MapiMessage message)
        {
            MessageClass = message.MessageClass;
            properties = message.properties;
        }

        public string DisplayName
        {
            get { return Get("DisplayName"); }
        }

        /// <summary>
        /// The typed item for the message class, or the message itself for any other class.
        /// </summary>
        public MapiMessage ToMapiMessageItem()
        {
            switch (MessageClass)
            {
                case "IPM.Contact": return new MapiContact(this);
                case "IPM.Appointment": return new MapiCalendar(this);
                case "IPM.Task": return new MapiTask(this);
                case "IPM.StickyNote": return new MapiNote(this);
                case "IPM.Activity": return new MapiJournal(this);
            }
            return this;
        }

        /// <summary>
        /// The property's text, or null when the message does not have it.
        /// </summary>
        internal string Get(string name)
        {
            string value;
            return properties.TryGetValue(name, out value) ? value : null;
        }

        internal XElement ToXml()
        {
            return new XElement("message", new XAttribute("MessageClass", MessageClass), properties.Select(x => new XElement(x.Key, x.Value)));
        }
    }

    public class MapiTask : MapiMessage
    {
        internal MapiTask(MapiMessage message) : base(message) { }
    }

    public class MapiNote : MapiMessage
    {
        internal MapiNote(MapiMessage message) : base(message) { }
    }

    public class MapiJournal : MapiMessage
    {
        internal MapiJournal(MapiMessage message) : base(message) { }
    }

    public class MapiContact : MapiMessage
    {
        internal MapiContact(MapiMessage message) : base(message) { }

        public ContactName NameInfo { get { return new ContactName(this); } }
        public ContactPersonalInfo PersonalInfo { get { return new ContactPersonalInfo(this); } }
        public ContactPhysicalAddresses PhysicalAddresses { get { return new ContactPhysicalAddresses(this); } }
        public ContactProfessionalInfo ProfessionalInfo { get { return new ContactProfessionalInfo(this); } }
        public ContactTelephones Telephones { get { return new ContactTelephones(this); } }
        public ContactElectronicAddresses ElectronicAddresses { get { return new ContactElectronicAddresses(this); } }

        public void Save(string fileName, ContactSaveFormat format)
        {
            if (format == ContactSaveFormat.Msg)
                SaveMsg(fileName);
            else
                File.WriteAllText(fileName, ToVCard());
        }

        /// <summary>
        /// The contact as vCard 2.1 text. A value with line breaks is written quoted-printable.
        /// </summary>
        string ToVCard()
        {
            ContactName name = NameInfo;
            ContactAddress home = PhysicalAddresses.HomeAddress;
            ContactAddress work = PhysicalAddresses.WorkAddress;
            StringBuilder card = new StringBuilder();
            card.Append("BEGIN:VCARD\r\nVERSION:2.1\r\n");
            AppendLine(card, "N", Structured(name.Surname, name.GivenName, name.MiddleName, null, null));
            AppendLine(card, "FN", name.DisplayName);
            AppendLine(card, "ORG", Structured(ProfessionalInfo.CompanyName, ProfessionalInfo.DepartmentName));
            AppendLine(card, "TITLE", ProfessionalInfo.Title);
            AppendLine(card, "TEL;WORK;VOICE", Telephones.BusinessTelephoneNumber);
            AppendLine(card, "TEL;PREF;VOICE", Telephones.PrimaryTelephoneNumber);
            AppendLine(card, "TEL;WORK;FAX", ElectronicAddresses.BusinessFax.FaxNumber);
            AppendLine(card, "ADR;HOME", Structured(home.PostOfficeBox, null, home.Street, home.City, home.StateOrProvince, home.PostalCode, home.Country));
            AppendLine(card, "ADR;WORK", Structured(work.PostOfficeBox, null, work.Street, work.City, work.StateOrProvince, work.PostalCode, work.Country));
            AppendLine(card, "URL;WORK", PersonalInfo.BusinessHomePage);
            AppendLine(card, "EMAIL;PREF;INTERNET", ElectronicAddresses.Email1.EmailAddress);
            AppendLine(card, "EMAIL;INTERNET", ElectronicAddresses.Email2.EmailAddress);
            AppendLine(card, "EMAIL;INTERNET", ElectronicAddresses.Email3.EmailAddress);
            AppendLine(card, "NOTE", PersonalInfo.Notes);
            card.Append("END:VCARD\r\n");
            return card.ToString();
        }

        static string Structured(params string[] parts)
        {
            if (parts.All(x => string.IsNullOrEmpty(x)))
                return null;
            return string.Join(";", parts.Select(x => (x ?? string.Empty).Replace(";", "\\;")));
        }

        static void AppendLine(StringBuilder card, string name, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            if (value.Contains("\r") || value.Contains("\n"))
            {
                name += ";ENCODING=QUOTED-PRINTABLE";
                value = value.Replace("=", "=3D").Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "=0D=0A");
            }
            card.Append(name + ":" + value + "\r\n");
        }

        void SaveMsg(string fileName)
        {
            ContactName name = NameInfo;
            using (MsgKit.Contact contact = new MsgKit.Contact(new MsgKit.Sender(string.Empty, string.Empty), name.DisplayName ?? string.Empty))
            {
                contact.GivenName = name.GivenName;
                contact.MiddleName = name.MiddleName;
                contact.SurName = name.Surname;
                contact.NickName = name.Nickname;
                contact.CompanyMain = new MsgKit.ContactCompanyMain { Name = ProfessionalInfo.CompanyName };
                contact.DepartmentName = ProfessionalInfo.DepartmentName;
                contact.Title = ProfessionalInfo.Title;
                contact.OfficeTelephoneNumber = Telephones.BusinessTelephoneNumber;
                contact.PrimaryTelephoneNumber = Telephones.PrimaryTelephoneNumber;
                contact.BodyText = PersonalInfo.Notes;
                contact.Home = CopyAddress(PhysicalAddresses.HomeAddress, new MsgKit.ContactHome());
                contact.Business = CopyAddress(PhysicalAddresses.WorkAddress, new MsgKit.ContactBusiness());
                contact.Business.FaxNumber = ElectronicAddresses.BusinessFax.FaxNumber;
                contact.Business.HomePage = PersonalInfo.BusinessHomePage;
                if (ElectronicAddresses.Email1.EmailAddress != null)
                    contact.Email1 = new MsgKit.Address(ElectronicAddresses.Email1.EmailAddress, name.DisplayName ?? string.Empty);
                if (ElectronicAddresses.Email2.EmailAddress != null)
                    contact.Email2 = new MsgKit.Address(ElectronicAddresses.Email2.EmailAddress, name.DisplayName ?? string.Empty);
                if (ElectronicAddresses.Email3.EmailAddress != null)
                    contact.Email3 = new MsgKit.Address(ElectronicAddresses.Email3.EmailAddress, name.DisplayName ?? string.Empty);
                contact.Save(fileName);
            }
        }

        static T CopyAddress<T>(ContactAddress from, T to) where T : MsgKit.ContactOther
        {
            to.Address = from.Address;
            to.Street = from.Street;
            to.City = from.City;
            to.State = from.StateOrProvince;
            to.PostalCode = from.PostalCode;
            to.Country = from.Country;
            return to;
        }
    }

    public class ContactName
    {
        MapiMessage m;
        internal ContactName(MapiMessage m) { this.m = m; }

        public string DisplayName { get { return m.Get("DisplayName"); } }
        public string GivenName { get { return m.Get("GivenName"); } }
        public string MiddleName { get { return m.Get("MiddleName"); } }
        public string Surname { get { return m.Get("Surname"); } }
        public string Nickname { get { return m.Get("Nickname"); } }
    }

    public class ContactPersonalInfo
    {
        MapiMessage m;
        internal ContactPersonalInfo(MapiMessage m) { this.m = m; }

        public string BusinessHomePage { get { return m.Get("BusinessHomePage"); } }
        public string Notes { get { return m.Get("Notes"); } }
    }

    public class ContactPhysicalAddresses
    {
        MapiMessage m;
        internal ContactPhysicalAddresses(MapiMessage m) { this.m = m; }

        public ContactAddress HomeAddress { get { return new ContactAddress(m, "Home"); } }
        public ContactAddress WorkAddress { get { return new ContactAddress(m, "Work"); } }
    }

    /// <summary>
    /// One address, read from the properties that start with its prefix, such as HomeCity.
    /// </summary>
    public class ContactAddress
    {
        MapiMessage m;
        string prefix;
        internal ContactAddress(MapiMessage m, string prefix) { this.m = m; this.prefix = prefix; }

        public string Address { get { return m.Get(prefix + "Address"); } }
        public string Street { get { return m.Get(prefix + "Street"); } }
        public string City { get { return m.Get(prefix + "City"); } }
        public string StateOrProvince { get { return m.Get(prefix + "StateOrProvince"); } }
        public string PostalCode { get { return m.Get(prefix + "PostalCode"); } }
        public string Country { get { return m.Get(prefix + "Country"); } }
        public string CountryCode { get { return m.Get(prefix + "CountryCode"); } }
        public string PostOfficeBox { get { return m.Get(prefix + "PostOfficeBox"); } }
    }

    public class ContactProfessionalInfo
    {
        MapiMessage m;
        internal ContactProfessionalInfo(MapiMessage m) { this.m = m; }

        public string CompanyName { get { return m.Get("CompanyName"); } }
        public string DepartmentName { get { return m.Get("DepartmentName"); } }
        public string Title { get { return m.Get("Title"); } }
    }

    public class ContactTelephones
    {
        MapiMessage m;
        internal ContactTelephones(MapiMessage m) { this.m = m; }

        public string BusinessTelephoneNumber { get { return m.Get("BusinessTelephoneNumber"); } }
        public string PrimaryTelephoneNumber { get { return m.Get("PrimaryTelephoneNumber"); } }

        /// <summary>
        /// The primary number, or the business number when there is no primary one.
        /// </summary>
        public string DefaultTelephoneNumber { get { return PrimaryTelephoneNumber ?? BusinessTelephoneNumber; } }
    }

    public class ContactElectronicAddresses
    {
        MapiMessage m;
        internal ContactElectronicAddresses(MapiMessage m) { this.m = m; }

        public ContactElectronicAddress Email1 { get { return new ContactElectronicAddress(m.Get("Email1"), null); } }
        public ContactElectronicAddress Email2 { get { return new ContactElectronicAddress(m.Get("Email2"), null); } }
        public ContactElectronicAddress Email3 { get { return new ContactElectronicAddress(m.Get("Email3"), null); } }
        public ContactElectronicAddress BusinessFax { get { return new ContactElectronicAddress(null, m.Get("BusinessFax")); } }

        /// <summary>
        /// The first of the three e-mail addresses that is set.
        /// </summary>
        public ContactElectronicAddress DefaultEmailAddress
        {
            get { return new ContactElectronicAddress(m.Get("Email1") ?? m.Get("Email2") ?? m.Get("Email3"), null); }
        }
    }

    public class ContactElectronicAddress
    {
        internal ContactElectronicAddress(string emailAddress, string faxNumber)
        {
            EmailAddress = emailAddress;
            FaxNumber = faxNumber;
        }

        public string EmailAddress { get; private set; }
        public string FaxNumber { get; private set; }
    }
}
